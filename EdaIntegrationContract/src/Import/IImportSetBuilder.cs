namespace EdaIntegrationContract.Import
{
    using System.Collections.Generic;

    /// <summary>
    /// <para>
    /// Builds an import set.  The first thing an importsetbuilder must do is refer to custodinas and source folders.
    /// Custodians are shared across multiple import sets and can be reference multiple time within a single set
    /// but these methods can only operate on uncommitted import sets.
    /// </para>
    /// </summary>
    public interface IImportSetBuilder
    {
        /// <summary>
        /// Indicates the user facing label for the importset.
        /// </summary>
        string ImportSetLabel { get; set; }

        /// <summary>
        /// Indicates whether this builder has been committed to the database.
        /// </summary>
        bool IsCommitted { get; }

        /// <summary>
        /// Populates the IXVARO database for the case after import is completed. Creates files for files populated into:
        ///
        /// ExtractedText
        /// NativeFiles
        /// MetadataProps
        /// </summary>
        bool PopulateIXVARO { get; set; }

        /// <summary>
        /// Adds a new custodian and assign it to import set with given name 
        /// </summary>
        ICustodian AddCustodian(string custodianName);

        /// <summary>
        /// Adds existing custodian with given ID to import set 
        /// </summary>
        ICustodian AddCustodian(int custodianId);

        /// <summary>
        /// Adds a collection of folders and files to the inventory under the supplied custodian identifier.
        /// </summary>
        /// <param name="filesAndFolders">A collection of paths to files and folders of interest.</param>
        /// <param name="custodian">The custodian this file should be associated with.</param>
        /// <param name="fileListName">If a filelist is passed, this should provide the base root for the list file.</param>
        IReadOnlyList<ISource> AddSources(List<string> filesAndFolders, ICustodian custodian, string fileListName = "");

        /// <summary>
        /// Adds a collection of folders and files to the inventory, and generates custodians based on the supplied designation
        /// </summary>
        /// <param name="filesAndFolders">A collection of paths to files and folders of interest.</param>
        /// <param name="createMultipleCustodians">Whether or not to add custodians</param>
        /// <param name="fileListName">If a filelist is passed, this should provide the base root for the list file.</param>
        IReadOnlyList<ISource> AddSources(List<string> filesAndFolders, bool createMultipleCustodians, string fileListName = "");

        /// <summary>
        /// Returns a list of all custodians within the import set.
        /// </summary>
        IReadOnlyList<ICustodian> Custodians();

        /// <summary>
        /// Returns the UFDR phone numbers that are set up
        /// </summary>
        /// <param name="custodianId">The custodian for which the data is needed</param>
        string GetUfdrPhoneNumbersForCustodian(int custodianId);

        /// <summary>
        /// Removes this custodian from the import set. Also removes all sources that are related to this custodian
        /// Does not modify database: operation will be invalidated if commit session is cancelled
        /// </summary>
        /// <param name="custodian">Custodian to remove</param>
        void RemoveCustodian(ICustodian custodian);

        /// <summary>
        /// Remove all sources from import set. Does not modify database: operation will be invalidated if commit session is cancelled
        /// </summary>
        /// <param name="uncommittedSources"></param>
        void RemoveSources(List<ISource> uncommittedSources);

        /// <summary>
        /// Return all sources for all custodians in the set
        /// </summary>
        IReadOnlyList<ISource> Sources();

        /// <summary>
        /// Returns all sources for a given custoidan in the builder.
        /// </summary>
        IReadOnlyList<ISource> Sources(ICustodian custodian);

        /// <summary>
        /// Returns all sources for a given custoidanId in the builder.
        /// </summary>
        IReadOnlyList<ISource> Sources(int custodianId);

        /// <summary>
        /// <para>Updates the custodian name of the given custodian id in the import set</para>
        /// <para>Does not modify database: operation will be invalidated if commit session is cancelled</para>
        /// </summary>
        /// <param name="custodianId">The custodian to work with.</param>
        /// <param name="newCustodianName">The name to give the custodian upon being committed.</param>
        ICustodian UpdateCustodianName(int custodianId, string newCustodianName);

        /// <summary>
        /// Updates the phone numbers for the given custodian and source
        /// </summary>
        /// <param name="sourceId">The source id for which the data is needed</param>
        /// <param name="custodianId">The custodian id for which the data is needed</param>
        /// <param name="phoneNumbers">Comma separated phone numbers</param>
        void UpdateUfdrPhoneNumbers(int sourceId, int custodianId, string phoneNumbers);
    }
}
