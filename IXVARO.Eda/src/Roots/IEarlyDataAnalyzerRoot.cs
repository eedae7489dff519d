#region Using Directives

using VELMELIA.GenUtils.Sql;
using IXVARO.Eda.Models;

#endregion

namespace IXVARO.Eda.Roots
{
    /// <summary>
    /// Entry point for creating, connecting to and upgrading the analysis database.
    /// </summary>
    public interface IEarlyDataAnalyzerRoot
    {
        void InitializeLogging();

        /// <summary>
        /// Connects to the EDA Environment with the given connector
        /// </summary>
        IEdaEnvironment ConnectToEdaEnvironment(DbConnector dbConnector);

        /// <summary>
        /// Creates an Early Data Analyzer Environment in a new database
        /// </summary>
        /// <param name="dbConnector">Connector with credentials to use to create the database</param>
        IEdaEnvironment CreateEarlyDataAnalyzer(DbConnector dbConnector);

        /// <summary>
        /// Checks that the database behind the connector holds an analysis environment.
        /// </summary>
        bool Exists(DbConnector connector);

        void Migrate(DbConnector connector);


        /// <summary>
        /// True when the database schema is older than this program and Migrate should be run.
        /// </summary>
        bool RequiresMigration(DbConnector connector);

        /// <summary>
        /// True when the database is newer than this program, so the program, not the database,
        /// must be updated.
        /// </summary>
        bool RequiresProgramUpdate(DbConnector connector);
    }
}
