/*
 * Runs one export end to end. It picks the export by id or the active one and marks it Generating.
 * It checks that email threading and near-duplicate results are current, reruns tagged saved
 * searches, and may tag the processing session's items and narrow the export to that tag. It then
 * generates the export set on a background task. Between stages it checks agent cancellation and
 * the generator's Cancelled flag, stops early on either, and copies that flag into
 * ExportWasCancelled for the caller. Any exception is recorded against the export and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using IXVARO.Eda.Analytics;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Processes.Search;
using IXVARO.EdaCommon;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Management;
using IXVARO.EdaData.Search;
using IXVARO.EdaData.Tagging;

namespace IXVARO.Eda.Processes.Export
{
    public class GenerateExportProcessor : AgentProcessorBase
    {
        /// <summary>
        /// Zero means no specific export was requested, so Execute falls back to the active export.
        /// </summary>
        public int ExportId { get; set; }
        /// <summary>
        /// Copied from the generator's Cancelled flag after each stage; it stays false if Execute
        /// returns before a generator exists, such as when no export is found.
        /// </summary>
        public bool ExportWasCancelled { get; private set; }

        public override void Execute()
        {
            var export = ExportId == 0 ? EdaCase.ExportModel.GetActiveExport() : EdaCase.ExportModel.GetExport(ExportId);
            if (export == null)
            {
                Log.Warning("Export was not found");
                return;
            }

            // The state is set before any prerequisite check, and only steps inside the try below
            // are reported through ExportFailed.
            EdaCase.ExportModel.UpdateState(export.ID, ExportState.Generating);
            var generator = new ExportSetGenerator(EdaCase, export);

            Log.Info($"Processing Session Id: {ProcessingSessionId}");
            Log.Info("Export type: " + generator.Export.Type);

            Log.Info($"Export: {generator.Export.Name} (id: {generator.Export.ID})");

            try
            {
                VerifyPrerequisites(generator.Export);
                ExportWasCancelled = generator.Cancelled;
                if (IsCancelled() || ExportWasCancelled)
                {
                    return;
                }

                ExecuteRequiredSearches();
                ExportWasCancelled = generator.Cancelled;
                if (IsCancelled() || ExportWasCancelled)
                {
                    return;
                }

                // Cancellation is rechecked here only when tagging actually ran; when it returns
                // false the flow goes straight to generation.
                if (TagProcessingSessionItems(generator.Export))
                {
                    ExportWasCancelled = generator.Cancelled;
                    if (IsCancelled() || ExportWasCancelled)
                    {
                        return;
                    }
                }

                // The final Cancelled value is copied after generation so a cancel seen while
                // polling reaches the caller.
                GenerateExportSet(generator, ProcessingSessionId);
                ExportWasCancelled = generator.Cancelled;
            }
            catch (Exception exception)
            {
                Log.Critical("Export generator failed. Detail: " + exception.ToLogMessage());
                EdaCase.ExportModel.ExportFailed(generator.Export.ID, exception);
                // Rethrowing passes the failure on to the calling process after the export has
                // been marked failed.
                throw;
            }
        }

        /// <summary>
        /// Returns true only when the session exists and has items, after tagging them and
        /// rewriting the export config; a missing session throws, while a zero id or an empty
        /// session skips tagging.
        /// </summary>
        private bool TagProcessingSessionItems(EdaData.Exports.Export export)
        {
            if (ProcessingSessionId == 0)
            {
                return false;
            }

            var processingSession = EdaCase.ProcessingSessionModel.GetProcessingSession(ProcessingSessionId);
            if (processingSession == null)
            {
                throw new ExportException($"Processing session {ProcessingSessionId} not found.");
            }

            var processingSessionItems = EdaCase.ProcessingSessionModel.GetProcessingSessionItems(ProcessingSessionId);
            if (processingSessionItems.IsNullOrEmpty())
            {
                Log.Warning($"No items in processing session {ProcessingSessionId}.");
                return false;
            }

            Log.Info($"Processing session {ProcessingSessionId} is {processingSession.SessionType}. Tagging items for export...");
            var tagName = processingSession.TagName;
            var tag = EdaCase.TaggingModel.GetTag(tagName) ?? EdaCase.TaggingModel.CreateTag(tagName);

            // Only the first positive import session id is used: items with ids 0, 5 and 7 tag
            // import session 5 only.
            var importSessionId = (from p in processingSessionItems where p.ImportSessionId > 0 select p.ImportSessionId).FirstOrDefault();
            if (importSessionId > 0)
            {
                EdaCase.TaggingModel.AddTagToImportSessionItems(importSessionId, tag);
            }

            var sourceIds = processingSessionItems.Select(s=> s.SourceId).Where(id => id > 0).Distinct();
            if (sourceIds.Any())
            {
                EdaCase.TaggingModel.AddTagToSourceItems(sourceIds, tag);
            }

            // Inventory items are tagged together with the ids returned by GetDescendantDocIds, so
            // those descendant documents fall inside the tagged scope too.
            var inventoryItemIds = processingSessionItems.Select(s=> s.InventoryItemId).Where(id => id > 0).Distinct();
            if (inventoryItemIds.Any())
            {
                EdaCase.TaggingModel.AddTag(inventoryItemIds.ToList(), tag);
                var descendantIds = EdaCase.InventoryItemModel.GetDescendantDocIds(inventoryItemIds);
                EdaCase.TaggingModel.AddTag(descendantIds, tag);
            }

            // The export is narrowed to exactly this tag with no exclusions; the config is set on
            // the generator's own Export object and also persisted, so the running generator and
            // the stored export both see it.
            var config = export.GetExportConfig();
            config.ExportScope = ExportScopes.Tagged;
            config.IncludedTagIds = new List<int> { tag.ID };
            config.ExcludedTagIds = new List<int>();
            export.SetExportConfig(config);
            EdaCase.ExportModel.UpdateConfig(export.ID, config);
            return true;
        }

        private void VerifyPrerequisites(EdaData.Exports.Export export)
        {
            var exportConfig = export.GetExportConfig();
            // Each check runs only when the config uses those fields, and a stale result aborts
            // the export before any searches run.
            if (exportConfig.ContainsEmailThreadingFields)
            {
                var emailThreadingState = EmailThreadingProjectFactory.Create(EdaCase);
                if (!emailThreadingState.IsThreadingUpToDate())
                {
                    throw new ExportPrerequisiteException($"Email threading fields were configured but email thread results are not up-to-date.");
                }
            }

            if (exportConfig.ContainsNearDupeFields)
            {
                var nearDupeState = NearDuplicateProjectFactory.Create(EdaCase);
                if (!nearDupeState.GetIsUpToDate())
                {
                    throw new ExportPrerequisiteException($"Near duplicate fields were configured but near duplicate results are not up-to-date.");
                }
            }
        }

        private void GenerateExportSet(ExportSetGenerator generator, int procSessId)
        {
            // Generation runs on a separate task so this thread can report progress and watch for
            // cancellation every second.
            var t = Task.Factory.StartNew(() => { generator.GenerateExportSet(procSessId); });

            while (!t.Wait(1000))
            {
                UpdateProcess(false, false);

                // Cancelled acts as a one-way latch here: once true it is not reset, and it can be
                // set by agent cancellation or by the export being cancelled in the model.
                if (generator.Cancelled == false)
                {
                    generator.Cancelled = IsCancelled() || EdaCase.ExportModel.IsExportCancelled(generator.Export.ID);
                }
            }

            // The AsyncGenerateExport notification goes out only for non-List exports whose stored
            // state is Complete or CompletedWithErrors; this runs before the fault check, so it
            // does not depend on how the task ended.
            if (generator.Export.Type != ExportType.List)
            {
                ExportState actualState = EdaCase.ExportModel.GetExportState(generator.Export.ID);
                if (actualState == ExportState.Complete || actualState == ExportState.CompletedWithErrors)
                {
                    NotificationData notification = new NotificationData { Activity = EdaData.Activities.AsyncGenerateExport };
                    SendNotifications(notification);
                }
            }

            // A faulted task's flattened exception is written to the console and rethrown,
            // reaching the catch in Execute.
            if (t.IsFaulted)
            {
                AggregateException aex = t.Exception.Flatten();
                Console.WriteLine(aex.ToString());
                throw aex;
            }
        }

        private void ExecuteRequiredSearches()
        {
            var requiredSearches = GetRequiredSearches();
            if (requiredSearches.Length == 0)
            {
                return;
            }

            Log.Info($"{requiredSearches.Length:N0} Searches will be run to ensure the export is up to date");
            // Searches are marked for execution but run here only when indexing is enabled; the
            // completion check below runs either way, so with indexing off any required search not
            // already completed fails the export.
            EdaCase.SavedSearches.MarkSearchesForExecute(requiredSearches);
            if (EdaCase.Properties.IndexingEnabled)
            {
                var searchProcessor = GetSearchProcessor();
                searchProcessor.ProcessingSessionId = ProcessingSessionId;
                searchProcessor.Execute();
            }

            var uncompletedSearches = EdaCase.SavedSearchModel.GetUncompletedSavedSearches(requiredSearches.Select(x => x.ID)); 
            if (uncompletedSearches.Count > 0)
            {
                // Every uncompleted required search is listed with its id, status and errors in
                // the exception message.
                var errorDetail = new StringBuilder();
                errorDetail.AppendLine($"{uncompletedSearches.Count:N0} searches required to run the export failed to execute.");
                foreach (var searchDetail in uncompletedSearches)
                {
                    errorDetail.AppendLine($" -Id: {searchDetail.ID}, State: {searchDetail.Status}, Error: {searchDetail.Errors}");
                }
                throw new ExportSearchFailedException(errorDetail.ToString());
            }
            Log.Info("All searches complete");
        }

        private SearchProcessor GetSearchProcessor()
        {
            // The search processor shares this agent's identity, progress and callbacks, so its
            // progress flows through UpdateProcess and it uses the same cancellation check.
            return new SearchProcessor()
            {
                AgentInstanceId = AgentInstanceId,
                AgentProgress = AgentProgress,
                AgentUid = AgentUid,
                EdaCase = EdaCase,
                IsCancelledCallback = IsCancelledCallback,
                SendNotificationsCallback = SendNotificationsCallback,
                UpdateProgressCallback = UpdateProcess
            };
        }

        private SavedSearch[] GetRequiredSearches()
        {
            // SetSearchesOutOfDate is called before tagged searches are read, and every tagged
            // search returned is treated as required.
            EdaCase.SavedSearches.SetSearchesOutOfDate();

            IEnumerable<SavedSearch> unexecutedSearches = EdaCase.SavedSearches.GetTaggedSearches();
            SavedSearch[] result = unexecutedSearches.ToArray();

            return result;
        }
    }
}
