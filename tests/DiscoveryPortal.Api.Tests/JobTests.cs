/*
 * Drives the portal's job API over HTTP through PortalHost and checks how far each kind of job
 * gets when its outside dependencies refuse it. Review uploads run against ReviewServiceStandIn,
 * whose handler decides each reply; jobs that reach it end Fatal with a 401 message, and jobs
 * whose wrangler needs an Aspose licence end Fatal at that licence. Review-platform jobs use
 * PlatformServer, an in-process platform seeded by Platform, after LogIn stores both login forms
 * in the portal. The later tests cover field-map templates, pausing, resuming, cancelling and
 * deleting a held job, and requests the portal must refuse.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using DiscoveryPortal.DalveVan.Tests;
using Newtonsoft.Json.Linq;
using RelativityPlatform;
using Xunit;

namespace DiscoveryPortal.Api.Tests
{
    /// <summary>Each job-creation endpoint, with the job runner started as Program.Main starts it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Job status codes as the portal's job list reports them; only these four values are
        /// checked by the tests.
        /// </summary>
        private const int Fatal = 4, Cancelled = 5, Paused = 7, Resuming = 8;
        /// <summary>
        /// Sent as the project in every review upload request except the desktop one, which carries
        /// its own.
        /// </summary>
        private static readonly object Project = new { id = 7, name = "Matter" };

        /// <summary>The portal with its review host at the stand-in and a review login stored.</summary>
        private static PortalHost ReviewPortal(ReviewServiceStandIn review)
        {
            var portal = new PortalHost(runJobs: true, reviewHost: review.Url.Replace("/client/version3/uploader.ashx", ""));
            // Stores a review login so upload requests can be queued; without one the portal
            // answers bad request, as the last test shows.
            portal.PostJson("api/review/configuration", new { login = "jdoe", accessToken = "token-1" });
            return portal;
        }

        /// <summary>
        /// Takes the first time-zone id the portal lists, so every request carries an id the portal
        /// knows.
        /// </summary>
        private static string Zone(PortalHost portal) => (string)portal.GetJson("api/timezones")["timezones"][0]["id"];

        /// <summary>The review service refuses every call, so a job that reaches it ends there.</summary>
        private static void AssertRunUpToTheReviewService(PortalHost portal, params string[] uploadNames)
        {
            foreach (var name in uploadNames)
            {
                // Jobs are looked up by the upload name given when they were created.
                var job = portal.WaitForJob(name);
                Assert.Equal(Fatal, (int)job["status"]);
                Assert.EndsWith("(401) Unauthorized.", (string)job["statusMessage"]);
            }
        }

        /// <summary>
        /// A review upload job is made with the PST wrangler store, whose wrangler sets its Aspose
        /// licence as it is made; no licence ships, so each job ends there.
        /// </summary>
        private static void AssertStoppedAtTheWranglerLicence(PortalHost portal, params string[] uploadNames)
        {
            foreach (var name in uploadNames)
            {
                var job = portal.WaitForJob(name);
                Assert.Equal(Fatal, (int)job["status"]);
                Assert.EndsWith("The license is not accepted: no licence can be verified here.", (string)job["statusMessage"]);
            }
        }

        [Fact]
        public void Native_cloud_explore_cloud_connector_and_purview_jobs_stop_at_the_wrangler_licence()
        {
            using (var review = new ReviewServiceStandIn(r => (401, "")))
            using (var portal = ReviewPortal(review))
            {
                var native = portal.WriteFile("natives/a.txt", "first");
                // One unnamed group whose path is the folder of the written file and whose only
                // file is that file.
                var groups = new[] { new { name = "", path = Path.GetDirectoryName(native), files = new[] { native } } };
                string zone = Zone(portal);
                // Each creation must answer 201 Created; the jobs then run on the runner and are
                // checked by upload name below.
                portal.PostJson("api/jobs/native/review", new { project = Project, timeZone = zone, uploadName = "native", uploadType = 0, fileGroups = groups, psts = new object[0] }, HttpStatusCode.Created);
                portal.PostJson("api/jobs/native/cloudexplore", new { caseName = "explore", timeZone = zone, fileGroups = groups }, HttpStatusCode.Created);
                portal.PostJson("api/jobs/native/cloudConnector", new { project = Project, timeZone = zone, uploadName = "m365", uploadType = 8, custodianName = "Ann", cloudConnectorName = "M365" }, HttpStatusCode.Created);
                portal.PostJson("api/jobs/native/purview", new { project = Project, timeZone = zone, uploadName = "purview", uploadType = 9, custodianName = "Ann", purviewCaseName = "c", purviewCaseId = "1", purviewExportName = "e", purviewExportId = "2", passwordFile = "", cloudConnectorName = "Purview" }, HttpStatusCode.Created);

                AssertStoppedAtTheWranglerLicence(portal, "native", "explore", "m365", "purview");
            }
        }

        [Fact]
        public void Load_file_and_ixvaro_exports_to_review_jobs_stop_at_the_wrangler_licence()
        {
            using (var review = new ReviewServiceStandIn(r => (401, "")))
            using (var portal = ReviewPortal(review))
            {
                // The directory of export/VOL001/load.dat is the VOL001 folder, used as both the
                // load-file data directory and the export directory.
                var export = Path.GetDirectoryName(portal.WriteFile("export/VOL001/load.dat", "x"));
                portal.PostJson("api/jobs/concordance/review", new { project = Project, timeZone = Zone(portal), uploadName = "concordance", notes = "n", dataDirectory = export }, HttpStatusCode.Created);
                portal.PostJson("api/jobs/ixvaro/review", new { project = Project, timeZone = Zone(portal), uploadName = "ixvaro", exportDirectory = export }, HttpStatusCode.Created);

                AssertStoppedAtTheWranglerLicence(portal, "concordance", "ixvaro");
            }
        }

        [Fact]
        public void Esia_export_to_review_and_desktop_jobs_are_run()
        {
            using (var review = new ReviewServiceStandIn(r => (401, "")))
            using (var portal = ReviewPortal(review))
            {
                // ESIA jobs need this stored configuration before they can be queued.
                portal.PostJson("api/esia/configuration", new { sid = "s1", token = "t1", username = "esia@example.test", domain = "https://127.0.0.1" });
                var native = portal.WriteFile("natives/a.txt", "first");
                string zone = Zone(portal);
                portal.PostJson("api/jobs/esia/review", new { project = Project, timeZone = zone, uploadName = "esia", esiaExportManifestUrl = review.Url, esiaExportId = 3, esiaProjectId = 4, esiaProjectName = "P", esiaRecordCount = 1 }, HttpStatusCode.Created);
                portal.PostJson("api/jobs/esia/desktop", new
                {
                    timeZone = zone, uploadName = "desktop", documentType = 3, clientId = 1, clientName = "C", containerId = 2, containerName = "K", documentCount = 1,
                    project = new { id = 5, name = "P" }, selectedSlackChannels = new object[0], selectedSlackUsers = new object[0], importSettings = new { }, controlNumberSettings = new { },
                    fileGroups = new[] { new { name = "", path = "", files = new[] { native } } }
                }, HttpStatusCode.Created);

                AssertRunUpToTheReviewService(portal, "esia", "desktop");
                // The desktop upload asks for its receipt straight away, with no review login.
                Assert.Contains(review.Requests, r => r.Query["method"] == "get.userdata");
                Assert.Contains(review.Requests, r => r.Query["method"] == "post.createreceipt");
            }
        }

        private static PlatformServer Platform()
        {
            // Seeds one user, one OAuth client and workspace 1001 with root folder 1002, field
            // 1003 and search 1010; field 1003 is the single field the template tests expect and
            // map to.
            var data = new PlatformData();
            data.Users.Add(new PlatformUser { Name = "anna", Password = "pw", ArtifactID = 9 });
            data.OAuthClients.Add(new OAuthClient { ClientId = "cid", ClientSecret = "secret" });
            var workspace = new PlatformWorkspace { ArtifactID = 1001, Name = "Matter A", RootFolderID = 1002 };
            workspace.Fields.Add(new PlatformField { ArtifactID = 1003, Name = "Control Number", Category = 2 });
            workspace.Folders.Add(new PlatformFolder { ArtifactID = 1002, Name = "Matter A", ParentID = 0 });
            workspace.Searches.Add(new PlatformSearch { ArtifactID = 1010, Name = "All" });
            data.Workspaces.Add(workspace);
            var platform = new PlatformServer(data);
            platform.Start();
            return platform;
        }

        private static void LogIn(PortalHost portal, PlatformServer platform)
        {
            // The trailing '/' is removed from the base address before it is sent; the second
            // login also needs the OAuth client and the portal's root as staging URL.
            var url = platform.BaseAddress.TrimEnd('/');
            Assert.True((bool)portal.PostJson("api/relativity/login", new { login = "anna", password = "pw", url })["isValidLogin"]);
            Assert.True((bool)portal.PostJson("api/relativityOne/login", new { login = "anna", password = "pw", url, clientId = "cid", clientSecret = "secret", stagingURL = portal.Root })["isValidLogin"]);
        }

        [Fact]
        public void Review_platform_to_ixvaro_jobs_are_refused_by_the_licence_gate()
        {
            using (var platform = Platform())
            using (var portal = new PortalHost(runJobs: true))
            {
                LogIn(portal, platform);
                foreach (var form in new[] { "relativity", "relativityOne" })
                {
                    // The search URL names workspace 1001 and saved search 1010 from Platform.
                    portal.PostJson($"api/jobs/{form}/ixvaro", new
                    {
                        caseFullPath = portal.Root, createNewCase = true, documentCount = 1, folderStructure = form, ixvaroCaseId = Guid.NewGuid(), ixvaroCaseName = "Case",
                        searchUrl = platform.BaseAddress + "Relativity/Case/Search/Search.aspx?AppID=1001&id=1001-1010", workspaceName = "Matter A"
                    }, HttpStatusCode.Created);
                    var job = portal.WaitForJob(form);
                    // Unlike the review uploads, these end Cancelled rather than Fatal, with the
                    // licence-checkout refusal as their message.
                    Assert.Equal(Cancelled, (int)job["status"]);
                    Assert.StartsWith("Unable to check out license", (string)job["statusMessage"]);
                }
            }
        }

        [Fact]
        public void Ixvaro_to_review_platform_templates_and_settings_and_the_job_stops_at_the_case_lookup()
        {
            using (var platform = Platform())
            using (var portal = new PortalHost())
            {
                LogIn(portal, platform);
                var caseId = Guid.NewGuid();
                // The same case and workspace ids go in the query string of every template and
                // settings lookup below.
                var ids = $"ixvaroCaseId={caseId}&relativityWorkspaceId=1001";
                foreach (var form in new[] { "relativity", "relativityOne" })
                {
                    var request = JObject.FromObject(new
                    {
                        ixvaroCaseId = caseId, relativityWorkspaceId = 1001, relativityFolder = "Matter A", mappedFields = new object[0],
                        ixvaroRelativityConfiguration = new { name = "export", selectedTagName = "", relativityDocumentsOptions = new { includeNatives = true }, textPriorities = new object[0] }
                    });
                    var file = Path.Combine(portal.Root, form + ".l2r");
                    request["file"] = file;
                    // Export writes the template to the given file; download returns it in the
                    // response body.
                    Assert.True((bool)portal.PostJson($"api/jobs/ixvaro/{form}/fieldmap/template/export", request)["success"]);
                    var (status, download) = portal.Send(HttpMethod.Post, $"api/jobs/ixvaro/{form}/fieldmap/template/download", request);
                    Assert.Equal(HttpStatusCode.OK, status);
                    // The downloaded text may begin with a byte-order mark, which is stripped
                    // before parsing.
                    Assert.Equal(caseId, (Guid)JObject.Parse(download.TrimStart('\ufeff'))["ixvaroCaseId"]);

                    // Importing by file path resolves the template against workspace 1001, whose
                    // only field is Control Number.
                    var imported = portal.GetJson($"api/jobs/ixvaro/{form}/fieldmap/template/import?file={file}&{ids}");
                    Assert.Equal("export", (string)imported["ixvaroRelativityConfiguration"]["name"]);
                    Assert.Equal("Control Number", (string)imported["relativityFields"].Single()["name"]);
                    // The same template posted as text must import the same way as from the file.
                    var fromText = portal.PostJson($"api/jobs/ixvaro/{form}/fieldmap/template/import", new { ixvaroCaseId = caseId, relativityWorkspaceId = 1001, text = File.ReadAllText(file) });
                    Assert.Equal("export", (string)fromText["ixvaroRelativityConfiguration"]["name"]);
                    Assert.Equal("Control Number", (string)portal.GetJson($"api/jobs/ixvaro/{form}/exportconfiguration?{ids}")["relativityFields"].Single()["name"]);

                    // The job saves its settings and the last-used template, then the queuer looks the
                    // case up among those the IXVARO database listed (SQL Server; none here).
                    Assert.Equal(HttpStatusCode.BadRequest, portal.Send(HttpMethod.Post, $"api/jobs/ixvaro/{form}", request).Status);
                    // The settings saved by the refused job can still be read back.
                    Assert.NotEqual(JTokenType.Null, portal.GetJson($"api/jobs/ixvaro/{form}/settings?{ids}&ixvaroExportId=Export All Documents")["configuration"].Type);
                    // The file-count request goes through the same case lookup and is refused the
                    // same way.
                    Assert.Equal(HttpStatusCode.BadRequest, portal.Send(HttpMethod.Post, $"api/jobs/ixvaro/{form}/filecounts", request).Status);
                }
                // Neither form queued a job, since both requests were refused.
                Assert.Empty(portal.GetJson("api/jobs")["jobs"]);
            }
        }

        [Fact]
        public void A_template_file_from_another_workspace_is_imported_with_a_field_it_cannot_match_left_open()
        {
            using (var platform = Platform())
            using (var portal = new PortalHost())
            {
                LogIn(portal, platform);
                var caseId = Guid.NewGuid();
                // Creates two custom case fields, DocID and Custodian, and keeps their new ids for
                // the mappings.
                var fields = new[] { "DocID", "Custodian" }.Select(name => (string)portal.PostJson($"api/ixvaro/cases/{caseId}/fields",
                    new { name, type = "CustomFieldLookup", fieldIds = new string[0] })["createdField"]["id"]).ToArray();
                foreach (var form in new[] { "relativity", "relativityOne" })
                {
                    var file = Path.Combine(portal.Root, form + ".l2r");
                    // Both case fields are mapped to field 1003, so the exported template holds
                    // two mappings to Control Number.
                    portal.PostJson($"api/jobs/ixvaro/{form}/fieldmap/template/export", new
                    {
                        file, ixvaroCaseId = caseId, relativityWorkspaceId = 1001,
                        mappedFields = fields.Select(f => new { source = f, target = 1003 }),
                        ixvaroRelativityConfiguration = new { name = "export", relativityDocumentsOptions = new { includeNatives = true } }
                    });
                    // As if saved in another workspace: fields are matched by name, and the second
                    // mapping finds no field left to match.
                    File.WriteAllText(file, File.ReadAllText(file).Replace("\"workspaceId\": 1001", "\"workspaceId\": 2001"));
                    var map = portal.GetJson($"api/jobs/ixvaro/{form}/fieldmap/template/import?file={file}&ixvaroCaseId={caseId}&relativityWorkspaceId=1001")["fieldMap"];
                    // Read in order, the expected names give the workspace field matched for each
                    // field-map entry; the null entry is the one left open because no field
                    // remained to match it.
                    Assert.Equal(new[] { "Control Number", "Control Number", null }, map.Select(m => (string)m.SelectToken("target.name")));
                }
            }
        }

        [Fact]
        public void A_running_job_is_paused_resumed_cancelled_and_deleted_and_the_runner_shut_down()
        {
            var release = new ManualResetEventSlim();
            using (var review = new ReviewServiceStandIn(r => { release.Wait(TimeSpan.FromSeconds(60)); return (401, ""); }))
            using (var portal = ReviewPortal(review))
            {
                try
                {
                    Assert.True((bool)portal.GetJson("api/jobs/canCreateJob")["canCreateJob"]);
                    // An ESIA export upload, held at the review service (a native upload stops at the
                    // wrangler licence as it is made).
                    portal.PostJson("api/esia/configuration", new { sid = "s1", token = "t1", username = "esia@example.test", domain = "https://127.0.0.1" });
                    portal.PostJson("api/jobs/esia/review", new { project = Project, timeZone = Zone(portal), uploadName = "held", esiaExportManifestUrl = review.Url, esiaExportId = 3, esiaProjectId = 4, esiaProjectName = "P", esiaRecordCount = 1 }, HttpStatusCode.Created);
                    JToken active = null;
                    // Polls every 250 ms for up to 30 seconds; SingleOrDefault throws if more than
                    // one job is active.
                    for (var until = DateTime.UtcNow.AddSeconds(30); active == null && DateTime.UtcNow < until; Thread.Sleep(250))
                        active = portal.GetJson("api/jobs/active")["jobs"].SingleOrDefault();
                    Assert.NotNull(active);
                    var id = (string)active["id"];
                    // Reads this job's status from the full job list, which still holds jobs that
                    // are no longer active.
                    int Status() => (int)portal.GetJson("api/jobs")["jobs"].Single(j => (string)j["id"] == id)["status"];

                    // Each control call answers 202 Accepted, and the status then reads 7 after
                    // pause, 8 after resume and 5 after cancel.
                    Assert.Equal(HttpStatusCode.Accepted, portal.Send(HttpMethod.Put, $"api/jobs/{id}/pause", "{}").Status);
                    Assert.Equal(Paused, Status());
                    Assert.Equal(HttpStatusCode.Accepted, portal.Send(HttpMethod.Put, $"api/jobs/{id}/resume", "{}").Status);
                    Assert.Equal(Resuming, Status());
                    Assert.Equal(HttpStatusCode.Accepted, portal.Send(HttpMethod.Put, $"api/jobs/{id}/cancel", "{}").Status);
                    Assert.Equal(Cancelled, Status());
                    Assert.Empty(portal.GetJson("api/jobs/active")["jobs"]);
                    // Deleting the cancelled job removes it from the full job list as well.
                    Assert.Equal(HttpStatusCode.OK, portal.Send(HttpMethod.Delete, $"api/jobs/{id}").Status);
                    Assert.Empty(portal.GetJson("api/jobs")["jobs"]);

                    // Cancelling all active jobs shuts the engine down, which ends the runner.
                    portal.PostJson("api/jobs/active/cancel", new { });
                    // RunnerEnds reports whether the job runner stopped after the engine shut
                    // down.
                    Assert.True(portal.RunnerEnds());
                }
                finally
                {
                    release.Set();
                }
            }
        }

        [Fact]
        public void Job_requests_that_cannot_be_queued_or_controlled_are_refused()
        {
            using (var portal = new PortalHost())
            {
                // No body (or no review-platform login): a bad request, nothing queued.
                foreach (var route in new[] { "concordance/review", "native/review", "native/cloudexplore", "native/cloudConnector", "native/purview", "ixvaro/review", "esia/review", "esia/desktop", "relativity/ixvaro", "relativityOne/ixvaro", "ixvaro/relativity", "ixvaro/relativityOne" })
                    Assert.True(portal.Send(HttpMethod.Post, "api/jobs/" + route, "{}").Status == HttpStatusCode.BadRequest, route);
                Assert.Empty(portal.GetJson("api/jobs")["jobs"]);

                // Job control on an id that is no job, or no id at all.
                var unknown = Guid.NewGuid();
                foreach (var action in new[] { "pause", "resume", "cancel" })
                    Assert.Equal(HttpStatusCode.InternalServerError, portal.Send(HttpMethod.Put, $"api/jobs/{unknown}/{action}", "{}").Status);
                Assert.Equal(HttpStatusCode.BadRequest, portal.Send(HttpMethod.Delete, "api/jobs/not-a-job").Status);
                Assert.Equal(HttpStatusCode.BadRequest, portal.Send(HttpMethod.Put, "api/jobs/not-a-job/pause", "{}").Status);
            }
        }
    }
}
