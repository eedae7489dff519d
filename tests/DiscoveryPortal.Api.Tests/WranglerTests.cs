using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiscoveryPortal.Api.Tests
{
    /// <summary>The wrangler's operations over HTTP.</summary>
    public class WranglerTests
    {
        /// <summary>
        /// The wrangling controller is made with the PST and report wranglers, which set their Aspose
        /// licences from their embedded resource as they are made; no licence ships, so every
        /// wrangler request answers with that refusal.
        /// </summary>
        [Fact]
        public void Wrangler_requests_stop_at_the_aspose_licence()
        {
            using (var portal = new PortalHost())
            {
                var pst = portal.WriteFile("sources/mail.pst", "x");
                var (status, body) = portal.Send(HttpMethod.Post, "api/wrangler/pst/validatepsts", new[] { pst });
                Assert.Equal(HttpStatusCode.InternalServerError, status);
                Assert.Equal("The license is not accepted: no licence can be verified here.", (string)JToken.Parse(body)["innerException"]["exceptionMessage"]);
            }
        }
    }
}
