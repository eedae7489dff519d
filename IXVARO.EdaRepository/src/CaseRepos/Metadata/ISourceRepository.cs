using IXVARO.EdaData;
using IXVARO.EdaData.Sources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Contract for creating, querying, counting and deleting sources, and for moving their state
    /// and analysis counters along. A source groups the inventory items collected from one input.
    /// </summary>
    public interface ISourceRepository
    {
        /// <summary>
        /// Adds the original-input column to the source data. It takes no arguments, so it applies
        /// to the whole case and not to one source.
        /// </summary>
        void AddOriginalInputColumn();

        /// <summary>
        /// Persists a Source
        /// </summary>
        /// <param name="newSource">The source to persist</param>
        /// <returns>The added source.</returns>
        Source AddSource(Source newSource);

        /// <summary>
        /// Persists a collection of sources into the database
        /// </summary>
        /// <param name="newSources">The sources to persist</param>
        /// <returns>The added sources</returns>
        IList<Source> AddSources(IEnumerable<Source> newSources);

        /// <summary>
        /// Adds exceptionChange to the source's analysis exception counter. A negative value lowers
        /// it, so paired calls of +1 and -1 leave the counter unchanged.
        /// </summary>
        void AdjustAnalysisExceptionCounter(int sourceId, int exceptionChange);

        /// <summary>
        /// Adds or subtracts from the OCR exception counters for a source.
        /// </summary>
        /// <param name="sourceId">ID of the source to adjust OCR counters for.</param>
        /// <param name="noContentChange">Adjustment to the number of Not Analyzed items due to no content.</param>
        /// <param name="cannotOcrChange">Adjustment to the number of Not Analyzed items due to OCR being unable to OCR.</param>
        /// <param name="errorChange">Adjustment to the number of Not Analyzed items due to OCR engine in ternal errors.</param>
        /// <param name="failureChange">Adjustment to the number of Not Analyzed items due to OCR failures.</param>
        void AdjustOcrExceptionCounters(int sourceId, int noContentChange, int cannotOcrChange, int errorChange, int failureChange);

        /// <summary>
        /// Applies an inventory filter to one source, using the excluded-folder list passed as a
        /// single string.
        /// </summary>
        void ApplyInventoryFilter(int sourceId, string excludedFolders);

        /// <summary>
        /// Updates the inventory state of a Source.
        /// </summary>
        /// <param name="source">Source to update the state for.</param>
        /// <param name="newState">The new state of the Source.</param>
        void ChangeInventoryState(Source source, InventoryState newState);

        /// <summary>
        /// Changes the state of the given source
        /// </summary>
        /// <param name="sourceId">Source to change</param>
        /// <param name="state">State to apply</param>
        void ChangeSourceState(int sourceId, SourceState state);

        /// <summary>
        /// Deletes all sources, usually called when restoring an archive file. Source ids still need to be in DB to
        /// avoid issues.
        /// </summary>
        void DeleteAllSources();

        /// <summary>
        /// Deletes a source
        /// </summary>
        /// <param name="sourceId">Source to delete</param>
        void DeleteSource(int sourceId);

        /// <summary>
        /// Removes the exception records kept for the given source.
        /// </summary>
        void DeleteSourceExceptions(int sourceId);

        /// <summary>
        /// This method deletes any source matching one of the source ids passed in
        /// </summary>
        /// <param name="sourceIds">A collection of source ids to delete.</param>
        int DeleteSources(IEnumerable<int> sourceIds);

        /// <summary>
        /// Inidicates that a delete attempt has failed.
        /// </summary>
        /// <param name="sourceId">Source ID corresponding to the delete Id.</param>
        void FailDeletePending(int sourceId);

        /// <summary>
        /// Flags all inventory items with a given source id for deletion.
        /// </summary>
        /// <param name="sourceIdsForDeletion">The source Ids to be deleted.</param>
        /// <param name="deleteId">The document delete ID.</param>
        /// <param name="flagIxvaroDocs">Flag the associated IXVARO document.</param>
        int FlagDocumentsForDelete(IEnumerable<int> sourceIdsForDeletion, int deleteId, bool flagIxvaroDocs);

        /// <summary>
        /// Gets the IDs of all sources
        /// </summary>
        /// <returns>A collection of source ids</returns>
        ICollection<int> GetAllSourceIDs();

        /// <summary>
        /// Gets a list of all source ids and their labels
        /// </summary>
        /// <returns>Sortedlist of source ids and their labels</returns>
        SortedList<int, string> GetAllSourceLabels();

        /// <summary>
        /// Gets a list of all sources
        /// </summary>
        /// <returns>A collection of sources</returns>
        IEnumerable<Source> GetAllSources();

        /// <summary>
        /// Gets the analysis document counts for the given sources
        /// </summary>
        /// <param name="sourceIds">The sources to get the counts for</param>
        /// <returns>The notification data holding the counts</returns>
        NotificationData GetAnalysisDocumentCountsForSources(IEnumerable<int> sourceIds);

        /// <summary>
        /// Retrieves the count of sources.
        /// </summary>
        /// <returns>The count.</returns>
        int GetCountOfSources();

        /// <summary>
        /// Retrieves  integer count of the number of sources belonging to the given custodian ID.
        /// </summary>
        /// <param name="custodianId">ID of the custodian.</param>
        /// <returns>The count.</returns>
        int GetCountOfSourcesForCustodian(int custodianId);

        /// <summary>
        /// Gets the first source
        /// </summary>
        /// <returns>The first source in the database</returns>
        Source GetFirstSource();

        /// <summary>
        /// Gets the first source with a source type
        /// </summary>
        /// <param name="type">The source type to filter by</param>
        /// <returns>A source object</returns>
        Source GetFirstSourceByType(SourceType type);

        /// <summary>
        /// Gets the source with the specified label
        /// </summary>
        /// <param name="label">Label to filter by</param>
        /// <returns>The source object</returns>
        Source GetFirstSourceForLabel(string label);

        /// <summary>
        /// Gets the source with the specified id
        /// </summary>
        /// <param name="sourceId">ID of the source</param>
        /// <returns>The source object</returns>
        Source GetSource(int sourceId);

        /// <summary>
        /// Returns the ids of all sources for a custodian.
        /// </summary>
        /// <returns>Collection of source ids</returns>
        IEnumerable<int> GetSourceIdsForCustodian(int custodianId);

        /// <summary>
        /// Gets a collection of source ids that are in one of the given source states
        /// </summary>
        /// <param name="states">States to use.</param>
        /// <param name="procSessId">The id of the process session</param>
        /// <returns>Collection of source ids</returns>
        IEnumerable<int> GetSourceIdsForSourceStates(IEnumerable<SourceState> states, int procSessId);

        /// <summary>
        /// Returns all sources for a custodian.
        /// </summary>
        /// <param name="custodianId">ID of the custodian.</param>
        /// <returns>The sources.</returns>
        IEnumerable<Source> GetSourcesForCustodian(int custodianId);

        /// <summary>
        /// Returns the migration validation data of all sources.
        /// </summary>
        /// <returns>Migration validation data.</returns>
        IEnumerable<SourceMigrationValidationData> GetSourceMigrationValidationData();

        /// <summary>
        /// Returns all sources that match the given Ids.
        /// </summary>
        /// <param name="sourceIds">Source Ids to match.</param>
        /// <returns>Matching sources.</returns>
        IEnumerable<Source> GetSourcesForIds(IEnumerable<int> sourceIds);

        /// <summary>
        /// Returns all Source records that match the given Ids.
        /// </summary>
        /// <param name="importSessionIds">Import Session Ids to match.</param>
        /// <returns>Matching Source records.</returns>
        IEnumerable<Source> GetSourcesForImportSessionIds(IEnumerable<int> importSessionIds);

        /// <summary>
        /// Gets a list of sources for an specified import set and custodian
        /// </summary>
        /// <param name="importSetId">Specifies which import set that the Source records, to be returned, must belong to.</param>
        /// <param name="custodianId">Specifies which custodian that the Source records, to be returned, must belong to.</param>
        /// <returns>List of SourceData object for all Source records that match the given import set and custodian Ids.</returns>
        IEnumerable<Source> GetSourcesForImportSet(int importSetId, int custodianId);

        /// <summary>
        /// Gets a collection of source ids that are waiting for analysis
        /// </summary>
        /// <param name="states">State to use.</param>
        /// <param name="procSessId">The id of the process session</param>
        /// <returns>Collection of source ids</returns>
        ICollection<int> GetSourcesIdsForAnalysisStates(IEnumerable<AnalysisState> states, int procSessId);

        /// <summary>
        /// Returns the UFDR-specific data held for the given source.
        /// </summary>
        SourceUfdrData GetSourceUfdrData(int sourceId);

        /// <summary>
        /// Gets all uncommitted sources for an import session
        /// </summary>
        /// <returns>List of Source objects for all uncommitted Source records.</returns>
        ICollection<Source> GetUncommittedSources(int importSessionId);

        /// <summary>
        /// Returns true if any of the sources provided have any reviews in progress.
        /// </summary>
        /// <param name="sourceIds">The sources to check.</param>
        /// <returns>True if any are in progress, false if not.</returns>
        bool HasAnyReviewsInProgress(IEnumerable<int> sourceIds);

        /// <summary>
        /// Determines if the data source has anything in it. (For remote language ID).
        /// </summary>
        /// <returns>True if there are committed sources.</returns>
        bool HasCommittedSources();

        /// <summary>
        /// Deteremines if a source contains any documents.
        /// </summary>
        /// <param name="sourceId">Source to check</param>
        /// <returns>True if there are documents, false otherwise</returns>
        bool HasDocuments(int sourceId);

        /// <summary>
        /// Points a source at a new input and gives it a new description, keeping the same source
        /// ID.
        /// </summary>
        void MigrateSource(int sourceId, string newInput, string newDescription);

        /// <summary>
        /// Invokes the method stored procedure that zeroes out analysis state counters and tallies them up  based on the state of all of the source's inventory items.
        /// </summary>
        /// <param name="source">The source object to refresh the analysis state for.</param>
        void RefreshAnalysisState(Source source);

        /// <summary>
        /// Sets the Source state
        /// </summary>
        /// <param name="source">The Source to set state for.</param>
        /// <param name="newAnalysisState">Analysis state to set</param>
        /// <param name="newSourceState">Source state to set</param>
        void SetSourceEntityStates(Source source, AnalysisState newAnalysisState, SourceState newSourceState);

        /// <summary>
        /// Sets the analysis, source and inventory states of several sources in one call. All the
        /// given sources receive the same three values.
        /// </summary>
        void SetSourceStates(IEnumerable<int> sourceIds, AnalysisState newAnalysisState, SourceState newSourceState, InventoryState newInventoryState);

        /// <summary>
        /// <para>Synchronizes the analysis counters for the specified collection of source ids.</para>
        /// <para>Group-By on ANALYSISSTATE field (to get analysis counters).</para>
        /// </summary>
        /// <param name="sourceIds">The ids of the sources to sync.</param>
        /// <param name="excludedFileTypes">The file types to exclude.</param>
        void SynchronizeAnalysisCounters(IEnumerable<int> sourceIds, IEnumerable<int> excludedFileTypes);

        /// <summary>
        /// Calculates all duplicate counters from scratch, updating data for the specified source IDs.
        /// </summary>
        /// <param name="sourceIds">Source ids to update.</param>
        void SynchronizeDuplicateCounters(IEnumerable<int> sourceIds);

        /// <summary>
        /// Synchronizes exception counters for the specified sources.
        /// </summary>
        /// <param name="sourceIds">The source ids to resync for.</param>
        void SynchronizeExceptionCounters(IEnumerable<int> sourceIds);

        /// <summary>
        /// Calculates count of items in this inventory marked with the export flag.
        /// </summary>
        /// <param name="sourceIds">The sources we wish to resync for.</param>
        void SynchronizeExportCounters(IEnumerable<int> sourceIds);

        /// <summary>
        /// Recalculates the filter counters for the given sources.
        /// </summary>
        void SynchronizeFilterCounters(IEnumerable<int> sourceIds);

        /// <summary>
        /// Calculates totals for the item counter and level counters.
        /// </summary>
        /// <param name="sourceIds">The sources to sync the inventory counters for.</param>
        void SynchronizeInventoryCounters(IEnumerable<int> sourceIds);

        /// <summary>
        /// Determines the state of the supplied sources from the child inventory items. Will only replace Imported and
        /// Dedupe states that the Source is maintaining. This method assumes that the Source is stuck in one of these
        /// two states because it related to an active process.
        /// </summary>
        /// <param name="sourceIds">The id of the sources to check and replace if necessary.</param>
        void SyncSourceState(IEnumerable<int> sourceIds);

        /// <summary>
        /// Updates the source supplied with a new section ID
        /// </summary>
        /// <param name="sourceIds">The id of the sources to update.</param>
        /// <param name="newSessionId">The new proc session id for this source.</param>
        void UpdateImportSetId(IEnumerable<int> sourceIds, int newSessionId);

        /// <summary>
        /// Updates every field on the source
        /// </summary>
        /// <param name="sourceToUpate">The supplied source to update. Any null properties will be the original value in the database</param>
        void UpdateSourceFields(Source sourceToUpate);
    }
}
