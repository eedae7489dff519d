
namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the management controller.
    /// </summary>
    public interface IManagementModel
    {
        /// <summary>
        /// Gets the default case directory
        /// </summary>
        /// <returns>The default case directory</returns>
        string DefaultCaseDirectory { get; }

        /// <summary>
        /// Checks if the specified database exists.
        /// </summary>
        /// <param name="connector">The database connector on which to run the command.</param>
        /// <returns>True if the database exists; otherwise false.</returns>
        bool DatabaseExists(VELMELIA.GenUtils.Sql.DbConnector connector);

        /// <summary>
        /// Removes the specified case from disk and from the management store.
        /// </summary>
        /// <param name="caseUuid">Case to remove.</param>
        /// <param name="removeHomeDir">True to delete the case home directory; otherwise, false</param>
        void DeleteCase(string caseUuid, bool removeHomeDir = true);

        /// <summary>
        /// Checks if case home directory requires migrations / upgrades to the database
        /// </summary>
        /// 
        /// <param name="connector">A database connector, used for determining which case database to check</param>
        /// <param name="homeDirectory">Case home directory to check for migrations / upgrades</param>
        /// <returns>True if requires migrations; false otherwise</returns>
        /// 
        bool CaseRequiresMigrations(VELMELIA.GenUtils.Sql.DbConnector connector, string homeDirectory);

        /// <summary>
        /// Checks if a case needs the program to be updated
        /// </summary>
        /// <param name="connector">The database connector</param>
        /// <param name="homeDirectory">Location of case home directory</param>
        /// <returns>True if the program needs to be updated, false otherwise</returns>
        /// <exception cref="EdaLogicalCaseStoreGuidMismatchException">If the case UUIDs (case DB vs home dir) do not match</exception>
        bool CaseRequiresProgramUpdate(VELMELIA.GenUtils.Sql.DbConnector connector, string homeDirectory);

        /// <summary>
        /// Creates the specified database and registers it in the management store.
        /// </summary>
        /// <param name="connector">The database connector on which to run the command.</param>
        /// <param name="options">Options for the case creation</param>
        /// <returns>An instance of the newly created case.</returns>
        IEdaCase CreateCase(VELMELIA.GenUtils.Sql.DbConnector connector, CaseCreateOptions options);

        /// <summary>
        /// Migrates the case home directory databases to bring them up to date
        /// </summary>
        /// <param name="connector">A database connector, used for determining which case database to update</param>
        /// <param name="homeDirectory">Case home directory to upgrade</param>
        void MigrateCase(VELMELIA.GenUtils.Sql.DbConnector connector, string homeDirectory);

        /// <summary>
        /// Opens the specified database as a case object.
        /// </summary>
        /// <param name="connector">The database connector on which to run the command.</param>
        /// <param name="homeDirectory">Location of pathDatabaseLocation of interest</param>
        /// <returns>An instance of the newly created case.</returns>
        IEdaCase OpenCase(VELMELIA.GenUtils.Sql.DbConnector connector, string homeDirectory);

        /// <summary>
        /// Opens the case properties.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="homeDirectory">The home dir.</param>
        /// <returns> The case properties</returns>
        CaseProperties OpenCaseProperties(VELMELIA.GenUtils.Sql.DbConnector connector, string homeDirectory);

        /// <summary>
        /// Validates that configuration of all Analyzer Services link to their management store
        /// </summary>
        /// <exception cref="EdaConfigurationException">configuration not okay</exception>
        void ValidateConfiguration();

    }
}
