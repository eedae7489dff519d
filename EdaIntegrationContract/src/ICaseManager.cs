namespace EdaIntegrationContract
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Manages EDA cases.
    /// </summary>
    public interface ICaseManager
    {
        /// <summary>
        /// Returns summary data for all cases.
        /// </summary>
        /// <returns>Summary data for all cases.</returns>
        IEnumerable<Case.ICaseListing> All();

        /// <summary>
        /// Returns a value indicating if a case with the specified name exists.
        /// </summary>
        /// <param name="caseName">Name of case to look for.</param>
        /// <returns>True if case with specified name if found; otherwise, false.</returns>
        bool CaseExistsByName(string caseName);

        /// <summary>
        /// Creates a case.
        /// </summary>
        /// <param name="caseName">The primary name of the case, must be unique.</param>
        /// <param name="caseDirectory">The principal directory for the case.  All files, directories and data are module below this directory.
        /// If not specified a directory will be created based on the configuration CaseBaseDirectory setting and the name of the case.</param>
        /// <param name="client">The name of the client for the case.</param>
        /// <param name="description">Descriptive information to identify this case.</param>
        /// <param name="applyDefaultFileTypeFilters">Whether to apply file filter defaults for this case.</param>
        /// <param name="databaseConnectionString">Database connection string to use.
        /// If the connection string starts with + the remainder of the conneciton string is appended to the databse server configured for the account.
        /// If the connection string is not specified, the default SQL instance will be used if one is configured.</param>
        /// <param name="caseId">Optional ID that will be given to the new case.</param>
        /// <returns>An ICase object for the new case.</returns>
        Case.ICase Create(string caseName
            , string caseDirectory = "", string client = "", string description = ""
            , bool applyDefaultFileTypeFilters = false
            , string databaseConnectionString = ""
            , Guid? caseId = null);

        /// <summary>
        /// Removes all case data from the system.
        /// </summary>
        /// <param name="caseId">The unique ID associated with the case.</param>
        /// <param name="removeHomeDirectory">Indicate whether to remove the data from the home directory.  If the home directory is
        /// a shared directory additioanl processing to remove only case data files will occur.</param>
        void Delete(Guid caseId, bool removeHomeDirectory = true);

        /// <summary>
        /// Returns an interface to an existing EDA case.
        /// </summary>
        /// <param name="caseId">The unique ID for the case, this cannot be empty.</param>
        /// <param name="runMigrations">Specify whether to run database migrations in prepartion to work with this case.</param>
        /// <returns>An ICase interface object.</returns>
        Case.ICase OpenCaseById(Guid caseId, bool runMigrations = false);

        /// <summary>
        /// Returns an interface to an existing EDA case.
        /// </summary>
        /// <param name="caseName">The name of the case, this cannot be empty.</param>
        /// <param name="runMigrations">Specify whether to run database migrations in prepartion to work with this case.</param>
        /// <returns>An ICase interface object.</returns>
        Case.ICase OpenCaseByName(string caseName, bool runMigrations = false);

        /// <summary>
        /// Returns an interface to an existing EDA case; does not provide access to Turbo Import processing.  If the given case is Turbo Import case then null will be returned.
        /// </summary>
        /// <param name="caseName">The name of the case.</param>
        /// <param name="runMigrations">Specify whether to run database migrations in prepartion to work with this case.</param>
        /// <returns>An ICase interface object, null if there is no matching Explore case.</returns>
        Case.ICase OpenCaseByNameNonTI(string caseName, bool runMigrations = true);

        /// <summary>Updates any changes made in the local interface back to EDA.</summary>
        /// <param name="theCase">The case being updated.</param>
        void Update(Case.ICase theCase);
    }
}
