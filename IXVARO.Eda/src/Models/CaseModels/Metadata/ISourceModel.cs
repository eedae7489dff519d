/*
 * Declares reading, adding, deleting and migrating sources, changing their states, and keeping
 * their stored counters in step. Sources are looked up by id, label, type, custodian, import
 * session or import set. State is split into analysis, source and inventory states, each with its
 * own change members, and SetSourceStates sets all three for many sources in one call. Several
 * counter synchronizers come as a pair, with one overload taking no arguments and one limited to
 * given source ids.
 */
using System;
using System.Collections.Generic;

using IXVARO.EdaData;
using IXVARO.EdaData.Sources;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface ISourceModel
    {
        IEnumerable<Source> GetAllSources();

        void ApplyInventoryFilter(int sourceId, string excludedFolders);

        bool HasCommittedSources();

        Source GetSource(int sourceId);

        Source AddSource(Source newSource);

        IList<Source> AddSources(IEnumerable<Source> newSources);        

        Source GetFirstSource();

        Source GetFirstSourceByType(SourceType type);

        Source GetFirstSourceForLabel(string label);

        SortedList<int, string> GetAllSourceLabels();

        bool HasDocuments(int sourceId);

        ICollection<string> GetCachedSourceFiles(int sourceId);

        void DeleteAllSources();

        void DeleteSource(int sourceId);

        /// <returns>count of string IDs to continue with index deletes</returns>
        int FlagDocumentsForDelete(IEnumerable<int> sourceIdsForDeletion, bool flagIxvaroDocs = false);

        /// <summary>
        /// Unlike DeleteSource, which returns nothing, this takes a set of source ids and returns
        /// an int.
        /// </summary>
        int DeleteSources(IEnumerable<int> sourceIds);

        void SyncSourceState(IEnumerable<int> sourceIds);

        void SyncAnalysisState(IEnumerable<int> sourceIds);

        void DeleteSourceExceptions(int sourceId);

        int GetCountOfSources();

        IXVARO.EdaData.NotificationData GetAnalysisDocumentCountsForSources(IEnumerable<int> sourceIds);

        int GetCountOfSourcesForCustodian(int custodianId);

        void AdjustAnalysisExceptionCounter(int sourceId, int exceptionChange);

        /// <summary>
        /// Each counter argument defaults to 0, so a caller names only the counters it moves, for
        /// example passing just errorChange: 1 and leaving the other three at 0.
        /// </summary>
        void AdjustOcrExceptionCounters(int sourceId, int noContentChange = 0, int cannotOcrChange = 0, int errorChange = 0, int failureChange = 0);

        ICollection<int> GetAllSourceIDs();

        IEnumerable<int> GetSourceIdsForCustodian(int custodianId);

        IEnumerable<Source> GetSourcesForCustodian(int custodianId);

        IEnumerable<Source> GetSourcesForIds(IEnumerable<int> sourceIds);

        IEnumerable<Source> GetSourcesForImportSessionIds(IEnumerable<int> importSessionIds);

        IEnumerable<Source> GetSourcesForImportSet(int importSetId, int custodianId = 0);

        /// <summary>
        /// Both members take the states to match together with a processing session id. This one
        /// returns an ICollection, so its count is available without enumerating, while the next
        /// returns an IEnumerable.
        /// </summary>
        ICollection<int> GetSourcesIdsForAnalysisStates(IEnumerable<AnalysisState> states, int procSessId);

        IEnumerable<int> GetSourceIdsForSourceStates(IEnumerable<SourceState> states, int procSessId);

        void ChangeAnalysisState(int sourceId, AnalysisState newState);

        /// <summary>
        /// The overloads take either a source id or a Source object, so a caller that already holds
        /// the object can pass it directly.
        /// </summary>
        void ChangeAnalysisState(Source source, AnalysisState newState);

        void ChangeInventoryState(Source source, InventoryState newState);

        void ChangeSourceState(int sourceId, SourceState state);

        void FailDeletePending(int sourceId);

        void SetSourceStates(IEnumerable<int> sourceIds, AnalysisState newAnalysisState, SourceState newSourceState, InventoryState newInventoryState);

        void SynchronizeInventoryCounters(int sourceId);

        void SynchronizeInventoryCounters(IEnumerable<int> sourceIds);

        void SynchronizeExceptionCounters();

        void SynchronizeExceptionCounters(IEnumerable<int> sourceIds);

        void SynchronizeDuplicateCounters();

        void SynchronizeDuplicateCounters(IEnumerable<int> sourceIds);

        void SynchronizeAnalysisCounters();

        void SynchronizeAnalysisCounters(IEnumerable<int> sourceIds);

        void SynchronizeReprocessingCounters(IEnumerable<int> sourceIds);

        void SynchronizeExportCounters();

        void SynchronizeExportCounters(IEnumerable<int> sourceIds);

        void SynchronizeFilterCounters();

        void SynchronizeFilterCounters(IEnumerable<int> sourceIds);

        /// <summary>
        /// importSessionId defaults to -1 when the caller leaves it out.
        /// </summary>
        ICollection<Source> GetUncommittedSources(int importSessionId = -1);

        /// <returns>SourceUfdrData</returns>
        SourceUfdrData GetSourceUfdrData(int sourceId);

        // Used to allow user to alter the mount path for sources
        void UpdateSourceFields(Source sourceToUpate);
        void AssignSourcesToImportSet(IEnumerable<int> sourceIds, int importSetId);

        /// <summary>
        /// Besides the bool, a reason string comes back through the out parameter, so a caller can
        /// report the outcome before passing the same dictionary to MigrateSources.
        /// </summary>
        bool VaildateMigrationInputs(IDictionary<int, string> newPaths, out string reason);

        /// <summary>
        /// newPaths maps int keys to new path strings. canceller defaults to null, so callers that
        /// need no cancellation can leave it out.
        /// </summary>
        void MigrateSources(IDictionary<int, string> newPaths, Func<bool> canceller = null);
    }
}
