using System.Collections.Generic;
using IXVARO.EdaData.Sources;

namespace IXVARO.Eda.Models.ImportSets
{
    /// <summary>
    /// The import set builder allows for the creation of custodians, adding sources, updating ufdr phone numbers, changing custodian names,
    /// retrieving a list of custodians, and removing sources and custodians.
    /// </summary>
    public interface IImportSetBuilder
    {
        /// <summary>
        /// Creates a custodian.
        /// </summary>
        /// <param name="custodianId">the custodian Id to be associated with the created custodian</param>
        /// <returns>The custodian</returns>
        ImportCustodian AddCustodian(int custodianId);

        /// <summary>
        /// Gets/sets the import set label
        /// </summary>
        string ImportSetLabel { get; set; }

        /// <summary>
        /// Adds sources to the import set for the given custodian.
        /// </summary>
        /// <param name="filesAndFolders">the list of files to be added to the import set</param>
        /// <param name="custodian">the custodian to be associated with the import sources</param>
        /// <param name="fileListName">an optional file list name associated with the sources</param>
        /// <returns>The sources</returns>
        IReadOnlyList<ImportSource> AddSources(List<string> filesAndFolders,
            ImportCustodian custodian, string fileListName = "");

        /// <summary>
        /// Adds sources to the import set for the given custodian as specified by its integer ID.
        /// </summary>
        /// <returns>List of sources that were added to the import set</returns>
        IReadOnlyList<ImportSource> AddSources(List<string> filesAndFolders, int custodianId, string fileListName = "");

        /// <summary>
        /// Adds sources to the import set.
        /// </summary>
        /// <param name="filesAndFolders">the list of files to be added to the import set</param>
        /// <param name="createMultipleCustodians">true if multiple custodians can be created in the import set and false if a single custodian will be created to hold the import sources</param>
        /// <param name="fileListName">an optional file list name associated with the sources</param>
        /// <returns>The sources</returns>
        IReadOnlyList<ImportSource> AddSources(List<string> filesAndFolders, bool createMultipleCustodians, string fileListName = "");
		
        /// <summary>
        /// Associates ImportSource model items with the specified source
        /// </summary>
        /// <param name="sources">the set of sources to be associated with the import source object</param>
        void AddUncommittedSources(IEnumerable<Source> sources);

        /// <summary>
        /// Retrieves a list of custodians.
        /// </summary>
        /// <returns>The list of custodians</returns>
        IReadOnlyList<ImportCustodian> Custodians();

        /// <summary>
        /// Gets/sets import set identifier
        /// </summary>
        int ImportSetId { get; set; }

        /// <summary>
        /// True/false if the data has already been committed to the case database.
        /// </summary>
        bool IsCommitted { get; }

        /// <summary>
        /// True/false if the data is an explore app import
        /// </summary>
        bool IsExploreAppImport { get; }

        /// <summary>
        /// True/false if the data is an IXVARO import
        /// </summary>
        bool PopulateIXVARO { get; set; }

        /// <summary>
        /// Removes the indicated source custodian.
        /// </summary>
        /// <param name="custodian">the custodian to be removed</param>
        void RemoveCustodian(ImportCustodian custodian);

        /// <summary>
        /// Removes all indicated sources.
        /// </summary>
        /// <param name="uncommittedSources">The list of uncommitted sources to be removed.</param>
        void RemoveSources(List<ImportSource> uncommittedSources);

        /// <summary>
        /// Retrieves list of sources for the given custodian.
        /// </summary>
        /// <returns>The list of sources</returns>
        IReadOnlyList<ImportSource> Sources(ImportCustodian custodian);

        /// <summary>
        /// Creates a custodian and returns it.
        /// </summary>
        /// <param name="custodianName">The name of the custodian, cannot be null</param>
        /// <returns>The custodian</returns>
        ImportCustodian CreateCustodian(string custodianName);

        /// <summary>
        /// Retrieves The list of sources as given by custodian id.
        /// </summary>
        /// <returns>The list of sources</returns>
        IReadOnlyList<ImportSource> Sources(int custodianId);

        /// <summary>
        /// Retrieves the full list of sources without regard to custodians.
        /// </summary>
        /// <returns>The list of sources</returns>
        IReadOnlyList<ImportSource> Sources();

        /// <summary>
        /// Changes the name of the given custodian as specified by its integer ID.
        /// </summary>
        /// <returns>The changed custodian</returns>
        ImportCustodian ChangeCustodianName(int custodianId, string newCustodianName);

        /// <summary>
        /// Gets the ufdr phone numbers for a custodian
        /// </summary>
        /// <returns>The phone numbers</returns>
        string GetUfdrPhoneNumbersForCustodian(int custodianId);

        /// <summary>
        /// Updates ufdr phone numbers
        /// </summary>
        void UpdateUfdrPhoneNumbers(int sourceId, int custodianId, string phoneNumbers);
    }

}
