/*
 * Declares database administration operations, each in a blocking and a Task-returning form:
 * creating the database, checking its version and testing the repository connection.
 */
using VELMELIA.GenUtils.Sql;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    public interface IRepositoryDatabaseAdministrator
    {
        void CreateDatabase();

        Task CreateDatabaseAsync();

        string ValidateDatabaseVersion();

        Task<string> ValidateDatabaseVersionAsync();

        DbConnectionTestResult ValidateRepository();

        Task<DbConnectionTestResult> ValidateRepositoryAsync();
    }
}
