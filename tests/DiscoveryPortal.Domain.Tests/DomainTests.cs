using System;
using System.Linq;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Domain.TimeZones;
using TimeZone = DiscoveryPortal.Domain.TimeZones.TimeZone;
using Xunit;

namespace DiscoveryPortal.Domain.Tests
{
    /// <summary>
    /// Value semantics of ids, value records, job records and messages.
    /// </summary>
    public class DomainTests
    {
        [Fact]
        public void IdsAndValueRecordsCompareByValueAndType()
        {
            Guid guid = Guid.NewGuid();
            // A Guid converts implicitly to the id.
            JobDefinitionId id = guid;
            Assert.Equal(new JobDefinitionId(guid), id);
            Assert.True(new JobDefinitionId(guid) == id);
            Assert.Equal(id.GetHashCode(), new JobDefinitionId(guid).GetHashCode());
            Assert.Equal(guid, (Guid)id);
            Assert.NotEqual(new JobDefinitionId(Guid.NewGuid()), id);

            // Same wrapped value, different id types: never equal.
            Assert.False(new RelativityWorkspaceId(7).Equals(new RelativityFolderId(7)));
            Assert.Equal(7, (int)(RelativityFieldId)7);

            // NewProject and None are the same value.
            Assert.Equal(ProjectId.NewProject, ProjectId.None);
            Assert.Equal((ProjectId)12, new ProjectId(12));
            Assert.Equal(12, (int)(ProjectId)12);

            // Default wraps the literal "<DEFAULT>", so it never equals None.
            Assert.Equal(FileGroupName.Default, (FileGroupName)"<DEFAULT>");
            Assert.Equal("", (string)FileGroupName.None);
            Assert.NotEqual(FileGroupName.Default, FileGroupName.None);
            Assert.Equal((NativeFile)"a.txt", new NativeFile("a.txt"));
        }

        [Fact]
        public void TimeZoneLookupFindsSystemZonesById()
        {
            var manager = new TimeZoneManager();
            var zones = manager.GetTimezones();
            Assert.NotEmpty(zones);
            Assert.True(zones.Count(z => z.IsSystemTimezone) <= 1);

            // Takes the first zone the machine reports, so the test holds on any zone set.
            TimeZoneInfo system = TimeZoneInfo.GetSystemTimeZones().First();
            TimeZone found = manager.GetTimeZoneFromId(new TimeZoneId(system.Id));
            Assert.NotNull(found);
            Assert.Equal(system.DisplayName, found.Name);
            // Lookups by string and by TimeZoneId return the same instance.
            Assert.Same(found, manager.GetTimeZoneFromId(system.Id));

            // An unknown id gives null, not an exception.
            Assert.Null(manager.GetTimeZoneFromId("No/Such_Zone"));

            // A time zone is identified by its id only.
            Assert.Equal(new TimeZone { Id = "X", Name = "one" }, new TimeZone { Id = "X", Name = "two", IsSystemTimezone = true });
            Assert.NotEqual(new TimeZone { Id = "X" }, new TimeZone { Id = "Y" });
        }

        [Fact]
        public void JobStateChangesAreNewRecordsThatDifferOnlyWhenSomethingChanged()
        {
            JobDefinitionId id = Guid.NewGuid();
            var created = new JobDefinition
            {
                Id = id,
                Status = JobStatusEnum.Created,
                SourceApplication = SourceApplication.IXVARO,
                TargetApplication = TargetApplication.Review
            };
            // Without an explicit priority a job gets 1000.
            Assert.Equal(1000, created.Priority);
            Assert.Null(created.Started);
            Assert.Null(created.Ended);

            // Each with makes a copy; created keeps its Created status, as checked below.
            var running = created with { Status = JobStatusEnum.Running, Started = DateTime.Now };
            var paused = running with { Status = JobStatusEnum.Paused };
            var resuming = paused with { Status = JobStatusEnum.Resuming };

            Assert.Equal(JobStatusEnum.Created, created.Status);
            Assert.NotEqual(created, running);
            Assert.NotEqual(running, paused);
            // Back at Running with every other value unchanged, the record equals running.
            Assert.Equal(running, resuming with { Status = JobStatusEnum.Running });
            // An update that changes nothing gives an equal record (JobManager then writes nothing).
            Assert.Equal(paused, paused with { });
            Assert.Equal(id, resuming.Id);

            // Stored statuses are numbers: the order of the members is fixed.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 },
                new[] { JobStatusEnum.Created, JobStatusEnum.Running, JobStatusEnum.CompletedWithErrors, JobStatusEnum.Complete,
                    JobStatusEnum.Fatal, JobStatusEnum.Cancelled, JobStatusEnum.Waiting, JobStatusEnum.Paused, JobStatusEnum.Resuming }
                    .Select(s => (int)s));
        }

        [Fact]
        public void JobMessagesCompareByTheirContent()
        {
            JobDefinitionId id = Guid.NewGuid();
            Assert.Equal(new JobPaused(id), new JobPaused(new JobDefinitionId((Guid)id)));
            // Different message types are unequal even for the same job; the type argument lets
            // two unrelated records be compared.
            Assert.NotEqual<IMessage>(new JobPaused(id), new JobCompleted(id));
            Assert.Equal(new EngineShutdownMessage(), new EngineShutdownMessage());

            var job = new JobDefinition { Id = id };
            // JobResumed compares the job it holds by value, so a copy of that job is enough.
            Assert.Equal(new JobResumed(job), new JobResumed(job with { }));
            Assert.NotEqual(new JobResumed(job), new JobResumed(job with { Status = JobStatusEnum.Resuming }));
        }

        /// <summary>
        /// Case is passed to the base record as the filter value.
        /// </summary>
        private sealed record CaseMessage(string Case) : FilterableMessageRecord<string>(Case);

        [Fact]
        public void FilterableMessageExposesItsFilterValueTypedAndBoxed()
        {
            var message = new CaseMessage("c1");
            Assert.Equal("c1", message.FilterValue);
            // Through the non-generic interface the value comes back boxed as object, and it is
            // still "c1".
            Assert.Equal("c1", ((IFilterableMessage)message).FilterValue);
            Assert.Equal(new CaseMessage("c1"), message);
            Assert.NotEqual(new CaseMessage("c2"), message);
        }
    }
}
