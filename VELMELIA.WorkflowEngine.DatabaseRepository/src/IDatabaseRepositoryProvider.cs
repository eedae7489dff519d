/*
 * Extends the repository provider contract with access to an administrator for the backing
 * database.
 */
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    public interface IDatabaseRepositoryProvider : IRepositoryProvider
    {
        IRepositoryDatabaseAdministrator RepositoryAdministrator { get; }
    }
}
