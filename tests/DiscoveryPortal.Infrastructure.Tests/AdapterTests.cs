using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DiscoveryPortal.DalveVan;
using DiscoveryPortal.DalveVan.Authentication;
using DiscoveryPortal.DalveVan.Tests;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.Configuration;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.RelativityOne;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Ixvaro;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using RelativityPlatform;
using Xunit;

namespace DiscoveryPortal.Infrastructure.Tests
{
    /// <summary>
    /// The review server (075), IXVARO (014) and review-platform (027 / RelativityOneApi) adapters as
    /// the portal resolves them; the review platform is the stand-in server on 127.0.0.1.
    /// </summary>
    public sealed class AdapterTests : IDisposable
    {
        /// <summary>
        /// The id part names workspace 1001 and search 1005 from the data built in the constructor.
        /// </summary>
        private const string SearchUrl = "http://host/Relativity/List.aspx?id=1001-1005";
        private readonly PlatformServer server;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own platform server
        /// with this data. The workspace has root folder 1002, subfolder Mail (1004), one document
        /// D1 in Mail and one search over that document.
        /// </summary>
        public AdapterTests()
        {
            var data = new PlatformData();
            data.Users.Add(new PlatformUser { Name = "anna", Password = "pw", ArtifactID = 9 });
            data.OAuthClients.Add(new OAuthClient { ClientId = "portal", ClientSecret = "s3cret" });
            var workspace = new PlatformWorkspace { ArtifactID = 1001, Name = "Matter A", RootFolderID = 1002 };
            workspace.Fields.Add(new PlatformField { ArtifactID = 1003, Name = "Control Number", Category = 2 });
            workspace.Fields.Add(new PlatformField { ArtifactID = 1006, Name = "Extracted Text" });
            workspace.Folders.Add(new PlatformFolder { ArtifactID = 1004, Name = "Mail", ParentID = 1002 });
            workspace.Documents.Add(new PlatformDocument { ArtifactID = 1007, FolderID = 1004, Values = { ["Control Number"] = "D1" } });
            workspace.Searches.Add(new PlatformSearch { ArtifactID = 1005, Name = "All mail", DocumentIDs = { 1007 } });
            data.Workspaces.Add(workspace);
            server = new PlatformServer(data);
            server.Start();
        }

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Builds a new object on each read, so a with-copy never changes what the next test step
        /// gets.
        /// </summary>
        private RelativityLoginCredentials Login => new() { Login = "anna", Password = "pw", Url = server.BaseAddress };

        /// <summary>The review settings as 025's configuration reader gives them.</summary>
        private sealed class ReviewReaders : IReviewConnectionSettingsReader, IReviewUploadSettingsReader
        {
            /// <summary>
            /// Static because the container creates the reader itself; the test must set Host
            /// before the portal resolves ReviewManager.
            /// </summary>
            public static string Host;
            ReviewConnectionSettings ISettingsReader<ReviewConnectionSettings>.Read() => new() { AuthenticationUrl = Host, AddQuaroVikToLANROZOWorkflow = true };
            ReviewUploadSettings ISettingsReader<ReviewUploadSettings>.Read() => new();
        }

        [Fact]
        public async Task Review_server_address_fields_field_files_and_sign_on_go_through_075()
        {
            // Only a body containing token=right gets a user and token. Any other body gets empty
            // strings, which LoginEsia is expected to reject with ReviewAuthenticationException.
            using var service = new ReviewServiceStandIn(r => (200, r.Body.Contains("token=right") ? "{\"username\":\"jdoe\",\"accessToken\":\"a1\"}" : "{\"username\":\"\",\"accessToken\":\"\"}"));
            // Host is service.Url with the upload path replaced by "/"; the manager is expected to
            // turn it back into service.Url.
            ReviewReaders.Host = service.Url.Replace(ReviewSettings.LANROZOUploadUrl, "/");
            using var portal = new Portal(s => s.AddTransient<IReviewConnectionSettingsReader, ReviewReaders>().AddTransient<IReviewUploadSettingsReader, ReviewReaders>());
            var review = portal.Get<ReviewManager>();

            Assert.Equal(service.Url, review.AuthenticationUrl);
            Assert.True(review.AddQuaroVikToLANROZOWorkflow);
            var fields = review.GetProjectFields(42);
            // Project 42 gives 26 fields, DocNumber first, and _EDFolder is left out.
            Assert.Equal((26, "DocNumber"), (fields.Count, fields.First().Name));
            Assert.DoesNotContain(fields, f => f.Name == "_EDFolder");
            var file = Path.Combine(Directory.CreateDirectory(portal.Root).FullName, "fields.csv");
            review.SaveReviewFields(new[] { new ReviewFieldType { FieldName = "_To", DisplayName = "To", FormatType = "4", Scope = 1 } }, file, out var size);
            Assert.Equal(new FileInfo(file).Length, size);
            // Scope 1 reads back as "Global".
            Assert.Equal("_To,To,4,Global", string.Join(";", review.GetSavedFieldsList(file).Select(f => $"{f.FieldName},{f.DisplayName},{f.FormatType},{f.ScopeName}")));

            var signOn = portal.Get<AuthenticationManager>();
            Assert.Equal("a1", (await signOn.LoginEsia("jdoe", "https://d", "S-1", "right")).AccessToken);
            await Assert.ThrowsAsync<ReviewAuthenticationException>(() => signOn.LoginEsia("jdoe", "https://d", "S-1", "wrong"));
        }

