/*
 * Creates a secure data store for each job definition, backed by a file named after the job
 * definition id in the job data folder.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Jobs;

#nullable enable

// ReSharper disable once CheckNamespace
namespace DiscoveryPortal.Infrastructure.Store
{
    internal class JobDataStore : SecureDataStore
    {
        private readonly IJsonConvert jsonConvert;

        public JobDataStore(FilePath storeFile, LockManager lockManager, IJsonConvert jsonConvert)
            : base(storeFile, lockManager, jsonConvert) => this.jsonConvert = jsonConvert;

        public static IDataStore Create(JobDefinitionId jobDefinitionId, IJsonConvert jsonConvert)
        {
            var logFile = Paths.JobDataStoreFolder.ToFile($"{jobDefinitionId}.job");

            // Using the id as the lock name with global scope means every store created for the
            // same job definition contends on the same lock.
            var lockManager = new LockManager(jobDefinitionId.ToString(), LockManager.LockScope.Global);

            return new JobDataStore(logFile, lockManager, jsonConvert);
        }
    }
}
