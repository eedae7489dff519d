using System.IO;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Licensing;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.LoadFile;
using IXVARO.Licensing;
using RelativityPlatform;
using Xunit;

namespace DiscoveryPortal.Infrastructure.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// The licence gate's checkout (032 over 068) is refused by the licence-server stand-in;
        /// a load file read before it must leave the process's HTTP calls answered (the review
        /// platform stand-in on 127.0.0.1).
        /// </summary>
        [Fact]
        public void Checkout_is_refused_and_later_http_calls_are_still_answered()
        {
            using var portal = new Portal();
            var dat = Path.Combine(Directory.CreateDirectory(portal.Root).FullName, "one.dat");
            // Read below with a comma and a double quote, so the header gives one field.
            File.WriteAllText(dat, "DocID\r\nA1\r\n");
            var loadFiles = new LoadFileManager(portal.Get<ILoadFileRepository>());
            Assert.Equal(new[] { "DocID" }, loadFiles.RetrieveDatFileFieldNames(dat, ',', '"', out _));

            portal.Get<ILicensingRepository>().SaveConfiguration(new LicenseConfiguration { LicenseServer = "127.0.0.1" });
            var refused = Assert.Throws<LicenseCheckOutException>(() => portal.Get<ILicensingService>().Checkout(LicenseType.Wrangler));
            Assert.Equal("No more 'PRIVIDOR_DATA_WRANGLER' licenses are available.", refused.Message);

            var data = new PlatformData();
            data.Users.Add(new PlatformUser { Name = "anna", Password = "pw", ArtifactID = 9 });
            var workspace = new PlatformWorkspace { ArtifactID = 1001, Name = "Matter A", RootFolderID = 1002 };
            workspace.Fields.Add(new PlatformField { ArtifactID = 1003, Name = "Control Number", Category = 2 });
            data.Workspaces.Add(workspace);
            // Started after the refused checkout, so an answer from it shows that later HTTP calls
            // still work.
            using var server = new PlatformServer(data);
            server.Start();
            // Stored directly in the credential store; the repository signs in with these.
            portal.Get<ICredentialRepository>().Store(new RelativityLoginCredentials { Login = "anna", Password = "pw", Url = server.BaseAddress });
            Assert.Equal("Control Number", Assert.Single(portal.Get<IRelativityRepository>().GetFields(1001)).Name);
        }
    }
}
