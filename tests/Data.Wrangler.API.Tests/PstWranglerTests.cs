using System;
using Xunit;

namespace Data.Wrangler.API.Tests
{
    public class PstWranglerTests
    {
        /// <summary>
        /// The PST wrangler sets the Aspose.Email and Aspose.Zip licences from its embedded resource
        /// on construction; no licence ships, so no PST job (folders, validation, scan, build) is
        /// reached.
        /// </summary>
        [Fact]
        public void Pst_wrangler_stops_at_the_licence()
        {
            var refused = Assert.Throws<InvalidOperationException>(() => new PstWrangler());
            Assert.Equal("The license is not accepted: no licence can be verified here.", refused.Message);
        }
    }
}
