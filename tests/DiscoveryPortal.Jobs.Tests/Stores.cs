using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Domain.DataWrangling.States;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Licensing;
using DiscoveryPortal.Domain.Native;
using IXVARO.Licensing.Core;

namespace DiscoveryPortal.Jobs.Tests
{
    // In-memory versions of the stores whose program implementations live in 032 (file stores).
    // Configurations go through the program's JSON settings (070 JsonManager plus 004's
    // AddJobConverters), as the machine data store keeps them.

    internal sealed class MemoryJobRepository : IJobRepository
    {
        private readonly ConcurrentDictionary<JobDefinitionId, JobDefinition> jobs = new();
        private readonly ConcurrentDictionary<JobDefinitionId, string> configurations = new();
        /// <summary>
        /// Configurations are kept as JSON strings, so each read returns a new object and a type
        /// that does not round trip fails here.
        /// </summary>
        private readonly JsonConvert json = new();

        public JobDefinition CreateJob(JobDefinition jobRecord)
        {
            jobs[jobRecord.Id] = jobRecord;
            // Returns a copy; the dictionary keeps the record that was passed in.
            return jobRecord with { };
        }

        // As the machine store does: deleting only marks the job archived.
        public void DeleteJob(JobDefinitionId jobId) => jobs[jobId] = jobs[jobId] with { Archived = true };

        /// <summary>
        /// A snapshot list; archived jobs are included.
        /// </summary>
        public IReadOnlyCollection<JobDefinition> GetAllJobs() => jobs.Values.ToList();

        /// <summary>
        /// Throws KeyNotFoundException for an id that was never created.
        /// </summary>
        public JobDefinition GetJob(JobDefinitionId jobDefinitionId) => jobs[jobDefinitionId];

        public T GetConfiguration<T>(JobDefinitionId jobDefinitionId) where T : JobConfiguration
            => json.Deserialize<T>(configurations[jobDefinitionId]);

        public void UpdateJob(JobDefinition jobRecord) => jobs[jobRecord.Id] = jobRecord;

        public void SaveConfiguration<T>(JobDefinitionId jobDefinitionId, T configuration) where T : JobConfiguration
            => configurations[jobDefinitionId] = json.Serialize(configuration);

        public string StoredConfiguration(JobDefinitionId id) => configurations[id];
    }

    internal sealed class MemoryCredentialRepository : ICredentialRepository
    {
        private readonly ConcurrentDictionary<Type, Credentials> current = new();
        private readonly ConcurrentDictionary<(JobDefinitionId, Type), Credentials> perJob = new();

        /// <summary>
        /// Keyed by runtime type: a credential is found only by Get of its exact stored type.
        /// </summary>
        public T Get<T>() where T : Credentials => current.TryGetValue(typeof(T), out var c) ? (T)c : null;

        public T GetJobCredentials<T>(JobDefinitionId jobId) where T : Credentials
            => perJob.TryGetValue((jobId, typeof(T)), out var c) ? (T)c : null;

        /// <summary>
        /// One credential per type; storing another of the same type replaces it.
        /// </summary>
        public void Store(Credentials credentials) => current[credentials.GetType()] = credentials;

        public void StoreJobCredentials(JobDefinitionId jobId, Credentials credentials)
            => perJob[(jobId, credentials.GetType())] = credentials;
    }

    internal sealed class MemoryJobExecutionRepository : IJobExecutionRepository
    {
        private readonly ConcurrentDictionary<JobDefinitionId, List<JobDocumentError>> errors = new();

        public void DeleteErrorsByIdentifier(JobDefinitionId jobDefinitionId, params string[] identifiers)
        {
            // An unknown job has no list and nothing is removed.
            if (errors.TryGetValue(jobDefinitionId, out var list))
                lock (list) list.RemoveAll(e => identifiers.Contains(e.Identifier));
        }

        public IReadOnlyCollection<JobDocumentError> GetErrors(JobDefinitionId jobDefinitionId)
        {
            // GetOrAdd gives an unknown job an empty list rather than failing.
            var list = errors.GetOrAdd(jobDefinitionId, _ => new List<JobDocumentError>());
            // A copy is returned so the caller never sees later additions.
            lock (list) return list.ToList();
        }

        public void LogDocumentError(JobDefinitionId jobDefinitionId, IEnumerable<JobDocumentError> error)
        {
            var list = errors.GetOrAdd(jobDefinitionId, _ => new List<JobDocumentError>());
            lock (list) list.AddRange(error);
        }
    }

    /// <summary>
    /// The mailbox wrangler (032, Outlook/PST on Windows) is not used by these uploads: no PSTs are
    /// configured, so only its progress events are subscribed to.
    /// </summary>
    internal sealed class NoPstWranglerRepository : IPstWranglerRepository
    {
        /// <summary>
        /// Handlers are accepted and dropped, so subscribing works and no event is ever raised.
        /// </summary>
        public event IPstWranglerRepository.PstWranglingProgressDelegate PstWranglingProgress { add { } remove { } }
        public event IPstWranglerRepository.PstWranglingStartedDelegate PstWranglingStarted { add { } remove { } }

        /// <summary>
        /// Every other member throws, so any upload that reaches the wrangler fails visibly.
        /// </summary>
        public bool CancelRequest(JobDefinitionId jobId) => throw new NotSupportedException();
        public bool DeleteRequest(JobDefinitionId jobId) => throw new NotSupportedException();
        public IList<WranglerBaseJobDefinition> GetJobs() => throw new NotSupportedException();
        public IAsyncEnumerable<FileGroup> CreateOutputPsts(IEnumerable<PstGroup> psts) => throw new NotSupportedException();
        public bool GetPstFoldersRequestResult(JobDefinitionId jobId, out IEnumerable<WranglerPstFolder> folders, out string statusText) => throw new NotSupportedException();
        public bool GetScanAndRepairRequestResult(JobDefinitionId jobId, out WranglerScanAndRepairPstsResult results, out string statusText) => throw new NotSupportedException();
        public PstState GetPstState(string pstFilePath) => throw new NotSupportedException();
        public ScanPstInstallationState GetScanPstInstallationState() => throw new NotSupportedException();
        public JobDefinitionId RequestRetrievePstFolders(RetrievePstFoldersConfiguration retrievePstFoldersConfig) => throw new NotSupportedException();
        public JobDefinitionId RequestScanAndRepairPsts(ScanAndRepairPstsConfiguration scanAndRepairConfig) => throw new NotSupportedException();
        public WranglerPstsValidationResult ValidateRequestedPsts(IList<string> pstFilePaths) => throw new NotSupportedException();
    }

    /// <summary>
    /// The licence service as 032's runtime licence manager joins it: connect to the configured
    /// licence server through 068's LicensingFramework, then check the portal feature out. The
    /// server here is 068's stand-in, which refuses every checkout.
    /// </summary>
    internal sealed class SentinelLicensingService : ILicensingService
    {
        private readonly string server;

        public SentinelLicensingService(string server) => this.server = server;

        public int CheckedIn { get; private set; }

        public LicenseCheckout Checkout(LicenseType license)
        {
            // Connects again on every checkout.
            LicensingFramework.ConnectToServer(server);
            // The same feature is checked out whatever license type is asked for.
            LicensingFramework.ActiveLicenseManager.CheckOut("PORTAL_CONNECT_R");
            return new LicenseCheckout { Type = license };
        }

        public void CheckIn(LicenseCheckout checkout)
        {
            // Counted before the call, so a check-in that throws is still counted.
            CheckedIn++;
            LicensingFramework.ActiveLicenseManager.CheckIn("PORTAL_CONNECT_R");
        }
    }
}
