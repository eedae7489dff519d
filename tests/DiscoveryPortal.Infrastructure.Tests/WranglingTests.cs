using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Data.Wrangler.API.Interfaces;
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Results;
using Data.Wrangler.API.Status;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DiscoveryPortal.Infrastructure.Tests
{
    /// <summary>
    /// 035's WranglerManager over the wrangler repositories the portal registers (032 on 054's engine).
    /// </summary>
    public class WranglingTests
    {
        private static T Poll<T>(Func<(bool done, T value)> read)
        {
            for (var i = 0; i < 200; i++, Thread.Sleep(50))
            {
                var (done, value) = read();
                if (done) return value;
            }
            throw new TimeoutException();
        }

        private sealed class Progress : IMessageListener<RetrievePstFoldersJobProgress>, IMessageListener<RetrieveSourcesJobProgress>
        {
            public readonly List<JobStatusEnum> Pst = new(), Sources = new();
            public void Handle(RetrievePstFoldersJobProgress message) => Pst.Add(message.ProgressDefinition.Status);
            public void Handle(RetrieveSourcesJobProgress message) => Sources.Add(message.ProgressDefinition.Status);
        }

        /// <summary>
        /// The manager is made with the PST and report wranglers, which set their Aspose licences
        /// from their embedded resource as they are made; no licence ships, so it is refused. The
        /// source-file and data-file stores set none and work behind it.
        /// </summary>
        [Fact]
        public void The_manager_stops_at_the_wrangler_licences_while_sources_and_filter_templates_work_behind_it()
        {
            using var portal = new Portal();
            var refused = Assert.Throws<InvalidOperationException>(() => portal.Get<WranglerManager>());
            Assert.Equal("The license is not accepted: no licence can be verified here.", refused.Message);

            var progress = new Progress();
            portal.Get<IMessageBus>().Subscribe(progress);
            var sources = Directory.CreateDirectory(Path.Combine(portal.Root, "sources")).FullName;
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(sources, "Alice")).FullName, "mail.pst"), "x");
            File.WriteAllText(Path.Combine(sources, "Alice", "note.txt"), "hello");

            var repository = portal.Get<ISourceFileWranglerRepository>();
            var sourceJob = repository.RequestRetrieveSources(new RetrieveSourcesConfiguration { SelectedSourcesPaths = new List<string> { sources } });
            var files = Poll(() => (repository.GetRetrievalRequestResults(sourceJob, out var f, out _), f)).ToList();
            Assert.Equal(new[] { "mail.pst PST", "note.txt Plain Text" }, files.Select(f => f.Name + " " + f.Filetype).OrderBy(n => n));
            Assert.True(Poll(() => (progress.Sources.Contains(JobStatusEnum.Complete), true)));
            Assert.True(repository.DeleteRequest(sourceJob));

            var templates = portal.Get<IDataFileWranglerRepository>();
            var template = Path.Combine(portal.Root, "filter.dwft");
            Assert.True(templates.SaveFilterTemplateFile(new SaveFilterTemplateFileConfiguration(new List<string> { "pst", "Plain Text" }, template, false, new DateTime(2023, 1, 1), null)).Success);
            var read = templates.RetrieveFilterTemplateFileContents(template);
            Assert.Equal(new[] { "PST", "Plain Text" }, read.FiletypesToExclude);
            Assert.Equal((new DateTime(2023, 1, 1), null), (read.StartDate, read.EndDate));
            var wrongName = templates.SaveFilterTemplateFile(new SaveFilterTemplateFileConfiguration(new List<string> { "pst" }, Path.Combine(portal.Root, "filter.txt"), false, null, null));
            Assert.False(wrongName.Success);
            Assert.Contains("does not have the correct extension", wrongName.Errors);
            Assert.Contains("does not exist", templates.RetrieveFilterTemplateFileContents(Path.Combine(portal.Root, "none.dwft")).Errors);
        }

        [Fact]
        public void Each_source_retrieval_gives_its_own_pst_paths()
        {
            using var portal = new Portal();
            var repository = portal.Get<ISourceFileWranglerRepository>();
            JobDefinitionId Retrieve(string name)
            {
                var folder = Directory.CreateDirectory(Path.Combine(portal.Root, name)).FullName;
                File.WriteAllText(Path.Combine(folder, name + ".pst"), "x");
                var job = repository.RequestRetrieveSources(new RetrieveSourcesConfiguration { SelectedSourcesPaths = new List<string> { folder } });
                Poll(() => (repository.GetRetrievalRequestResults(job, out _, out _), true));
                return job;
            }
            var first = Retrieve("first");
            Retrieve("second");

            Assert.True(repository.GetRequestedPstFilePaths(first, out var paths));
            Assert.EndsWith("first.pst", paths.Single());
        }

        [Fact]
        public void A_cancelled_source_retrieval_and_its_reports_answer_could_not_get_results()
        {
            using var portal = new Portal();
            var repository = portal.Get<ISourceFileWranglerRepository>();
            // What a run that is cancelled stores for its job: no result. (Cancelling a real run
            // races its end: a small folder is often walked before the flag is seen.)
            var job = new JobDefinitionId(Guid.NewGuid());
            repository.RetrieveSourcesResults.Add(job, null);

            Assert.False(repository.GetRetrievalRequestResults(job, out var files, out var text));
            Assert.Empty(files);
            Assert.Equal($"Could not get results for request with job ID: {job}", text);
            Assert.False(repository.GetRequestedPstFilePaths(job, out _));
            // The portal's manager stops at the licences (above); a cancelled run's reports ask
            // only the source-file store, so the manager is made here over that store alone.
            var report = new WranglerManager(null, repository, null, null).CreateSourceSelectionMetadataReport(
                new SourceSelectionReportConfiguration(job, new Dictionary<string, IList<int>> { ["Plain Text"] = new List<int> { 0 } }, portal.Root));
            Assert.Equal((false, text), (report.Success, report.Errors));
        }

        [Fact]
        public void A_source_retrieval_with_enhanced_identification_that_is_cancelled_ends_and_leaves_the_job_list()
        {
            using var portal = new Portal();
            var repository = portal.Get<ISourceFileWranglerRepository>();
            var sources = Directory.CreateDirectory(Path.Combine(portal.Root, "many")).FullName;
            for (var i = 0; i < 2000; i++) File.WriteAllText(Path.Combine(sources, i + ".txt"), "x");

            var job = repository.RequestRetrieveSources(new RetrieveSourcesConfiguration { SelectedSourcesPaths = new List<string> { sources }, UseEnhancedIdentification = true, EnhancedFileIdentificationThreads = 1 });
            Assert.True(repository.CancelRequest(job));
            Assert.False(Poll(() => (repository.RetrieveSourcesResults.ContainsKey(job), repository.GetRetrievalRequestResults(job, out _, out _))));
            Assert.True(Poll(() => (!repository.GetJobs().Any(), true)));
        }

        /// <summary>A walk that reports its first folder, then loses its source.</summary>
        private sealed class FailingWrangler : ISourceFileWrangler
        {
            public int EnhancedIdentificationThreadCount => 0;
            public CopyFilesResult CopyFilesToOutput(ICollection<IFileData> files, string output, ICancelToken c, ICopyFilesMonitor m) => throw new NotSupportedException();
            public RetrieveFilesResult RetrieveSources(ICollection<string> s, uint l, bool a, bool o, string e, uint f, ICancelToken c, IRetrieveFilesMonitor m) => Fail(m);
            public RetrieveFilesResult RetrieveSources(ICollection<string> s, uint l, uint t, bool a, bool o, string e, uint f, ICancelToken c, IRetrieveFilesMonitor m) => Fail(m);
            public RetrieveFilesResult RetrieveSources(ICollection<string> s, IDictionary<string, DateTime> x, uint l, bool a, bool o, string e, uint f, ICancelToken c, IRetrieveFilesMonitor m) => Fail(m);
            public RetrieveFilesResult RetrieveSources(ICollection<string> s, IDictionary<string, DateTime> x, uint l, uint t, bool a, bool o, string e, uint f, ICancelToken c, IRetrieveFilesMonitor m) => Fail(m);

            private static RetrieveFilesResult Fail(IRetrieveFilesMonitor monitor)
            {
                monitor.UpdateStatus(new RetrieveFilesStatus { DirectoriesVisited = 1 });
                throw new IOException("The network path was not found.");
            }
        }

        [Fact]
        public void A_source_retrieval_whose_wrangler_throws_stores_the_failure_and_leaves_the_job_list()
        {
            using var portal = new Portal(services => services.AddSingleton<ISourceFileWrangler>(new FailingWrangler()));
            var repository = portal.Get<ISourceFileWranglerRepository>();
            var job = repository.RequestRetrieveSources(new RetrieveSourcesConfiguration { SelectedSourcesPaths = new List<string> { portal.Root } });
            Assert.True(Poll(() => (repository.GetJobs().Any(), true)));

            Poll(() => (repository.RetrieveSourcesResults.ContainsKey(job), true));
            Assert.False(repository.GetRetrievalRequestResults(job, out _, out var text));
            Assert.Contains("The network path was not found.", text);
            Assert.True(Poll(() => (!repository.GetJobs().Any(), true)));
        }
    }
}
