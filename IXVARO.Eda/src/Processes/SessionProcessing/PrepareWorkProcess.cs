/*
 * Turns queued PrepareWork jobs into reprocessing work in the case and queues an export afterwards
 * where the settings call for one. PreProcess first checks whether the activity is blocked.
 * ProcessJob then dispatches each job by the work type in its config and records source ids and
 * the export request in instance fields, which PostProcess uses once the jobs are handled. The
 * static IsActivityBlocked overload lets callers test any set of pending activities against a
 * case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.Logging;
using IXVARO.EdaCommon;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Search;
using IXVARO.EdaData.Sources;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels;

namespace IXVARO.Eda.Processes.SessionProcessing
{
    public class PrepareWorkProcess : JobProcessIterator
    {
        public PrepareWorkProcess(IEdaCase edaCase, ProcessConfig config) : base(edaCase, config)
        {
        }

        protected override Activities Activity => Activities.PrepareWork;

        /// <summary>
        /// Only ReAnalyze fills this set, and PostProcess uses these ids for the started-processing
        /// callbacks and the reprocessing counter synchronization.
        /// </summary>
        private HashSet<int> SourceIds { get; set; } = new HashSet<int>();

        /// <summary>
        /// Set once any job requests an export, so after the loop it reflects every job processed.
        /// </summary>
        private bool _queueExport;
        /// <summary>
        /// Each job that wants an export overwrites this, so the last such job's session is used.
        /// For example, jobs with sessions 5 then 7 queue one export for session 7.
        /// </summary>
        private int _exportProcSessId;

        protected override void PostProcess()
        {
            // With no ids collected, neither the callbacks nor the counter synchronization run.
            if (SourceIds.Count > 0)
            {
                if (EdaCase.Properties.IsPriviDorProcessing)
                {
                    IList<Source> sources = EdaCase.SourceModel.GetSourcesForIds(SourceIds).ToList();
                    var callbacks = new LANROZOCallbacks();
                    callbacks.ProcessingStarted(EdaCase, sources);
                }

                EdaCase.SourceModel.SynchronizeReprocessingCounters(SourceIds);
            }

            if (!_queueExport)
            {
                Log.Info(Cancelled ? "PrepareWork session was canceled." : "PrepareWork session completed.");
                return;
            }

            // The export must already exist; without an active export the error is logged and
            // nothing is queued.
            EdaData.Exports.Export export = EdaCase.ExportModel.GetActiveExport();
            if (export == null)
            {
                Log.Error("Internal Application Error. Export is null (has not been created)");
                return;
            }

            ExportConfig exportConfig = export.GetExportConfig();
            Log.Info($"Queuing Export Name: {export.Name}, Type: {export.Type}, Export Directory: {exportConfig.ExportDirectory}");

            if (export.Type == ExportType.IXVARODirect)
            {
                Log.Info($"IXVARO Case Name: {exportConfig.IxvaroCaseName}, IXVARO Case INI: {exportConfig.IxvaroCaseIni}");
            }

            // Only one export job is queued, however many jobs asked for one.
            EdaCase.ExportModel.QueueExportJob(export, false, _exportProcSessId);
            Log.Info(Cancelled ? "PrepareWork session was canceled." : "PrepareWork session completed.");
        }

        protected override bool PreProcess()
        {
            // When blocked, the process sets Cancelled and returns false instead of throwing.
            if (IsActivityBlocked())
            {
                Log.Info($"{Activity} cannot proceed because export already started. This process is canceled and will run again after export is completed.");
                Cancelled = true;
                return false;
            }

            return true;
        }

        protected override void ProcessJob(Job job)
        {
            // Config holds the work type name, optionally followed by a pipe and a flag. For
            // example, ReDedupe|ReProcess gives workType ReDedupe and isReprocess true, and a type
            // that does not parse aborts the job.
            string[] config = job.Config.Split('|');
            if (!Enum.TryParse<WorkType>(config[0], out var workType))
            {
                throw new AbortJobException($"WorkType is not specified for this job. Id: {job.ID}, parameter: {job.Parameter}, config: {config[0]}");
            }

            Log.Info($"WorkType: {workType}, parameter: {job.Parameter}");

            // Parameter means something different per type: an import session id, source id,
            // inventory id, export id, a cast deduplication mode, or for ReFilter a 1 that
            // requests NIST queuing. Types with no case here do no queuing but still reach the
            // export decision below.
            switch (workType)
            {
                case WorkType.StartImport:
                    StartImport(job.Parameter, job.ProcSessId);
                    break;

                case WorkType.ReInventory:
                    ReInventory(job.Parameter, job.ProcSessId);
                    break;

                case WorkType.ReAnalyze:
                    ReAnalyze(job.Parameter, job.ProcSessId);
                    break;

                case WorkType.ReExport:
                    ReExport(job.Parameter);
                    break;

                case WorkType.ReDedupe:
                    bool isReprocess = config.Length > 1 && config[1].Equals("ReProcess");
                    ReDedupe((DeduplicationMode)job.Parameter, isReprocess, job.ProcSessId);
                    break;

                case WorkType.ReLanguageId:
                    ReLanguage(job.Parameter, job.ProcSessId);
                    break;

                case WorkType.ReMd5:
                    ReHash(job.Parameter, IXVARO.EdaData.Processes.MD5, job.ProcSessId);
                    break;

                case WorkType.ReSha:
                    ReHash(job.Parameter, IXVARO.EdaData.Processes.SHA, job.ProcSessId);
                    break;

                case WorkType.ReFilter:
                    ReFilter(job.Parameter == 1, job.ProcSessId);
                    break;
            }

            // StartImport follows the into-IXVARO turbo setting, ReExport and ExportOnly always
            // export, every other type follows the general turbo setting.
            var queueExport = workType switch
            {
                WorkType.StartImport => EdaCase.Properties.IsTurboImportProcessingIntoIXVARO,
                WorkType.ReExport or WorkType.ExportOnly => true,
                _ => EdaCase.Properties.IsTurboImportProcessing
            };

            // The flag is only ever set and never cleared, so one job wanting an export is enough
            // for the whole run.
            if (queueExport)
            {
                _queueExport = true;
                _exportProcSessId = job.ProcSessId;
            }
        }

        /// <summary>
        /// Combines the case's pending activities with the running-agent check.
        /// </summary>
        private bool IsActivityBlocked()
        {
            ICollection<Activities> pendingActivitiesInCase = EdaCase.ActivityModel.PendingActivitiesInCase();
            return IsActivityBlocked(EdaCase, pendingActivitiesInCase, true);
        }

        /// <summary>
        /// Returns false at once unless PrepareWork is among the potential activities. For
        /// TurboImport it returns false if no export is running, true if any of the six listed
        /// activities is pending, and otherwise checks running agents for those six. For DalveVan,
        /// any pending activity outside the four allowed ones blocks. For example, TurboImport with
        /// an export running and PrepareWork and Ocr pending gives true.
        /// </summary>
        public static bool IsActivityBlocked(IEdaCase targetCase, IEnumerable<Activities> potentialActivities, bool blockOnRunning)
        {
            if (!potentialActivities.Contains(Activities.PrepareWork))
            {
                return false;
            }

            var relevantActivities = new List<Activities>();
            switch (targetCase.Properties.ProcessingType)
            {
                case ProcessingType.TurboImport:
                    if (!targetCase.ExportModel.IsExportRunning())
                    {
                        return false;
                    }

                    relevantActivities = new List<Activities>()
                    {
                        Activities.Assign,
                        Activities.Filter,
                        Activities.Ocr,
                        Activities.BuildExportList,
                        Activities.Resizing,
                        Activities.TextExtraction
                    };

                    // ReSharper disable once InvertIf
                    if (potentialActivities.Intersect(relevantActivities).Any())
                    {
                        return true;
                    }

                    break;
                case ProcessingType.DalveVan:
                    var priviDorAllowed = new List<Activities>()
                    {
                        Activities.PrepareWork,
                        Activities.Search,
                        Activities.Transcription,
                        Activities.Speech
                    };
                    
                    
                    // ReSharper disable once InvertIf
                    if (potentialActivities.Except(priviDorAllowed).Any())
                    {
                        return true;
                    }

                    break;
            }

            // Callers passing false get only the pending-activity checks; the instance wrapper
            // passes true.
            if (!blockOnRunning)
            {
                return false;
            }

            // relevantActivities holds the six-item list only in the TurboImport case; in every
            // other case an empty list is passed.
            return targetCase.EdaEnvironment.EdaAgents.AnyBlockingActivitiesRunning(targetCase.Properties.Uuid, relevantActivities);
        }
               
        private void ReAnalyze(int inventoryId, int procSessId)
        {
            Log.Info("Queuing document for re-analysis. inventoryId: " + inventoryId);
            var exceptionMgr = new ExceptionManager(EdaCase);
            int id = exceptionMgr.QueueForReAnalysis(inventoryId, procSessId);
            // Only positive ids returned by QueueForReAnalysis are recorded.
            if (id > 0 && SourceIds.Contains(id) == false)
            {
                SourceIds.Add(id);
            }
        }

        private void ReDedupe(DeduplicationMode dedupeMode, bool isReprocess, int procSessId)
        {
            Log.Info("Queuing Deduplication");
            var exceptionMgr = new ExceptionManager(EdaCase);
            exceptionMgr.QueueForReDeduplication(dedupeMode, isReprocess, procSessId);
        }

        private void ReHash(int inventoryId, IXVARO.EdaData.Processes process, int procSessId)
        {
            var exceptionMgr = new ExceptionManager(EdaCase);
            exceptionMgr.QueueForReHashing(inventoryId, process, procSessId);
        }

        /// <summary>
        /// Clears pending deletes for the export so its items are exported again; this work type
        /// takes no processing session.
        /// </summary>
        private void ReExport(int exportId)
        {
            Log.Info($"Resetting items to be exported again. ExportId: [{exportId}]");
            EdaCase.ExportItemsModel.ProcessPendingDeletes(exportId);
        }

        private void ReFilter(bool queueNist, int procSessId)
        {
            Log.Info("Queuing filtering before re-exporting data");
            var exceptionMgr = new ExceptionManager(EdaCase);
            exceptionMgr.QueueForReFiltering(queueNist, procSessId);
        }

        private void ReInventory(int sourceId, int procSessId)
        {
            Log.Info("Queuing source for re-inventory. sourceId: " + sourceId);

            Source source = EdaCase.SourceModel.GetSource(sourceId);
            // An unknown source id is ignored without error.
            if (source == null)
            {
                return;
            }

            // Re-inventory enqueues the source in the Inventoried state, whereas StartImport
            // enqueues its uncommitted sources as Pending.
            EdaCase.InventoryQueueModel.EnqueueSource(source, procSessId, InventoryProcessState.Inventoried);

            // ReInventory and StartImport fire the started callback immediately for their sources,
            // whereas ReAnalyze sources get it once in PostProcess.
            if (EdaCase.Properties.IsPriviDorProcessing)
            {
                var callbacks = new LANROZOCallbacks();
                callbacks.ProcessingStarted(EdaCase, new List<Source>() { source });
            }
        }

        private void ReLanguage(int inventoryId, int procSessId)
        {
            var exceptionMgr = new ExceptionManager(EdaCase);
            exceptionMgr.QueueForReLanguageId(inventoryId, procSessId);
        }

        private void StartImport(int importSessionId, int procSessId)
        {
            Log.Info("Queuing import session uncommitted sources for processing. importSessionId: " + importSessionId);

            ICollection<Source> uncommittedSources = EdaCase.SourceModel.GetUncommittedSources(importSessionId);

            EdaCase.InventoryQueueModel.EnqueueSources(uncommittedSources, procSessId, InventoryProcessState.Pending);

            if (EdaCase.Properties.IsPriviDorProcessing)
            {
                var callbacks = new LANROZOCallbacks();
                callbacks.ProcessingStarted(EdaCase, uncommittedSources);
            }
        }
    }
}
