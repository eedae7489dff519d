/*
 * Works out which activities a case has pending work for, adds the follow-on activities the case
 * settings imply, and groups the result into activity families. PendingActivitiesInCaseCondensed
 * chains the steps: it polls every queue, near-native session and job through
 * PendingActivitiesInCase, drops activities for disabled features, expands the rest with
 * InferActivities, and maps them with CondenseActivities. ValidateActivityStates clears the
 * running flag of activities according to their lock files. ValidateAssociatedQueueForActivity
 * sends one activity to its queue's validation and records when that ran. VerifyTable makes sure
 * the repository has a row for every Activities value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Analytics.Common.LockFile;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData;
using IXVARO.EdaRepository.CaseRepos.Operations;
using NearNativeImagingContract.Processing;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    /// <summary>
    /// Holds no state of its own beyond the repository and the case; every query reads the case's
    /// queues and properties afresh on each call.
    /// </summary>
    internal sealed class ActivityModel : IActivityModel
    {
        /// <summary>
        /// Stores activity running flags, activity rows and last-validated times.
        /// </summary>
        private readonly IActivityRepository ActivityRepo;
        /// <summary>
        /// Gives access to the case properties and to each of the case's queue models.
        /// </summary>
        private readonly IEdaCase EdaCase;

        internal ActivityModel(IActivityRepository activityRepo, IEdaCase edaCase)
        {
            this.ActivityRepo = activityRepo;
            this.EdaCase = edaCase;
        }

        /// <summary>
        /// Maps each activity to exactly one family, or to none, and returns the families with
        /// duplicates removed; for example, [OcrExe, OcrFinalize, IndexBuild] gives [Ocr,
        /// Indexing], and an empty input gives an empty list.
        /// </summary>
        public IEnumerable<ActivityFamily> CondenseActivities(IEnumerable<Activities> inputActivities)
        {
            var families = new List<ActivityFamily>();
            foreach (var activity in inputActivities)
                switch (activity)
                {
                    case Activities.FileSpaceReclaim:
                        families.Add(ActivityFamily.Admin);
                        break;
                    case Activities.DocumentDelete:
                        families.Add(ActivityFamily.Delete);
                        break;
                    case Activities.ItemExtraction:
                    case Activities.FileInventory:
                    case Activities.SourceExtraction:
                    case Activities.VolatilityExtraction:
                    case Activities.SxPreExtractor:
                    case Activities.VolatilityMemoryExtraction:
                        families.Add(ActivityFamily.Import);
                        break;
                    case Activities.BuildHashSets:
                    case Activities.FinalizeHashSets:
                        families.Add(ActivityFamily.Hashing);
                        break;
                    case Activities.EdlCompatibilityFile:
                    case Activities.EdlCompatibilityIndex:
                    case Activities.EdlCompatibilitySource:
                        families.Add(ActivityFamily.EDLCompatibility);
                        break;
                    case Activities.DocumentFilter:
                    case Activities.FileFilter:
                    case Activities.SourceFilter:
                    case Activities.DocumentBackupAndSanitize:
                        families.Add(ActivityFamily.Filtering);
                        break;
                    case Activities.OcrExe:
                    case Activities.OcrFinalize:
                        families.Add(ActivityFamily.Ocr);
                        break;
                    case Activities.LanguageRecognition:
                        families.Add(ActivityFamily.LanguageIdentification);
                        break;
                    case Activities.IndexBuild:
                    case Activities.AddEdit:
                    case Activities.AddTags:
                    case Activities.FullIndexJob:
                    case Activities.ReindexJob:
                    case Activities.RemoveJob:
                        families.Add(ActivityFamily.Indexing);
                        break;
                    case Activities.NearDupe:
                    case Activities.DetectDupEmails:
                    case Activities.ClearAnalyticsEngines:
                        families.Add(ActivityFamily.Analytics);
                        break;
                    case Activities.SearchEval:
                        families.Add(ActivityFamily.Search);
                        break;
                    case Activities.FileExport:
                    case Activities.FolderExport:
                    case Activities.ExternalPopulationFile:
                    case Activities.Production:
                    case Activities.AddToProductionSet:
                    case Activities.ExternalPopulationSource:
                    case Activities.ExportToExternalProcessor:
                    case Activities.ExportDelimeted:
                    case Activities.CreateExternalPopFile:
                        families.Add(ActivityFamily.Export);
                        break;
                    case Activities.FinalizeProcessing:
                        families.Add(ActivityFamily.FinalizeProcessing);
                        break;
                    case Activities.PrepareImaging:
                    case Activities.ConversionProcessing:
                    case Activities.FinalizeImaging:
                        families.Add(ActivityFamily.NearNativeImaging);
                        break;
                    case Activities.PrepareResizing:
                    case Activities.ResizingProcessing:
                    case Activities.FinalizeResizing:
                        families.Add(ActivityFamily.Resizing);
                        break;
                    // Classification activities add no family, so an input made only of these
                    // yields an empty result.
                    case Activities.Classification:
                    case Activities.SourceClassification:
                        break;
                    // Any activity without a case here throws, including MsgAttachmentImages,
                    // which PendingActivitiesInCase can return; a new Activities value needs a
                    // case added before it can be condensed.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            return families.Distinct().ToList();
        }

        public ICollection<Activity> GetAllRunning()
        {
            return ActivityRepo.GetAllRunning();
        }

        /// <summary>
        /// Adds follow-on activities in three passes whose order matters, because later passes test
        /// for OcrExe and IndexBuild that earlier passes may add. Example: input [FileInventory]
        /// with QueueForOcrDuringAnalysis, IndexingEnabled and NearDupeEnabled true,
        /// AnalysisPerformsAllHashing true, AnalysisLevel not Full and the other flags false: pass
        /// one adds OcrExe, pass two sees OcrExe and adds IndexBuild, pass three sees IndexBuild
        /// and adds NearDupe.
        /// </summary>
        public IEnumerable<Activities> InferActivities(IEnumerable<Activities> inputActivities)
        {
            // Copies the input into a new list so the caller's sequence is not changed; the passes
            // may append values that are already present, and Distinct removes them at the end.
            var activities = inputActivities.ToList();
            if (activities.Contains(Activities.FileInventory) || activities.Contains(Activities.ItemExtraction))
            {
                if (!EdaCase.Properties.AnalysisPerformsAllHashing)
                {
                    activities.Add(Activities.BuildHashSets);
                    activities.Add(Activities.FinalizeHashSets);
                }

                if (EdaCase.Properties.EDLCompatibilityEnabled)
                {
                    activities.Add(Activities.EdlCompatibilityFile);
                }

                // During extraction, indexing is added only when the analysis level is Full, while
                // the OCR pass below adds it whenever indexing is enabled.
                if (EdaCase.Properties.AnalysisLevel == AnalysisLevels.Full && EdaCase.Properties.IndexingEnabled)
                    activities.Add(Activities.IndexBuild);

                if (EdaCase.Properties.QueueForOcrDuringAnalysis)
                    activities.Add(Activities.OcrExe);

                if (EdaCase.Properties.LanguageRecognitionEnabled)
                    activities.Add(Activities.LanguageRecognition);
            }

            // Runs after the extraction pass, so OcrExe added there also pulls in indexing and
            // language recognition.
            if (activities.Contains(Activities.OcrExe) || activities.Contains(Activities.OcrFinalize))
            {
                if (EdaCase.Properties.IndexingEnabled)
                {
                    activities.Add(Activities.IndexBuild);
                }

                if (EdaCase.Properties.LanguageRecognitionEnabled)
                    activities.Add(Activities.LanguageRecognition);
            }

            // Runs last, so IndexBuild added by either earlier pass also brings in near-duplicate
            // and email-thread detection.
            if (activities.Contains(Activities.IndexBuild))
            {
                if (EdaCase.Properties.NearDupeEnabled)
                    activities.Add(Activities.NearDupe);
                if (EdaCase.Properties.EmailThreadingEnabled)
                    activities.Add(Activities.DetectDupEmails);
            }

            // Distinct is deferred, so the caller enumerates a sequence built over the local list
            // rather than a new list.
            return activities.Distinct();
        }

        /// <summary>
        /// Builds the pending list by checking each source of queued work in turn, and adds at most
        /// one activity for each check. Jobs contribute their Type values directly. The result is a
        /// distinct List, which lets PendingActivitiesInCaseCondensed remove entries from it.
        /// </summary>
        public ICollection<Activities> PendingActivitiesInCase()
        {
            var current = new List<Activities>();
            var np = EdaCase.NearNative;
            // A session id above zero means a near-native session is waiting at that stage; zero
            // means none.
            if (np.GetSessionIdToFinalizeImaging() > 0)
                current.Add(Activities.FinalizeImaging);
            if (np.GetSessionIdToFinalizeResizing() > 0)
                current.Add(Activities.FinalizeResizing);
            if (np.AnyImagingItemsInQueue())
                current.Add(Activities.ConversionProcessing);
            if (np.AnyResizingItemsInQueue())
                current.Add(Activities.ResizingProcessing);
            if (np.GetSessionIdToPrepareImaging() > 0)
                current.Add(Activities.PrepareImaging);
            if (np.GetSessionIdToPrepareResizing() > 0)
                current.Add(Activities.PrepareResizing);

            var iq = EdaCase.InventoryQueueModel;
            if (iq.AnyInQueue())
                current.Add(Activities.FileInventory);

            var analyzerQueue = EdaCase.AnalyzerQueue;
            // One analyzer queue serves two activities, told apart by process type.
            if (analyzerQueue.AnyInQueue(ProcessType.Directory))
                current.Add(Activities.ItemExtraction);
            if (analyzerQueue.AnyInQueue(ProcessType.MemoryExtraction))
                current.Add(Activities.VolatilityMemoryExtraction);
            var processq = EdaCase.ProcessQueueModel;
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.OCR))
                current.Add(Activities.OcrExe);
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.OcrByContainer))
                current.Add(Activities.OcrFinalize);
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.FileClassify))
                current.Add(Activities.Classification);
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.SourceClassifier))
                current.Add(Activities.SourceClassification);
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.LanguageIdentification))
                current.Add(Activities.LanguageRecognition);
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.ArchiveBuilder))
                current.Add(Activities.BuildHashSets);
            // Image work maps to MsgAttachmentImages, which CondenseActivities has no case for;
            // PendingActivitiesInCaseCondensed removes it before condensing.
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.Image))
                current.Add(Activities.MsgAttachmentImages);
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.FinalizeHashSets))
                current.Add(Activities.FinalizeHashSets);
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.EDLCompatibility))
                current.Add(Activities.EdlCompatibilityFile);
            if (processq.AnyInQueue(IXVARO.EdaData.Processes.EDLCompatibilityByContainer))
                current.Add(Activities.EdlCompatibilityIndex);
            // Two different processes each map to their own export activity, and both count as
            // pending only when their first pending export id is above zero.
            if (processq.GetFirstPendingExternalPopulationExportId(IXVARO.EdaData.Processes.PopulateIxvaroDirect, false) > 0)
                current.Add(Activities.ExternalPopulationFile);
            if (processq.GetFirstPendingExternalPopulationExportId(IXVARO.EdaData.Processes.ExportToPriviDor, false) > 0)
                current.Add(Activities.CreateExternalPopFile);
            if (EdaCase.DocumentDeleteQueueModel.AnyInQueue())
                current.Add(Activities.DocumentDelete);
            if (EdaCase.FileDeleteQueueModel.AnyInQueue())
                current.Add(Activities.FileSpaceReclaim);

            var indexQueue = EdaCase.IndexerQueueModel;
            if (indexQueue.AnyInQueue(IndexOperation.FullOcrTextExtract, 0))
                current.Add(Activities.FullIndexJob);
            if (indexQueue.AnyInQueue(IndexOperation.IncrementalOcrTextExtract, 0))
                current.Add(Activities.ReindexJob);
            if (indexQueue.AnyInQueue(IndexOperation.TextExtract, 0))
                current.Add(Activities.IndexBuild);
            if (indexQueue.AnyInQueue(IndexOperation.Removal, 0))
                current.Add(Activities.RemoveJob);

            var exportQueue = EdaCase.ExportQueue;
            if (exportQueue.AnyPendingExports(Activities.ExportToExternalProcessor.MyProcessType()))
                current.Add(Activities.ExportToExternalProcessor);
            if (exportQueue.AnyPendingExports(Activities.ExportDelimeted.MyProcessType()))
                current.Add(Activities.ExportDelimeted);
            // Job types can repeat activities already added from the queues; the final Distinct
            // keeps one of each.
            var jobs = EdaCase.JobsModel.GetJobs();
            current.AddRange(jobs.Select(x => x.Type));

            return current.Distinct().ToList();
        }

        /// <summary>
        /// Runs the full pipeline, from queue polling through filtering and inference to
        /// condensing, and returns the families with pending work.
        /// </summary>
        public IEnumerable<ActivityFamily> PendingActivitiesInCaseCondensed()
        {
            var pending = PendingActivitiesInCase();
            // Removed first, because CondenseActivities would throw ArgumentOutOfRangeException on
            // it.
            pending.Remove(Activities.MsgAttachmentImages);
            // Each Remove drops a single occurrence, which is enough because
            // PendingActivitiesInCase already returns distinct values.
            if (!EdaCase.Properties.NearDupeEnabled)
            {
                pending.Remove(Activities.NearDupe);
            }

            if (!EdaCase.Properties.EmailThreadingEnabled)
            {
                pending.Remove(Activities.DetectDupEmails);
            }

            if (!EdaCase.Properties.IndexingEnabled)
            {
                pending.Remove(Activities.IndexBuild);
                pending.Remove(Activities.AddEdit);
                pending.Remove(Activities.RemoveJob);
                pending.Remove(Activities.FullIndexJob);
                pending.Remove(Activities.AddTags);
            }
            // InferActivities checks the same flags before adding IndexBuild, NearDupe or
            // DetectDupEmails, so it does not put back anything removed above.
            var inferred = InferActivities(pending);
            return CondenseActivities(inferred);
        }

        public void SetActivityState(Activities activity, bool state)
        {
            ActivityRepo.SetActivityState(activity, state);
        }

        public TimeSpan SinceQueueLastValidated(Activities activityId)
        {
            return ActivityRepo.SinceQueueLastValidated(activityId);
        }

        /// <summary>
        /// Returns how many running activities were switched to not running.
        /// </summary>
        public int ValidateActivityStates()
        {
            var count = 0;
            // The lock directory is worked out once, and each running activity's lock file name is
            // joined to it.
            var lockFilePath = EdaCaseInfo.GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.Locks);
            foreach (var activity in GetAllRunning())
            {
                var lockFilePathFull = System.IO.Path.Combine(lockFilePath, activity.LockFileName());
                if (string.IsNullOrWhiteSpace(lockFilePathFull)) continue;
                // An activity is left as it is unless querying its lock file returns true; only
                // then is its state cleared and counted.
                if (!new MultiLockFile(lockFilePathFull).QueryLockFile()) continue;
                SetActivityState(activity.ActivityId, false);
                count++;
            }

            return count;
        }

        /// <summary>
        /// Sends the activity to the ValidateQueue of the queue that holds its work and returns
        /// that count. SourceExtraction validates nothing and returns 0. Activities without a case,
        /// for example PrepareImaging or FinalizeResizing, throw NotSupportedException.
        /// </summary>
        public int ValidateAssociatedQueueForActivity(Activities activity, IEdaAgentModel agents)
        {
            var count = 0;
            // The running agents are fetched by case uuid and activity before the switch, so this
            // lookup runs even for SourceExtraction.
            var runningAgents = agents.GetRunningAgents(EdaCase.Properties.Uuid, activity);
            switch (activity)
            {
                case Activities.ItemExtraction:
                    count = EdaCase.AnalyzerQueue.ValidateQueue(runningAgents, ProcessType.Directory);
                    break;
                case Activities.VolatilityMemoryExtraction:
                    count = EdaCase.AnalyzerQueue.ValidateQueue(runningAgents, ProcessType.MemoryExtraction);
                    break;
                case Activities.FileInventory:
                    count = EdaCase.InventoryQueueModel.ValidateQueue(runningAgents);
                    break;
                case Activities.DocumentDelete:
                    // Delete work can sit both in the document delete queue and in the jobs list,
                    // so the two validation counts are added together.
                    count = EdaCase.DocumentDeleteQueueModel.ValidateQueue(runningAgents) +
                            EdaCase.JobsModel.ValidateQueue(runningAgents, activity);
                    break;
                case Activities.FileSpaceReclaim:
                    count = EdaCase.FileDeleteQueueModel.ValidateQueue(runningAgents);
                    break;
                case Activities.OcrExe:
                case Activities.Classification:
                case Activities.ExternalPopulationFile:
                case Activities.MsgAttachmentImages:
                case Activities.LanguageRecognition:
                case Activities.SourceClassification:
                case Activities.OcrFinalize:
                case Activities.CreateExternalPopFile:
                case Activities.BuildHashSets:
                case Activities.EdlCompatibilityFile:
                case Activities.EdlCompatibilityIndex:
                case Activities.FinalizeHashSets:
                    count = EdaCase.ProcessQueueModel.ValidateQueue(activity, runningAgents);
                    break;
                case Activities.ExportToExternalProcessor:
                case Activities.ExportDelimeted:
                    count = EdaCase.ExportQueue.ValidateQueue(runningAgents);
                    break;
                case Activities.FullIndexJob:
                case Activities.ReindexJob:
                case Activities.IndexBuild:
                case Activities.RemoveJob:
                    count = EdaCase.IndexerQueueModel.ValidateQueue(activity, runningAgents);
                    break;
                case Activities.NearDupe:
                case Activities.DetectDupEmails:
                case Activities.AddEdit:
                case Activities.ExternalPopulationSource:
                case Activities.FinalizeProcessing:
                case Activities.FileFilter:
                case Activities.SxPreExtractor:
                case Activities.FileExport:
                case Activities.FolderExport:
                case Activities.AddTags:
                case Activities.SearchEval:
                case Activities.DocumentFilter:
                case Activities.DocumentBackupAndSanitize:
                case Activities.Production:
                case Activities.AddToProductionSet:
                case Activities.EdlCompatibilitySource:
                case Activities.SourceFilter:
                case Activities.VolatilityExtraction:
                case Activities.ClearAnalyticsEngines:
                    // These activities run only as jobs; they use the jobs overload without an
                    // activity, unlike the DocumentDelete case above.
                    count = EdaCase.JobsModel.ValidateQueue(runningAgents);
                    break;
                case Activities.ConversionProcessing:
                    count = EdaCase.NearNative.ValidateImagingQueue(runningAgents);
                    break;
                case Activities.ResizingProcessing:
                    count = EdaCase.NearNative.ValidateResizingQueue(runningAgents);
                    break;
                case Activities.SourceExtraction:
                    break;
                default:
                    throw new NotSupportedException(string.Format("Activity was not recognized for ValidateAssociatedQueueForActivity: {0}", activity.ToString()));
            }

            // The last-validated time is updated only after a recognised activity, because the
            // default case throws first; SinceQueueLastValidated reads its value from the same
            // repository.
            ActivityRepo.UpdateQueueLastValidated(activity);
            return count;
        }

        /// <summary>
        /// Adds a row for each Activities value that the repository does not already hold, so
        /// running it again adds nothing new.
        /// </summary>
        public void VerifyTable()
        {
            var current = ActivityRepo.GetAllActivities();
            foreach (Activities val in Enum.GetValues(typeof(Activities)))
                if (!current.Contains(val))
                    ActivityRepo.AddActivity(val);
        }
    }
}
