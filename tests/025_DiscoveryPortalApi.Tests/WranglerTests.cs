using System;
using System.Collections.Concurrent;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using DiscoveryPortal.Api.DataWrangling.Definitions;
using DiscoveryPortal.Api.Infrastructure;
using DiscoveryPortal.Domain.Jobs;
using IXVARO.PstMsgProcessor;
using IXVARO.PstMsgProcessor.Tests;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiscoveryPortal.Api.Tests
{
    /// <summary>The wrangler's PST operations over HTTP, and their progress through the wrangler hub.</summary>
    public class WranglerTests
    {
        /// <summary>
        /// The browser side of the hubs: the stand-in has no transport, so this connection manager,
        /// registered in the portal's SignalR resolver, keeps what the hubs send to all clients.
        /// </summary>
        private sealed class Clients : DynamicObject, IConnectionManager, IHubContext, IHubConnectionContext<object>
        {
            public readonly ConcurrentQueue<(string Method, object Value)> Sent = new ConcurrentQueue<(string, object)>();
            public IHubContext GetHubContext<T>() where T : IHub => this;
            public Connection GetConnection(Type hubType) => new Connection(hubType.Name);
            IHubConnectionContext<dynamic> IHubContext.Clients => this;
            public dynamic All => this;

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                Sent.Enqueue((binder.Name, args[0]));
                result = Task.CompletedTask;
                return true;
            }
        }

        /// <summary>A store the PST stand-in wrote (an Inbox with a 2019 and a 2023 message) under sources/Alice.</summary>
        internal static string WriteStore(PortalHost portal)
        {
            var pst = Path.Combine(Path.GetDirectoryName(portal.WriteFile("sources/Alice/note.txt", "")), "mail.pst");
            using (var store = PersonalStorage.Create(pst, FileFormatVersion.Unicode))
            {
                var inbox = store.RootFolder.AddSubFolder("Inbox");
                inbox.AddMessage(new MapiMessage("a@example.com", "b@example.com", "Old", "x") { ClientSubmitTime = new DateTime(2019, 5, 1, 0, 0, 0, DateTimeKind.Utc) });
                inbox.AddMessage(new MapiMessage("a@example.com", "b@example.com", "New", "x") { ClientSubmitTime = new DateTime(2023, 5, 1, 0, 0, 0, DateTimeKind.Utc) });
            }
            return pst;
        }

        private static T Poll<T>(Func<T> read, Func<T, bool> done)
        {
            for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until; Thread.Sleep(250))
            {
                var value = read();
                if (done(value)) return value;
            }
            throw new TimeoutException();
        }

        [Fact]
        public void Pst_status_validation_and_date_filtered_folders_with_progress_through_the_wrangler_hub()
        {
            using (var portal = new PortalHost())
            {
                // A client connects: SignalR builds the hub through the resolver and runs OnConnected.
                var clients = new Clients();
                GlobalHost.DependencyResolver.Register(typeof(IConnectionManager), () => clients);
                typeof(WranglerBroadcaster).GetField("wranglerBroadcaster", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                var hub = GlobalHost.DependencyResolver.Resolve<WranglerHub>();
                hub.OnConnected().Wait();

                var pst = WriteStore(portal);
                // An Outlook-layout PST (037's builder): the stand-in reads only its own stores.
                var builder = new PstBuilder();
                builder.AddNode(0x21, 0, (0x3001, PropertyType.PtypString, "Test store"));
                builder.AddNode(0x122, 0x122, (0x3001, PropertyType.PtypString, ""));
                var outlook = Path.Combine(portal.Root, "outlook.pst");
                File.WriteAllBytes(outlook, builder.Build());
                Assert.Equal(0, (int)portal.GetJson($"api/wrangler/pst/pststatus?pstFilePath={pst}")["status"]);
                Assert.Contains("is corrupted", (string)portal.GetJson($"api/wrangler/pst/pststatus?pstFilePath={outlook}")["statusText"]);
                var validation = portal.PostJson("api/wrangler/pst/validatepsts", new[] { pst, outlook });
                Assert.Equal((pst, outlook), ((string)validation["validPstList"].Single(), (string)validation["corruptPstList"].Single()));

                var id = (string)portal.PostJson("api/wrangler/pst/retrievefolders", new { pstFilePaths = new[] { pst }, filterStartDate = "2023-01-01", filterEndDate = "2023-12-31" }, HttpStatusCode.Created);
                var folders = Poll(() => portal.GetJson($"api/wrangler/pst/getfolderdata?requestId={id}"), d => (bool)d["status"])["folders"];
                Assert.Equal(new[] { "|0|0|1", "Inbox|2|1|1" }, folders.Select(f => $"{f["name"]}|{f["messageCount"]}|{f["filteredMessageCount"]}|{f["recursiveFilteredMessageCount"]}"));

                var progress = Poll(() => clients.Sent.Where(s => s.Method == "retrievePstFoldersProgressChanged").Select(s => (ApiRetrievePstFoldersProgressDefinition)s.Value).ToList(), p => p.Any(d => d.Status == JobStatusEnum.Complete));
                Assert.All(progress, d => Assert.Equal(id, d.Id));
                Assert.Equal((1, 1, 2), (progress.Last().CompletedFiles, progress.Last().TotalFiles, progress.Last().TotalFoldersCount));
                // A reconnecting client gets the listed jobs again.
                var before = clients.Sent.Count;
                hub.OnReconnected().Wait();
                Poll(() => clients.Sent.Skip(before).Select(s => s.Value).OfType<ApiRetrievePstFoldersProgressDefinition>().Count(d => d.Id == id), n => n == 1);
                // Source retrieval with enhanced identification reports both stages.
                var sources = (string)portal.PostJson("api/wrangler/sourcefile/retrieve", new { selectedSourcesPaths = new[] { Path.GetDirectoryName(pst) }, useEnhancedIdentification = true }, HttpStatusCode.Created);
                Poll(() => clients.Sent.Select(s => s.Value).ToList(), sent => sent.OfType<ApiRetrieveSourcesProgressDefinition>().Any(d => d.Id == sources && d.Status == JobStatusEnum.Complete)
                    && sent.OfType<ApiEnhancedFileIdentificationProgressDefinition>().Any(d => d.Id == sources && d.Status == JobStatusEnum.Complete));

                // Listing the store the stand-in cannot read gives the wrangler's error.
                id = (string)portal.PostJson("api/wrangler/pst/retrievefolders", new { pstFilePaths = new[] { outlook } }, HttpStatusCode.Created);
                var failed = Poll(() => portal.GetJson($"api/wrangler/pst/getfolderdata?requestId={id}"), d => ((string)d["statusText"]).Contains("had errors"));
                Assert.Contains("does not represent a PST that can be processed", (string)failed["statusText"]);
            }
        }

        [Fact]
        public void Pst_scan_and_repair_without_scanpst_reports_each_pst_unscanned_once()
        {
            using (var portal = new PortalHost())
            {
                var pst = WriteStore(portal);
                var id = (string)portal.PostJson("api/wrangler/pst/scanandrepair", new { pstFilePaths = new[] { pst }, createBackups = true }, HttpStatusCode.Created);
                var scan = Poll(() => portal.GetJson($"api/wrangler/pst/getscanandrepairresults?requestId={id}"), r => r["pstStateByFilePath"].HasValues);
                Assert.False((bool)scan["status"]);
                Assert.Equal((0, 1), ((int)scan["completedScanCount"], (int)scan["totalScanCount"]));
                var state = scan["pstStateByFilePath"][pst];
                Assert.Equal((false, false, 2), ((bool)state["scanFinished"], (bool)state["validPst"], (int)state["exitCode"]));
                Assert.StartsWith("Could not get ScanPST results", (string)portal.GetJson($"api/wrangler/pst/getscanandrepairresults?requestId={id}")["statusText"]);
            }
        }
    }
}
