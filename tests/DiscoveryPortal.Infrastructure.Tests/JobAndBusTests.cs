using System;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.DalveVan.Project;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Jobs;
using DiscoveryPortal.Jobs.Review.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DiscoveryPortal.Infrastructure.Tests
{
    public class JobAndBusTests
    {
        [Fact]
        public void Job_definitions_configurations_and_errors_are_saved_listed_updated_and_deleted()
        {
            using var portal = new Portal();
            var jobs = portal.Get<IJobRepository>();
            var executions = portal.Get<IJobExecutionRepository>();
            var id = new JobDefinitionId(Guid.NewGuid());
            var other = new JobDefinitionId(Guid.NewGuid());

            // The second job sets no source or target application.
            jobs.CreateJob(new JobDefinition { Id = id, SourceUploadName = "volume 1", Status = JobStatusEnum.Created, SourceApplication = SourceApplication.LoadFiles, TargetApplication = TargetApplication.Review });
            jobs.CreateJob(new JobDefinition { Id = other, SourceUploadName = "volume 2", Status = JobStatusEnum.Created });
            // UpdateJob takes a whole record, so the current one is read and changed with a
            // with-copy.
            jobs.UpdateJob(jobs.GetJob(id) with { Status = JobStatusEnum.Running, DocumentsUploaded = 3 });
            jobs.SaveConfiguration(id, new SimpleConcordanceToReviewConfiguration
            {
                Project = new Project { Id = new ProjectId(42), Name = "Case A" },
                UploadName = "volume 1",
                UploadType = ReviewUploadType.LoadReady,
                NativeGroups = new[] { new DirectoryGroup("VOL001", new[] { new NativeDirectory("/data/VOL001") }) },
            });
            // DOC1 is logged twice; the later message is the one expected at the end.
            executions.LogDocumentError(id, new[]
            {
                new JobDocumentError { Identifier = "DOC1", Message = "first" },
                new JobDocumentError { Identifier = "DOC2", Message = "second" },
                new JobDocumentError { Identifier = "DOC1", Message = "again" },
            });
            // DOC9 has no errors; naming it must not fail the call.
            executions.DeleteErrorsByIdentifier(id, "DOC2", "DOC9");
            // An empty identifier list must not clear the job's errors: one DOC1 error is still
            // expected.
            executions.DeleteErrorsByIdentifier(id);
            // Deleting archives the job: it is still listed and reads back as Archived.
            jobs.DeleteJob(other);

            // Read back through another start of the program.
            var again = portal.Build();
            var stored = again.GetRequiredService<IJobRepository>();
            Assert.Equal(new[] { "volume 1", "volume 2" }, stored.GetAllJobs().Select(j => j.SourceUploadName).OrderBy(n => n));
            var job = stored.GetJob(id);
            Assert.Equal((JobStatusEnum.Running, 3, false, SourceApplication.LoadFiles), (job.Status, job.DocumentsUploaded, job.Archived, job.SourceApplication));
            Assert.True(stored.GetJob(other).Archived);
            var configuration = stored.GetConfiguration<SimpleConcordanceToReviewConfiguration>(id);
            Assert.Equal(42, (int)configuration.Project.Id);
            Assert.Equal("/data/VOL001", (string)configuration.NativeGroups.Single().Directories.Single());
            Assert.Null(stored.GetConfiguration<SimpleConcordanceToReviewConfiguration>(other));
            var error = Assert.Single(again.GetRequiredService<IJobExecutionRepository>().GetErrors(id));
            Assert.Equal(("DOC1", "again"), (error.Identifier, error.Message));
            Assert.Empty(again.GetRequiredService<IJobExecutionRepository>().GetErrors(other));
        }

        [Fact]
        public void A_published_message_reaches_its_listeners_and_filtered_listeners_get_only_their_own()
        {
            using var portal = new Portal();
            var bus = portal.Get<IMessageBus>();
            // One bus per container, so publishers and subscribers share it.
            Assert.Same(bus, portal.Get<IMessageBus>());
            var mine = new JobDefinitionId(Guid.NewGuid());
            var all = new Listener();
            var filtered = new FilteredListener(mine);
            var dropped = new Listener();
            // Without a type argument, the listener is registered for both message types it
            // handles.
            bus.Subscribe(all);
            bus.Subscribe<JobStatusChanged>(filtered);
            bus.Subscribe<JobStatusChanged>(dropped);
            // Removed before anything is sent, so dropped must see nothing.
            bus.Unsubscribe<JobStatusChanged>(dropped);

            bus.SendMessage(new JobStatusChanged(mine, "mine"));
            bus.SendMessage(new JobStatusChanged(new JobDefinitionId(Guid.NewGuid()), "other"));
            // The filtered listener also handles JobCompleted, but it was subscribed only to
            // JobStatusChanged, so it does not get this message.
            bus.SendMessage(new JobCompleted(mine));

            // Messages arrive in the order they were sent.
            Assert.Equal(new[] { "mine", "other", "completed" }, all.Seen);
            Assert.Equal(new[] { "mine" }, filtered.Seen);
            Assert.Empty(dropped.Seen);
        }

        private class Listener : IMessageListener<JobStatusChanged>, IMessageListener<JobCompleted>
        {
            public List<string> Seen { get; } = new();

            public void Handle(JobStatusChanged message) => Seen.Add(message.Message);

            public void Handle(JobCompleted message) => Seen.Add("completed");
        }

        private sealed class FilteredListener : Listener, IFilteredMessageListener<JobStatusChanged, JobDefinitionId>
        {
            public FilteredListener(JobDefinitionId filter) => FilterValue = filter;

            public JobDefinitionId FilterValue { get; }

            /// <summary>
            /// The non-generic interface exposes the same id as object, for comparison with the
            /// message's filter value.
            /// </summary>
            object IFilteredMessageListener.FilterValue => FilterValue;
        }
    }
}
