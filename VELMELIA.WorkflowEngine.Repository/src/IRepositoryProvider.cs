/*
 * Root entry point to storage. It exposes the audit log, configuration and jobs repositories,
 * hands out a serializer, and checks availability, reporting the outcome as a
 * RepositoryConnectionTestResult.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.Repository
{
    [ImmutableObject( true )]
    public interface IRepositoryProvider
    {
        IAuditLogRepository AuditLogRepository { get; }
        IConfigurationRepository ConfigurationRepository { get; }
        IJobsRepository JobsRepository { get; }

        IRepositorySerializer GetSerializer();

        RepositoryConnectionTestResult ValidateRepositoryAvailable();

        Task<RepositoryConnectionTestResult> ValidateRepositoryAvailableAsync();
    }
}
