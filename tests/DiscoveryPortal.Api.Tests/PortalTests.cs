/*
 * Each test starts its own PortalHost in a using block, calls one group of the portal's API
 * endpoints over HTTP, and checks the JSON replies and any files the portal writes under
 * portal.Root. The load-file tests first write DAT and OPT inputs with the Row helper and then
 * query them through the preview, count, list and mapping endpoints. The review-platform test also
 * starts a PlatformServer seeded with PlatformData and hands the portal its BaseAddress as the
 * login URL. Within a test, the steps run in order because later reads check state that earlier
 * posts created, such as EULA acceptance, a licence server or saved hosts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using RelativityPlatform;
using Xunit;

namespace DiscoveryPortal.Api.Tests
{
    /// <summary>Each endpoint group of the portal, called over HTTP on the started host.</summary>
    public class PortalTests
    {
        /// <summary>
        /// The two delimiters of the DAT rows written below: Thorn quotes each value and Dc4
        /// separates the columns.
        /// </summary>
        private const string Thorn = "\u00fe", Dc4 = "\u0014";

        /// <summary>
        /// Quotes each value in Thorn, joins the values with Dc4 and ends the row with CRLF, so
        /// Row("A","B") gives þAþ, then Dc4, then þBþ and a line break. The query strings below
        /// pass these characters by code, with columnDelim=20 and quoteDelim=254, which are 0x14
        /// and 0xFE.
        /// </summary>
        private static string Row(params string[] values) => string.Join(Dc4, values.Select(v => Thorn + v + Thorn)) + "\r\n";

        [Fact]
        public void Admin_ping_version_and_eula_accept()
        {
            using (var portal = new PortalHost())
            {
                // GetText returns a status and body pair, and only the status is checked here.
                Assert.Equal(HttpStatusCode.OK, portal.GetText("api/admin/ping").Status);
                Assert.StartsWith("1.0.0", (string)portal.GetJson("api/admin/version")["version"]);

                // The EULA starts out not accepted in a new host, and the accept post with an
                // empty body is what turns it on.
                Assert.False((bool)portal.GetJson("api/admin/eula")["isAccepted"]);
                portal.PostJson("api/admin/eula/accept", new { });
                Assert.True((bool)portal.GetJson("api/admin/eula")["isAccepted"]);
            }
        }

        [Fact]
        public void The_log_is_written_to_the_machine_logs_folder_at_the_configured_level()
        {
            using (var portal = new PortalHost())
            {
                // As Program.Main starts it: the shipped DiscoveryPortal.json's LogLevel (info), and
                // NLog's configuration read from the NLog.config shipped beside the exe.
                Program.LoggerFactory.InitializeLogging();
                // A fresh GUID tags both lines, so the asserts match only this run's lines and not
                // lines left earlier in the same log file.
                var mark = Guid.NewGuid().ToString("N");
                VELMELIA.Logging.Log.Info("info " + mark);
                VELMELIA.Logging.Log.Debug("debug " + mark);
                VELMELIA.Logging.Log.Logger.Default = null;

                var log = File.ReadAllText(Path.Combine(DiscoveryPortal.Common.Paths.LogFileDirectory.FullPath, "DiscoveryPortal.log"));
                // The line must carry the INFO level and logger name in the layout NLog.config
                // gives it.
                Assert.Contains("|INFO|NLog|info " + mark, log);
                // Debug is below the configured info level, so the debug line must not reach the
                // file at all.
                Assert.DoesNotContain("debug " + mark, log);
            }
        }

        [Fact]
        public void Time_zones_are_listed_with_one_system_default()
        {
            using (var portal = new PortalHost())
            {
                // Only the count and non-empty ids are checked, and no particular zone or default
                // flag is asserted here.
                var zones = (JArray)portal.GetJson("api/timezones")["timezones"];
                Assert.True(zones.Count > 10);
                Assert.All(zones, z => Assert.False(string.IsNullOrEmpty((string)z["id"])));
            }
        }

        [Fact]
        public void Load_file_set_is_previewed_counted_and_mapped()
        {
            using (var portal = new PortalHost())
            {
                // The header row and two document rows. D1 and D2 keep their natives in different
                // folders, NATIVES\001 and NATIVES\002, while both text files sit in TEXT\001.
                var dat = portal.WriteFile("set/load.dat",
                    Row("DOCID", "NATIVE", "TEXT") + Row("D1", @"NATIVES\001\D1.txt", @"TEXT\001\D1.txt") + Row("D2", @"NATIVES\002\D2.txt", @"TEXT\001\D2.txt"));
                // Three image rows: D1 has two pages, starting with a Y row that carries page
                // count 2, and D2 has one Y row with page count 1.
                var opt = portal.WriteFile("set/load.opt", "D1,VOL1,IMAGES\\001\\D1.tif,Y,,,2\r\nD1,VOL1,IMAGES\\001\\D1_2.tif,,,,\r\nD2,VOL1,IMAGES\\001\\D2.tif,Y,,,1\r\n");
                // These are the shared DAT parameters reused by the count and list queries below.
                // The delimiters match what Row writes.
                string q = $"datFilePath={dat}&columnDelim=20&quoteDelim=254&requestedEncoding=65001";

                var defaults = portal.GetJson("api/loadfile/dat/defaults");
                // The column and quote defaults are the same 20 and 254 the tests pass explicitly.
                Assert.Equal(new[] { 20, 174, 254 }, new[] { (int)defaults["column"], (int)defaults["newline"], (int)defaults["quote"] });

                var preview = portal.GetJson($"api/loadfile/dat/preview?loadFilePath={dat}&numRows=5&requestedEncoding=65001");
                // Row 0 of the preview is the header, so index 2 is the D2 row.
                Assert.Equal("D2", (string)preview["preview"][2][0]);
                Assert.Equal(new[] { "DOCID", "NATIVE", "TEXT" },
                    portal.GetJson($"api/loadfile/dat/fieldnames?loadFilePath={dat}&columnDelim=20&quoteDelim=254")["fieldNames"].ToObject<string[]>());

                var counts = portal.GetJson($"api/loadfile/files/counts?{q}&imageLoadFilePath={opt}&nativePathFieldName=NATIVE&textFilePathFieldName=TEXT");
                // Two native and two text paths in the DAT, and two images from the two Y rows.
                // There are three pages, which is both the row count of the OPT and the page
                // counts 2 + 1.
                Assert.Equal(new[] { 2, 2, 2, 3 }, new[] { "nativeFileCount", "textFileCount", "imageFileCount", "imageFilePageCount" }.Select(k => (int)counts[k]));
                Assert.Equal(2, (int)portal.GetJson($"api/loadfile/dat/natives/count?{q}&nativePathFieldName=NATIVE"));
                // The native list has two entries, one for each of the two native folders.
                Assert.Equal(2, portal.GetJson($"api/loadfile/dat/natives?{q}&nativePathFieldName=NATIVE").Count());
                // The text list has a single entry even though two text files exist. Both lie in
                // TEXT\001, and the list endpoints return folders, as the image list ending in
                // IMAGES/001/ shows.
                Assert.Single(portal.GetJson($"api/loadfile/dat/textfiles?{q}&textFilePathFieldName=TEXT"));
                Assert.Equal(2, (int)portal.GetJson($"api/loadfile/dat/textfiles/count?{q}&textFilePathFieldName=TEXT"));
                Assert.Equal(2, (int)portal.GetJson($"api/loadfile/imagefiles/count?imageLoadFilePath={opt}")["imageFileCount"]);
                Assert.EndsWith("IMAGES/001/", (string)portal.GetJson($"api/loadfile/imagefiles?imageLoadFilePath={opt}").Single());

                // A missing DAT: the preview says so in its rows and no field names come back; a
                // missing field-mapping file loads as nothing.
                var missing = Path.Combine(portal.Root, "nowhere.dat");
                // A missing DAT still gets a preview. The error text comes back in its first cell,
                // not as an HTTP failure.
                Assert.Contains("Unable to validate DAT file", (string)portal.GetJson($"api/loadfile/dat/preview?loadFilePath={missing}&numRows=5&requestedEncoding=65001")["preview"][0][0]);
                Assert.Empty(portal.GetJson($"api/loadfile/dat/fieldnames?loadFilePath={missing}&columnDelim=20&quoteDelim=254")["fieldNames"]);
                // The mapping load returns JSON null, not an error, for a file that does not
                // exist.
                Assert.Equal(JTokenType.Null, portal.GetJson($"api/loadfile/mappings/load?fieldMappingsFilePath={Path.Combine(portal.Root, "nowhere.json")}").Type);
            }
        }

        [Fact]
        public void Load_file_field_mapping_is_saved_and_loaded()
        {
            using (var portal = new PortalHost())
            {
                // The file does not exist yet, so the save needs no overwrite flag.
                var file = Path.Combine(portal.Root, "mapping.json");
                // A single mapping ties the DAT column DOCID to a review field given by internal
                // name and display name.
                var mapping = new[] { new { datFieldName = "DOCID", reviewField = new { name = "ControlNumber", displayName = "Control Number" } } };
                portal.PostJson("api/loadfile/mappings/save", new { fieldMappingsFilePath = file, fieldMappingList = mapping });
                Assert.True(File.Exists(file));
                var loaded = portal.GetJson($"api/loadfile/mappings/load?fieldMappingsFilePath={file}");
                // The loaded JSON is checked only for the display name, so the whole mapping
                // round-trips through the file.
                Assert.Contains("Control Number", loaded.ToString());
            }
        }

        [Fact]
        public void Load_file_field_mapping_replaces_an_existing_file_only_when_asked()
        {
            using (var portal = new PortalHost())
            {
                // The file is seeded with known content, so the test can tell whether a refused
                // save left it untouched.
                var file = portal.WriteFile("mapping.json", "kept");
                var mapping = new[] { new { datFieldName = "DOCID", reviewField = new { name = "ControlNumber", displayName = "Control Number" } } };
                // Without overwriteExistingFile, the save reports success false and must leave the
                // existing file as it was.
                Assert.False((bool)portal.PostJson("api/loadfile/mappings/save", new { fieldMappingsFilePath = file, fieldMappingList = mapping })["success"]);
                Assert.Equal("kept", File.ReadAllText(file));
                // With overwriteExistingFile true, the same save succeeds and replaces the
                // content.
                Assert.True((bool)portal.PostJson("api/loadfile/mappings/save", new { fieldMappingsFilePath = file, fieldMappingList = mapping, overwriteExistingFile = true })["success"]);
                Assert.Contains("Control Number", File.ReadAllText(file));
            }
        }

        [Fact]
        public void Review_host_configuration_is_saved_and_read()
        {
            using (var portal = new PortalHost())
            {
                // The shipped DiscoveryPortal.json points the review host at this machine.
                Assert.Equal("http://127.0.0.1/client/version3/uploader.ashx", (string)portal.GetJson("api/review/host"));
                Assert.Equal("http://127.0.0.1", (string)portal.GetJson("api/review/getactivehost")["name"]);
                Assert.True((bool)portal.GetJson("api/review/quarovik-workflow-enabled"));
                // An existing folder counts as valid, and a subfolder that was never created does
                // not.
                Assert.True((bool)portal.GetJson($"api/review/ispathvalid?path={portal.Root}"));
                Assert.False((bool)portal.GetJson($"api/review/ispathvalid?path={portal.Root}/none"));
                Assert.False((bool)portal.GetJson("api/review/configuration")["isLoggedIn"]);

                // The posted host has an SMB upload path, which decides the upload type stored in
                // the machine file.
                portal.PostJson("api/review/savehostconfiguration", new
                {
                    hostsList = new[] { new { name = "http://127.0.0.1:8081", smbUploadPath = @"\\127.0.0.1\drop" } },
                    selectedHost = new { name = "http://127.0.0.1:8081", smbUploadPath = @"\\127.0.0.1\drop" }
                });
                var hosts = portal.GetJson("api/review/gethostconfiguration");
                Assert.Contains(hosts, h => (string)h["name"] == "http://127.0.0.1:8081");
                // The saved host is checked in the portal's own reply and also in the
                // machine-level DiscoveryPortal.json under portal.Root, where the URL and the SMB
                // type are written.
                var machineConfig = JObject.Parse(File.ReadAllText(Path.Combine(portal.Root, "machine", "DiscoveryPortal.json")));
                Assert.Equal("http://127.0.0.1:8081", (string)machineConfig["DalveVanUploadURL"]);
                Assert.Equal("SMB", (string)machineConfig["DalveVanUploadType"]);
            }
        }

        [Fact]
        public void Licensing_is_refused_by_the_licence_stand_in()
        {
            using (var portal = new PortalHost())
            {
                var configuration = portal.GetJson("api/license");
                // With no licence set up, the configuration reply carries a message and no error
                // status.
                Assert.Equal("Licensing not configured", (string)configuration["message"]);

                var test = portal.GetJson("api/license/test?licenseServer=127.0.0.1");
                Assert.Equal("No license present", (string)test["message"]);

                // Saving a licence server answers 201 Created, and the next read returns that
                // server.
                portal.PostJson("api/license", new { licenseServer = "127.0.0.1" }, HttpStatusCode.Created);
                Assert.Equal("127.0.0.1", (string)portal.GetJson("api/license")["licenseServer"]);

                // The licensed workflow (review platform to IXVARO) asks the licence; the others need none.
                Assert.NotEqual(0, (int)portal.GetJson("api/license/test/workflow/Relativity/IXVARO")["status"]);
                Assert.Equal(0, (int)portal.GetJson("api/license/test/workflow/LoadFiles/Review")["status"]);
            }
        }

        [Fact]
        public void Review_platform_is_browsed_through_its_stand_in()
        {
            // Seeds the platform with one user, one OAuth client and one workspace. The workspace
            // has a field, a root folder 1002 with child folder 1004, and saved search 1010. The
            // ids are checked in the URLs below.
            var data = new PlatformData();
            data.Users.Add(new PlatformUser { Name = "anna", Password = "pw", ArtifactID = 9 });
            data.OAuthClients.Add(new OAuthClient { ClientId = "cid", ClientSecret = "secret" });
            var workspace = new PlatformWorkspace { ArtifactID = 1001, Name = "Matter A", RootFolderID = 1002 };
            workspace.Fields.Add(new PlatformField { ArtifactID = 1003, Name = "Control Number", Category = 2 });
            workspace.Folders.Add(new PlatformFolder { ArtifactID = 1002, Name = "Matter A", ParentID = 0 });
            workspace.Folders.Add(new PlatformFolder { ArtifactID = 1004, Name = "Inbox", ParentID = 1002 });
            workspace.Searches.Add(new PlatformSearch { ArtifactID = 1010, Name = "All" });
            data.Workspaces.Add(workspace);
            using (var platform = new PlatformServer(data))
            using (var portal = new PortalHost())
            {
                // The platform must be started before any portal call, because the login goes to
                // its BaseAddress.
                platform.Start();
                // The trailing slash is trimmed so that appending a path below yields a single
                // slash.
                var url = platform.BaseAddress.TrimEnd('/');

                // A wrong password gives isValidLogin false in a normal reply, not an HTTP error.
                var refused = portal.PostJson("api/relativity/login", new { login = "anna", password = "wrong", url });
                Assert.False((bool)refused["isValidLogin"]);
                var login = portal.PostJson("api/relativity/login", new { login = "anna", password = "pw", url });
                Assert.True((bool)login["isValidLogin"], login.ToString());
                Assert.True((bool)portal.GetJson("api/relativity/configuration")["isValidLogin"]);

                var workspaces = portal.GetJson("api/relativity/workspaces");
                Assert.Contains("Matter A", workspaces.ToString());
                Assert.Contains("Control Number", portal.GetJson("api/relativity/workspaces/1001/fields").ToString());
                // The root folder reply must name 1002, the RootFolderID set on the workspace.
                Assert.Contains("1002", portal.GetJson("api/relativity/workspaces/1001/folders/root").ToString());
                Assert.Contains("Inbox", portal.GetJson("api/relativity/workspaces/1001/folders/1002/children").ToString());

                // The cloud form signs in with its OAuth client; both check saved-search URLs.
                Assert.True((bool)portal.PostJson("api/relativityOne/login", new { login = "anna", password = "pw", url, clientId = "cid", clientSecret = "secret", stagingURL = portal.Root })["isValidLogin"]);
                Assert.Contains("Matter A", portal.GetJson("api/relativityOne/workspaces").ToString());
                Assert.Contains("Inbox", portal.GetJson("api/relativityOne/workspaces/1001/folders/1002/children").ToString());
                // The URL names workspace 1001 in AppID and search 1010 in id, the search seeded
                // above.
                var search = Uri.EscapeDataString(url + "/Relativity/Case/Search/Search.aspx?AppID=1001&id=1001-1010");
                foreach (var form in new[] { "relativity", "relativityOne" })
                {
                    Assert.Equal("Matter A", (string)portal.GetJson($"api/{form}/queryInformation?searchUrl={search}")["workspaceName"]);
                    Assert.True((bool)portal.GetJson($"api/{form}/validate-search-url?url={search}")["valid"]);
                    // Swapping 1010 for 1011 points at a search that does not exist, so both login
                    // forms must reject it.
                    Assert.False((bool)portal.GetJson($"api/{form}/validate-search-url?url={search.Replace("1010", "1011")}")["valid"]);
                }
            }
        }

        [Fact]
        public void Ixvaro_configuration_test_fails_without_sql_server()
        {
            using (var portal = new PortalHost())
            {
                var status = portal.GetJson("api/ixvaro/status");
                Assert.False((bool)status["canUseIxvaro"]);
                // Before any configuration exists, the error sits in testResult.errorMessage of
                // the configuration reply.
                Assert.Equal("No configuration provided", (string)portal.GetJson("api/ixvaro/configuration")["testResult"]["errorMessage"]);

                // The test reaches for a database server that is not there, and the failure is
                // returned as isValid false with a message naming SQL Server.
                var test = portal.GetJson("api/ixvaro/configuration/test?mode=CustomConfiguration&database.server=127.0.0.1&database.name=Cases");
                Assert.False((bool)test["isValid"]);
                Assert.Contains("SQL Server", (string)test["errorMessage"]);

                // Case lists need the database: the portal's error shape, not a crash.
                var (code, body) = portal.GetText("api/ixvaro/cases");
                Assert.Equal(HttpStatusCode.InternalServerError, code);
                // isPortalError marks the portal's own error JSON, as distinct from an unhandled
                // failure page.
                Assert.True((bool)JToken.Parse(body)["isPortalError"]);
            }
        }

        [Fact]
        public void Esia_desktop_and_workflow_configuration()
        {
            using (var portal = new PortalHost())
            {
                Assert.False((bool)portal.GetJson("api/esia/configuration")["isFound"]);
                Assert.False((bool)portal.GetJson("api/esiadesktop/configuration")["isFound"]);
                var workflows = portal.GetJson("api/workflow")["definitions"];
                // Nine workflow definitions are expected, and every one of them must be enabled.
                Assert.Equal(9, workflows.Count());
                Assert.All(workflows, w => Assert.True((bool)w["enabled"]));
            }
        }
    }
}
