using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Sources;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.EdaRepository.CaseRepos.Metadata;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Evidence sources over the source repository; the overloads without ids cover every source of
    /// the case, analysis counters leave out the ignored container file types.
    /// </summary>
    internal sealed class SourceModel : ISourceModel
    {
        private readonly ISourceRepository SourceRepo;
        private readonly IAuditRepository AuditRepo;
        private readonly IEdaCase EdaCase;

        internal SourceModel(ISourceRepository sourceRepo, IAuditRepository auditRepo, IEdaCase edaCase)
        {
            SourceRepo = sourceRepo;
            AuditRepo = auditRepo;
            EdaCase = edaCase;
        }

        public IEnumerable<Source> GetAllSources() => SourceRepo.GetAllSources();

        public void ApplyInventoryFilter(int sourceId, string excludedFolders) => SourceRepo.ApplyInventoryFilter(sourceId, excludedFolders);

        public bool HasCommittedSources() => SourceRepo.HasCommittedSources();

        public Source GetSource(int sourceId) => SourceRepo.GetSource(sourceId);

        public Source AddSource(Source newSource)
        {
            // The audit uses the id assigned by the repository, so it is written only after the
            // add succeeds.
            var source = SourceRepo.AddSource(newSource);
            AuditRepo.AddAudit(AuditAction.CreateNew, "Source", source.Id, source.Label, source.Input);
            return source;
        }

        public IList<Source> AddSources(IEnumerable<Source> newSources)
        {
            // One audit is written per source returned by the repository, not per source passed
            // in.
            var sources = SourceRepo.AddSources(newSources);
            foreach (var source in sources)
                AuditRepo.AddAudit(AuditAction.CreateNew, "Source", source.Id, source.Label, source.Input);
            return sources;
        }

        public Source GetFirstSource() => SourceRepo.GetFirstSource();

        public Source GetFirstSourceByType(SourceType type) => SourceRepo.GetFirstSourceByType(type);

        public Source GetFirstSourceForLabel(string label) => SourceRepo.GetFirstSourceForLabel(label);

        public SortedList<int, string> GetAllSourceLabels() => SourceRepo.GetAllSourceLabels();

        public bool HasDocuments(int sourceId) => SourceRepo.HasDocuments(sourceId);

        /// <summary>
        /// The cached mail stores and stored content files of the source's documents (the files
        /// to remove once the source is deleted).
        /// </summary>
        public ICollection<string> GetCachedSourceFiles(int sourceId)
        {
            // This queries the case database directly rather than going through SourceRepo. Only
            // mail stores with IsCached = 1 and content with FileStorage = 1 are included. UNION
            // ALL keeps repeats, so one path can come back more than once.
            return QueryStart.WithDatabase(EdaCase.UnderlyingDb).ReturnsCollection<string>()
                .WithText(@"
SELECT ms.[CachePath] AS [FilePath]
FROM [dbo].[MailStores] ms
JOIN [dbo].[InventoryItems] ii on ms.[InventoryId] = ii.[Id]
WHERE ii.[SourceId] = @SourceId
  AND ms.[IsCached] = 1
UNION ALL
SELECT c.[Content] AS [FilePath]
FROM [dbo].[ContentItems] c
JOIN [dbo].[InventoryItems] ii on c.[InventoryId] = ii.[Id]
WHERE ii.[SourceId] = @SourceId
  AND c.[FileStorage] = 1
")
                .AddIntParameter("@SourceId", sourceId)
                .Execute();
        }

        public void DeleteAllSources() => SourceRepo.DeleteAllSources();

        public void DeleteSource(int sourceId)
        {
            SourceRepo.DeleteSource(sourceId);
            // The label is empty because the source is already gone when the audit is written.
            AuditRepo.AddAudit(AuditAction.Delete, "Source", sourceId, string.Empty);
        }

        /// <summary>
        /// Flags the sources' documents with a new delete id, which is returned.
        /// </summary>
        public int FlagDocumentsForDelete(IEnumerable<int> sourceIdsForDeletion, bool flagIxvaroDocs = false)
        {
            // A fresh delete id is taken and returned even when no documents end up flagged.
            var deleteId = EdaCase.InventoryItemModel.GetNextDeleteId();
            var flagged = SourceRepo.FlagDocumentsForDelete(sourceIdsForDeletion, deleteId, flagIxvaroDocs);
            Log.Info($"{flagged:N0} documents flagged for delete [{deleteId}]");
            return deleteId;
        }

        public int DeleteSources(IEnumerable<int> sourceIds)
        {
            // The ids are materialised once, so the delete and the audits see the same list. Every
            // requested id is audited, whatever count the repository reports as deleted.
            var ids = sourceIds.ToList();
            var deleted = SourceRepo.DeleteSources(ids);
            foreach (var id in ids)
                AuditRepo.AddAudit(AuditAction.Delete, "Source", id, string.Empty);
            return deleted;
        }

        public void SyncSourceState(IEnumerable<int> sourceIds) => SourceRepo.SyncSourceState(sourceIds);

        public void SyncAnalysisState(IEnumerable<int> sourceIds)
        {
            // The state is refreshed one source at a time, with one repository call each.
            foreach (var source in SourceRepo.GetSourcesForIds(sourceIds))
                SourceRepo.RefreshAnalysisState(source);
        }

        public void DeleteSourceExceptions(int sourceId) => SourceRepo.DeleteSourceExceptions(sourceId);

        public int GetCountOfSources() => SourceRepo.GetCountOfSources();

        public NotificationData GetAnalysisDocumentCountsForSources(IEnumerable<int> sourceIds) => SourceRepo.GetAnalysisDocumentCountsForSources(sourceIds);

        public int GetCountOfSourcesForCustodian(int custodianId) => SourceRepo.GetCountOfSourcesForCustodian(custodianId);

        public void AdjustAnalysisExceptionCounter(int sourceId, int exceptionChange) => SourceRepo.AdjustAnalysisExceptionCounter(sourceId, exceptionChange);

        public void AdjustOcrExceptionCounters(int sourceId, int noContentChange = 0, int cannotOcrChange = 0, int errorChange = 0, int failureChange = 0)
            => SourceRepo.AdjustOcrExceptionCounters(sourceId, noContentChange, cannotOcrChange, errorChange, failureChange);

        public ICollection<int> GetAllSourceIDs() => SourceRepo.GetAllSourceIDs();

        public IEnumerable<int> GetSourceIdsForCustodian(int custodianId) => SourceRepo.GetSourceIdsForCustodian(custodianId);

        public IEnumerable<Source> GetSourcesForCustodian(int custodianId) => SourceRepo.GetSourcesForCustodian(custodianId);

        public IEnumerable<Source> GetSourcesForIds(IEnumerable<int> sourceIds) => SourceRepo.GetSourcesForIds(sourceIds);

        public IEnumerable<Source> GetSourcesForImportSessionIds(IEnumerable<int> importSessionIds) => SourceRepo.GetSourcesForImportSessionIds(importSessionIds);

        public IEnumerable<Source> GetSourcesForImportSet(int importSetId, int custodianId = 0) => SourceRepo.GetSourcesForImportSet(importSetId, custodianId);

        public ICollection<int> GetSourcesIdsForAnalysisStates(IEnumerable<AnalysisState> states, int procSessId) => SourceRepo.GetSourcesIdsForAnalysisStates(states, procSessId);

        public IEnumerable<int> GetSourceIdsForSourceStates(IEnumerable<SourceState> states, int procSessId) => SourceRepo.GetSourceIdsForSourceStates(states, procSessId);

        public void ChangeAnalysisState(int sourceId, AnalysisState newState)
        {
            var source = SourceRepo.GetSource(sourceId);
            // An unknown source id is ignored without error.
            if (source != null)
                ChangeAnalysisState(source, newState);
        }

        /// <summary>
        /// Sets the analysis state and keeps the source state.
        /// </summary>
        public void ChangeAnalysisState(Source source, AnalysisState newState)
        {
            // The repository is written first. If it throws, the in-memory source keeps its old
            // analysis state.
            SourceRepo.SetSourceEntityStates(source, newState, source.SourceState);
            source.AnalysisState = newState;
        }

        public void ChangeInventoryState(Source source, InventoryState newState) => SourceRepo.ChangeInventoryState(source, newState);

        public void ChangeSourceState(int sourceId, SourceState state) => SourceRepo.ChangeSourceState(sourceId, state);

        public void FailDeletePending(int sourceId) => SourceRepo.FailDeletePending(sourceId);

        public void SetSourceStates(IEnumerable<int> sourceIds, AnalysisState newAnalysisState, SourceState newSourceState, InventoryState newInventoryState)
            => SourceRepo.SetSourceStates(sourceIds, newAnalysisState, newSourceState, newInventoryState);

        public void SynchronizeInventoryCounters(int sourceId) => SourceRepo.SynchronizeInventoryCounters(new[] { sourceId });

        public void SynchronizeInventoryCounters(IEnumerable<int> sourceIds) => SourceRepo.SynchronizeInventoryCounters(sourceIds);

        /// <summary>
        /// The overloads without ids run over every source id in the case.
        /// </summary>
        public void SynchronizeExceptionCounters() => SynchronizeExceptionCounters(GetAllSourceIDs());

        public void SynchronizeExceptionCounters(IEnumerable<int> sourceIds) => SourceRepo.SynchronizeExceptionCounters(sourceIds);

        public void SynchronizeDuplicateCounters() => SynchronizeDuplicateCounters(GetAllSourceIDs());

        public void SynchronizeDuplicateCounters(IEnumerable<int> sourceIds) => SourceRepo.SynchronizeDuplicateCounters(sourceIds);

        public void SynchronizeAnalysisCounters() => SynchronizeAnalysisCounters(GetAllSourceIDs());

        public void SynchronizeAnalysisCounters(IEnumerable<int> sourceIds)
            => SourceRepo.SynchronizeAnalysisCounters(sourceIds, EdaCase.FiltersModel.Filters.IgnoredContainerFileTypes);

        /// <summary>
        /// After documents were reprocessed: their analysis, exception and duplicate counters.
        /// </summary>
        public void SynchronizeReprocessingCounters(IEnumerable<int> sourceIds)
        {
            // The ids are materialised once because they feed three separate synchronisations.
            var ids = sourceIds.ToList();
            SynchronizeAnalysisCounters(ids);
            SynchronizeExceptionCounters(ids);
            SynchronizeDuplicateCounters(ids);
        }

        public void SynchronizeExportCounters() => SynchronizeExportCounters(GetAllSourceIDs());

        public void SynchronizeExportCounters(IEnumerable<int> sourceIds) => SourceRepo.SynchronizeExportCounters(sourceIds);

        public void SynchronizeFilterCounters() => SynchronizeFilterCounters(GetAllSourceIDs());

        public void SynchronizeFilterCounters(IEnumerable<int> sourceIds) => SourceRepo.SynchronizeFilterCounters(sourceIds);

        public ICollection<Source> GetUncommittedSources(int importSessionId = -1) => SourceRepo.GetUncommittedSources(importSessionId);

        public SourceUfdrData GetSourceUfdrData(int sourceId) => SourceRepo.GetSourceUfdrData(sourceId);

        public void UpdateSourceFields(Source sourceToUpate) => SourceRepo.UpdateSourceFields(sourceToUpate);

        public void AssignSourcesToImportSet(IEnumerable<int> sourceIds, int importSetId) => SourceRepo.UpdateImportSetId(sourceIds, importSetId);

        /// <summary>
        /// Every id must name a source of the case and every new path must be given and exist.
        /// </summary>
        public bool VaildateMigrationInputs(IDictionary<int, string> newPaths, out string reason)
        {
            // Checking stops at the first failure, and reason describes only that one. An empty
            // dictionary passes with an empty reason.
            var known = SourceRepo.GetSourceMigrationValidationData().ToDictionary(d => d.Id);
            foreach (var pair in newPaths)
            {
                if (!known.ContainsKey(pair.Key))
                {
                    reason = $"Source {pair.Key} does not exist.";
                    return false;
                }
                if (string.IsNullOrWhiteSpace(pair.Value))
                {
                    reason = $"No new path was given for source '{known[pair.Key].Label}'.";
                    return false;
                }
                // The new path may be a directory or a file, and it must exist on this machine
                // when the check runs.
                if (!Directory.Exists(pair.Value) && !File.Exists(pair.Value))
                {
                    reason = $"The new path '{pair.Value}' of source '{known[pair.Key].Label}' does not exist.";
                    return false;
                }
            }
            reason = string.Empty;
            return true;
        }

        /// <summary>
        /// Moves each source to its new path: the directory entries under the old input get the
        /// new path in front (the original paths are kept in their own column first), then the
        /// source's input and description. Stops between sources when canceller says so.
        /// </summary>
        public void MigrateSources(IDictionary<int, string> newPaths, Func<bool> canceller = null)
        {
            // Nothing is validated here. An id unknown to the case throws KeyNotFoundException and
            // a null path throws on TrimEnd, so run VaildateMigrationInputs first.
            var known = SourceRepo.GetSourceMigrationValidationData().ToDictionary(d => d.Id);
            var directories = EdaCase.DirectoryEntryForSourceMigration;
            // The extra columns and the relaxed index are set up before any path is rewritten. A
            // unique path index would reject an update that makes two entries share a path.
            SourceRepo.AddOriginalInputColumn();
            directories.AddOriginalPathColumn();
            directories.EnsurePathIndexIsNotUnique();

            foreach (var pair in newPaths)
            {
                // Cancellation is checked only between sources. Sources already moved stay moved,
                // and the added columns remain.
                if (canceller != null && canceller())
                    return;
                // Trailing separators are trimmed on both sides so the prefix swap neither doubles
                // nor drops one. With old "D:\Data\" and new "E:\Moved\", "D:\Data\mail\a.pst"
                // becomes "E:\Moved\mail\a.pst".
                var oldInput = (known[pair.Key].Input ?? string.Empty).TrimEnd('\\', '/');
                var newInput = pair.Value.TrimEnd('\\', '/');
                foreach (var entry in directories.GetAllDirectorEntriesBySource(pair.Key))
                {
                    if (entry.Path != null && entry.Path.StartsWith(oldInput, StringComparison.OrdinalIgnoreCase))
                        directories.Update(entry.Id, newInput + entry.Path.Substring(oldInput.Length));
                }
                // The new path is written as both the source's input and its description.
                SourceRepo.MigrateSource(pair.Key, newInput, newInput);
                // The audit records both the new input and the old one.
                AuditRepo.AddAudit(AuditAction.Update, "Source", pair.Key, known[pair.Key].Label, newInput, oldInput);
            }
        }
    }
}