        [Fact]
        public void Ixvaro_install_connection_cases_and_exports_reach_014_with_sql_server_absent()
        {
            using var portal = new Portal();
            var ixvaro = portal.Get<IIxvaroRepository>();
            // Nothing listens on port 1 of the loopback address, so every connection attempt fails
            // with error 40.
            var database = new IxvaroDatabaseConfiguration("127.0.0.1,1", "Cases", false, "sa", "pw");

            Assert.False(ixvaro.GetInstallationStatus().IsInstalled);
            var test = ixvaro.Test(new IxvaroConfiguration(database));
            Assert.False(test.IsValidConfiguration);
            Assert.Contains("error: 40 - Could not open a connection to SQL Server", test.Exception.Message);
            portal.Get<ICredentialRepository>().Store(new IxvaroConfiguration(database));
            // After the configuration is stored, GetCases lets the SqlException through instead of
            // returning an empty list.
            Assert.Contains("error: 40", Assert.Throws<SqlException>(() => ixvaro.GetCases()).Message);
            var caseDirectory = Directory.CreateDirectory(Path.Combine(portal.Root, "Case1")).FullName;
            // project.ini points at the same unreachable server, which the case status reports as
            // UnknownException.
            File.WriteAllText(Path.Combine(caseDirectory, "project.ini"), "[Database]\r\nEngineType=4\r\nServer=127.0.0.1,1\r\nName=Case1\r\n");
            Assert.Equal(IxvaroDatabaseStatus.UnknownException, ixvaro.GetCaseStatus(caseDirectory).DatabaseStatus);

            // Export bookkeeping lives in the machine store: read back through another start.
            var caseId = new IxvaroCaseId(Guid.NewGuid());
            portal.Get<IIxvaroExportRepository>().StoreExport(caseId, new IxvaroExport { ExportId = "Hot", DocumentIds = { 3, 1, 2 } });
            // Build gives a new container over the same store, so these reads show what was stored
            // rather than what a live object holds.
            var again = portal.Build().GetRequiredService<IIxvaroRepository>();
            // Ids stored as 3, 1, 2 are read back in ascending order.
            Assert.Equal(new IxvaroDocumentId[] { 1, 2, 3 }, again.GetExport(caseId, "Hot").DocumentIds);
            portal.Get<IIxvaroExportRepository>().RemoveExport(caseId, "Hot");
            // A removed export is still returned, marked Deleted.
            Assert.Equal(ExportState.Deleted, again.GetExport(caseId, "Hot").State);
        }

        [Fact]
        public void On_premises_platform_sign_in_workspaces_folders_fields_and_search_documents()
        {
            using var portal = new Portal();
            var platform = portal.Get<RelativityManager>();
            // A wrong password gives an invalid result rather than an exception.
            Assert.False(platform.Login(Login with { Password = "wrong" }).IsValid);
            Assert.True(platform.Login(Login).IsValid);
            platform.SaveCredentials(Login);

            Assert.True(platform.CheckSavedCredentials().Result.IsValid);
            Assert.Equal("Matter A", platform.GetWorkspaces().Single().Name);
            Assert.Equal("Mail", platform.GetFolderChildren(1001, platform.GetRootFolder(1001).Id).Single().Name);
            Assert.Equal("Control Number", platform.GetFields(1001).Single(f => f.IsIdentifier).Name);
            Assert.True(platform.ValidateSearchUrl(SearchUrl));
            Assert.Equal(("All mail", 1), (platform.GetSearchArtifacts(SearchUrl).Name, platform.GetQueryInformation(SearchUrl).TotalDocumentsCount));
            Assert.Equal("D1", platform.ReadDocuments(1001, 1005, 10, 1, CancellationToken.None, null).Single().IdentityField);
        }

        [Fact]
        public void Cloud_platform_signs_in_with_its_client_and_lists_through_the_stored_configuration()
        {
            using var portal = new Portal();
            var cloud = portal.Get<RelativityOneManager>();
            var configuration = new RelativityOneConfiguration { Credentials = Login, StagingURL = "staging", ClientId = "portal", ClientSecret = "s3cret" };
            // A wrong client secret is refused, and the message carries the OAuth error code.
            var refused = cloud.Login(configuration with { ClientSecret = "nope" });
            Assert.False(refused.IsValid);
            Assert.Contains("invalid_client", refused.ErrorMessage);
            Assert.True(cloud.Login(configuration).IsValid);
            cloud.SaveCredentials(configuration);

            Assert.True(cloud.CheckSavedCredentials().Result.IsValid);
            Assert.Equal("Matter A", cloud.GetWorkspaces().Single().Name);
            Assert.Equal("Mail", cloud.GetFolderChildren(1001, cloud.GetRootFolder(1001).Id).Single().Name);
            // The workspace has two fields, but only Control Number is listed.
            Assert.Equal(new[] { "Control Number" }, cloud.GetFields(1001).Select(f => f.Name));
            Assert.Equal("D1", cloud.ReadDocuments(1001, 1005, 10, 1, CancellationToken.None, null).Single().IdentityField);
        }
    }
}
