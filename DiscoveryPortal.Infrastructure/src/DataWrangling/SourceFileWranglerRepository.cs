/*
 * Starts source retrieval jobs and returns their IDs at once, while the work goes on in the
 * background. RequestRetrieveSources registers a progress monitor and a cancel token under a new
 * job ID and then starts DoRetrieveSources without awaiting it. That method runs
 * RetrieveFilesAsync, which calls the API on the thread pool and stores a result, next to
 * WaitForRetrieveSourceComplete, which polls the monitor and publishes retrieval and
 * identification progress. A stored value of null marks a cancelled run. Progress state is dropped
 * about five seconds after the loop ends, while stored results stay until DeleteRequest removes
 * them.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Infrastructure.Util;
using Data.Wrangler.API;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces;
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Results;
using DiscoveryPortal.Infrastructure.DataWrangling.Monitors;
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.DataWrangling.Progress;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using VELMELIA.Logging;

namespace DiscoveryPortal.Infrastructure.DataWrangling
{
    /// <summary>
    /// Runs source retrieval jobs in the background, polls their progress monitors and publishes
    /// progress on the message bus. The dictionaries are concurrent, as the worker task, the polling
    /// loop and callers share them, and the file lookup and logging flag are per repository, not per job.
    /// </summary>
    internal class SourceFileWranglerRepository : JobEnabledRepositoryBase, ISourceFileWranglerRepository
    {
        /// <summary>
        /// Files of these types get IsFilterable set to false when results are built.
        /// </summary>
        public static readonly Filetype[] NonFilterableFiletypes =
        {
            ApiUtilities.TypeStringToFiletype(FiletypeNames.Bin),
            ApiUtilities.TypeStringToFiletype(FiletypeNames.Link)
        };
        
        private readonly ISourceFileWrangler sourceFileWrangler;
        private readonly IMessageBus messageBus;
        private readonly IDictionary<JobDefinitionId, EnhancedFileIdentificationProgressDefinition> enhancedFileIdentificationProgressDefinitions;
        private readonly IDictionary<JobDefinitionId, IRetrieveSourcesProgressMonitor> retrieveSourcesProgressMonitors;
        private readonly IDictionary<JobDefinitionId, RetrieveSourcesProgressDefinition> retrieveSourcesProgressDefinitions;

        /// <summary>
        /// Each completed retrieval overwrites this field, so it holds the files of the most
        /// recently converted job.
        /// </summary>
        private IDictionary<int, IFileData> fileDataByFileId;
        /// <summary>
        /// Every new request resets this flag, and it is set after the first Complete status is
        /// logged, so the completion message is written once until the next request.
        /// </summary>
        private bool loggedSourceRetrievalComplete;
        
        public SourceFileWranglerRepository(ISourceFileWrangler sourceFileWrangler, IMessageBus messageBus)
        {
            this.sourceFileWrangler = sourceFileWrangler;
            this.messageBus = messageBus;

            enhancedFileIdentificationProgressDefinitions = new ConcurrentDictionary<JobDefinitionId, EnhancedFileIdentificationProgressDefinition>();
            retrieveSourcesProgressMonitors = new ConcurrentDictionary<JobDefinitionId, IRetrieveSourcesProgressMonitor>();
            retrieveSourcesProgressDefinitions = new ConcurrentDictionary<JobDefinitionId, RetrieveSourcesProgressDefinition>();
            RetrieveSourcesResults = new ConcurrentDictionary<JobDefinitionId, WranglerRetrieveSourcesResult>();
        }

        /// <summary>
        /// Maps a job to its result. A null value means the run was cancelled, and a job with no
        /// entry is still running or unknown.
        /// </summary>
        public IDictionary<JobDefinitionId, WranglerRetrieveSourcesResult> RetrieveSourcesResults { get; }

        /// <summary>
        /// Removes only the stored result and returns false if there was none. The progress
        /// dictionaries are cleared by the polling loop instead.
        /// </summary>
        public override bool DeleteRequest(JobDefinitionId jobId)
        {
            return RetrieveSourcesResults.Remove(jobId);
        }

        /// <summary>
        /// Lists only retrieval progress definitions, never identification ones. A job drops out of
        /// the list about five seconds after its polling loop ends.
        /// </summary>
        public override IList<WranglerBaseJobDefinition> GetJobs()
        {
            var jobs = new List<WranglerBaseJobDefinition>();
            
            if (retrieveSourcesProgressDefinitions.Any())
            {
                jobs.AddRange(retrieveSourcesProgressDefinitions.Values);
            }
            
            return jobs;
        }

        /// <summary>
        /// Returns false only when the job has no stored result or was cancelled; true with an
        /// empty list when it has no PST files.
        /// </summary>
        public bool GetRequestedPstFilePaths(JobDefinitionId jobId, out IList<string> pstFilePaths)
        {
            // Assigned first, so the out parameter is never null, even on the false path.
            pstFilePaths = new List<string>();

            if (!RetrieveSourcesResults.ContainsKey(jobId) || RetrieveSourcesResults[jobId] == null)
            {
                return false;
            }

            var result = RetrieveSourcesResults[jobId];

            // Types are compared as API type strings, because WranglerFile stores Filetype as a
            // string.
            if (result.Files.All(f => f.Filetype != ApiUtilities.TypeString(Filetype.PST)))
            {
                return true;
            }
            
            var pstIds = result.Files.Where(f => f.Filetype == ApiUtilities.TypeString(Filetype.PST)).Select(f => f.Id);
            // Every file ID must also be a key in FileMetadataByFileId. For example, with file 3 a
            // PST and file 7 a DOC, the result is a single path: the FullPath stored under ID 3.
            pstFilePaths = pstIds.Select(pstId => result.FileMetadataByFileId[pstId].FullPath).ToList();
            
            return true;
        }

        public bool GetRetrievalRequestResults(JobDefinitionId jobId, out IEnumerable<WranglerFile> files, out string statusText)
        {
            bool success;
            
            // A missing key and a null value (a cancelled run) both fall through to the else
            // branch.
            if (RetrieveSourcesResults.ContainsKey(jobId) && RetrieveSourcesResults[jobId] != null)
            {
                var result = RetrieveSourcesResults[jobId];
                
                files = result.Files;
                success = result.Success;
                statusText = success ? "Success" : $"Results for request with job ID: {jobId} had errors:{Environment.NewLine}" + result.Errors;
            }
            else
            {
                success = false;
                files = new List<WranglerFile>();
                statusText = $"Could not get results for request with job ID: {jobId}";
            }

            if (!success)
            {
                // A warning is logged for failed, missing and cancelled jobs alike.
                Log.Warning(statusText);
            }
            
            return success;
        }

        public JobDefinitionId RequestRetrieveSources(RetrieveSourcesConfiguration retrieveConfig)
        {
            // The shared completion-log flag is reset, and the caller's configuration object is
            // changed so that custodians are always assigned.
            loggedSourceRetrievalComplete = false;
            retrieveConfig.AssignCustodians = true;
            
            var jobId = new JobDefinitionId(Guid.NewGuid());
            // The monitor and the cancel token have to be registered before DoRetrieveSources
            // runs, because RetrieveFilesAsync reads both by indexer, which throws for a missing
            // key.
            retrieveSourcesProgressMonitors.Add(jobId, new RetrieveSourcesProgressMonitor());

            CancelTokens.Add(jobId, new CancelToken());

            // The call returns here at its first incomplete await, so the job ID is handed back
            // while retrieval and polling go on.
            DoRetrieveSources(retrieveConfig, jobId);

            Log.Debug("SourceFileWranglerRepository.RequestRetrieveSources() started for job ID: {0}.", jobId);

            return jobId;
        }

        /// <summary>
        /// Also replaces fileDataByFileId with this retrieval's files.
        /// </summary>
        private WranglerRetrieveSourcesResult CreateRetrieveSourcesResult(RetrieveFilesResult apiResult)
        {
            // Replaces the repository-wide lookup as a side effect of building this result.
            fileDataByFileId = apiResult.RetrievedFilesById;

            IList<WranglerFile> wranglerFiles = new List<WranglerFile>();
            IDictionary<int, FileMetadata> metadataByFileId = new Dictionary<int, FileMetadata>();

            // Each retrieved file yields one WranglerFile and one FileMetadata, both under the
            // same file ID. The PST path lookup relies on this pairing.
            foreach (var fileId in fileDataByFileId.Keys)
            {
                var fileData = fileDataByFileId[fileId];

                var wranglerFile = new WranglerFile
                {
                    Id = fileId,
                    Path = fileData.Path,
                    Name = fileData.FullName,
                    Filetype = ApiUtilities.TypeString(fileData.Filetype),
                    Size = fileData.Size,
                    LastModified = fileData.LastWriteTime,
                    IsFilterable = !NonFilterableFiletypes.Contains(fileData.Filetype)
                };
                
                wranglerFiles.Add(wranglerFile);
                
                // The base metadata records the extension-based type. The content-identified type,
                // its description and its extensions are added only when the API result reports
                // enhanced identification.
                var fileMetadata = new FileMetadata(fileData.FullPath, ApiUtilities.TypeString(fileData.FiletypeByExtension),
                    fileData.Custodian, fileData.FileCopyRoot, fileData.Size, fileData.CreationTime,
                    fileData.LastAccessTime, fileData.LastWriteTime, fileData.Attributes, fileData.AlreadyAccessed);

                if (apiResult.EnhancedFileIdentification)
                {
                    var filetypeString = ApiUtilities.TypeString(fileData.Filetype);
                    
                    fileMetadata.SetExtendedIdentificationProperties(filetypeString, fileData.IdentifiedDescription,
                        fileData.IdentifiedExtensions);
                }

                metadataByFileId.Add(fileId, fileMetadata);
            }

            return new WranglerRetrieveSourcesResult(apiResult.Success, apiResult.Errors.GetErrorCsv(true),
                apiResult.Warnings, wranglerFiles, metadataByFileId);
        }

        /// <summary>
        /// Runs the retrieval and the progress polling loop side by side; the loop ends on its own
        /// once completion is seen or the job's result is stored.
        /// </summary>
        private async void DoRetrieveSources(RetrieveSourcesConfiguration retrieveConfig, JobDefinitionId jobId)
        {
            // Completes only after both the retrieval and the polling loop have finished.
            await Task.WhenAll(RetrieveFilesAsync(jobId, retrieveConfig), WaitForRetrieveSourceComplete(jobId));
        }


        private async Task RetrieveFilesAsync(JobDefinitionId jobId, RetrieveSourcesConfiguration retrieveConfig)
        {
            // Marks the monitor as started on the caller's context before the blocking API call
            // moves to the thread pool.
            retrieveSourcesProgressMonitors[jobId].Started();

            await Task.Run(() => 
            {
                RetrieveFilesResult apiResult;
                try
                {
                    // The enhanced-identification overload also takes the number of identification
                    // threads, and the other arguments are the same in both calls. Both receive
                    // this job's cancel token and monitor, which the polling loop reads at the
                    // same time.
                    apiResult = retrieveConfig.UseEnhancedIdentification ? 
                      sourceFileWrangler.RetrieveSources(retrieveConfig.SelectedSourcesPaths,
                      retrieveConfig.CustodianMaxNameLength,
                      retrieveConfig.EnhancedFileIdentificationThreads, 
                      retrieveConfig.AssignCustodians,
                      retrieveConfig.AssignSingleCustodian, 
                      retrieveConfig.ExistingCustodian,
                      retrieveConfig.FileIdOffset,
                      CancelTokens[jobId],
                      retrieveSourcesProgressMonitors[jobId])
                      :
                      sourceFileWrangler.RetrieveSources(retrieveConfig.SelectedSourcesPaths,
                      retrieveConfig.CustodianMaxNameLength,
                      retrieveConfig.AssignCustodians,
                      retrieveConfig.AssignSingleCustodian, 
                      retrieveConfig.ExistingCustodian,
                      retrieveConfig.FileIdOffset,
                      CancelTokens[jobId],
                      retrieveSourcesProgressMonitors[jobId]);
                }
                catch (Exception ex)
                {
                    // A run that throws stores a failed result with its message, so readers get the
                    // error and the polling loop ends.
                    RetrieveSourcesResults.Add(jobId, new WranglerRetrieveSourcesResult(false, ex.Message, new List<string>(),
                        new List<WranglerFile>(), new Dictionary<int, FileMetadata>()));
                    return;
                }

                // A cancelled run is stored as null, which the result getters treat as having no
                // results.
                if (apiResult.Cancelled)
                {
                    RetrieveSourcesResults.Add(jobId, null);
                    return;
                }

                // The conversion happens before the result is stored, so when the polling loop
                // sees the key, the result is already complete.
                var finalResult = CreateRetrieveSourcesResult(apiResult);
                RetrieveSourcesResults.Add(jobId, finalResult);
           });
        }
        /// <summary>
        /// Takes a snapshot of the monitor's progress, stores it under the job and publishes it on
        /// the message bus, first for retrieval and then, if present, for identification. Returns
        /// false only while the monitor has no retrieval progress, and in that case both out values
        /// stay null. Returns true with a null identification definition when identification has
        /// not reported.
        /// </summary>
        private bool SetRetrieveAndIdentifyProgressFromMonitor(JobDefinitionId jobId,IRetrieveSourcesProgressMonitor progressMonitor,
                                     out RetrieveSourcesProgressDefinition retrievalProgressDefinition,
                                     out EnhancedFileIdentificationProgressDefinition identificationProgressDefinition)
        {
            retrievalProgressDefinition = null;
            identificationProgressDefinition = null;

            var rProgress = progressMonitor.RetrievalProgress;
            if (rProgress == null)
            { 
                return false;
            }
            
            retrievalProgressDefinition = new RetrieveSourcesProgressDefinition
            { Id = jobId,
                Status = JobStatusEnum.Running,
                RetrievalCancelled = rProgress.RetrievalCancelled,
                RetrievalComplete = rProgress.RetrievalComplete,
                EnhancedFileIdentification = rProgress.EnhancedFileIdentification,
                CurrentDirectory = rProgress.RetrievalComplete ? string.Empty : rProgress.CurrentDirectory,
                CurrentFile = rProgress.RetrievalComplete ?  string.Empty : rProgress.CurrentFile,
                CurrentFiletype = rProgress.RetrievalComplete ? string.Empty : rProgress.CurrentFiletype,
                CurrentFileSize = rProgress.RetrievalComplete ? 0 : rProgress.CurrentFileSize,
                FilesSize = rProgress.FilesSize,
                DirectoriesVisited = rProgress.DirectoriesVisited,
                FilesRetrieved = rProgress.FilesRetrieved,
                RetrievalElapsedTime = rProgress.RetrievalElapsedTime
            };


           

            if (retrievalProgressDefinition.RetrievalComplete)
            {
                // A complete retrieval is labeled Cancelled or Complete according to its cancelled
                // flag. Until it completes, it stays Running.
                retrievalProgressDefinition.Status = retrievalProgressDefinition.RetrievalCancelled ? JobStatusEnum.Cancelled : JobStatusEnum.Complete;
            }

            // The definition is stored before identification is handled, because the
            // time-remaining step below reads FilesRetrieved back from this dictionary.
            if (!retrieveSourcesProgressDefinitions.ContainsKey(jobId))
            {
                retrieveSourcesProgressDefinitions.Add(jobId, retrievalProgressDefinition);
            }
            else
            {
                retrieveSourcesProgressDefinitions[jobId] = retrievalProgressDefinition;
            }

            // Published on every poll, even when nothing has changed.
            messageBus.SendMessage(new RetrieveSourcesJobProgress(retrievalProgressDefinition));

            if (retrievalProgressDefinition.Status == JobStatusEnum.Complete && !loggedSourceRetrievalComplete)
            {
                Log.Debug("SourceFileWranglerRepository.SetRetrieveAndIdentifyProgressFromMonitor(). Source Retrieval Completed.");
                loggedSourceRetrievalComplete = true;
            }

            var iProgress = progressMonitor.IdentificationProgress;
            if (iProgress == null)
            {
                return true; 
            }
               
            identificationProgressDefinition = new EnhancedFileIdentificationProgressDefinition
            { Id = jobId,
                 Status = JobStatusEnum.Running,
                 FilesIdentified = iProgress.FilesIdentified,
                 IdentificationComplete = iProgress.IdentificationComplete,
                 IdentificationCancelled = iProgress.IdentificationCancelled
            };


            if (!iProgress.IdentificationCancelled)
            {
                identificationProgressDefinition.IdentificationElapsedTime = iProgress.IdentificationElapsedTime;
                // Uses the retrieved-file count as the total and the identified count as work
                // done. For example, 1000 retrieved and 250 identified after 30 s gives the
                // calculator three quarters of the work left.
                identificationProgressDefinition.IdentificationTimeRemaining =
                    TimeRemainingCalculator.GenerateTimeRemaining(
                        retrieveSourcesProgressDefinitions[jobId].FilesRetrieved, iProgress.FilesIdentified,
                        iProgress.IdentificationElapsedTime);
                identificationProgressDefinition.IdentificationTimeRemainingString =
                    TimeRemainingCalculator.TimeRemainingString(identificationProgressDefinition
                        .IdentificationTimeRemaining);
            }
            
            // Complete requires both finished identification and a stored result. Otherwise the
            // status stays Running, and the polling loop keeps going until RetrieveFilesAsync has
            // stored its result.
            if (identificationProgressDefinition.IdentificationComplete &&
                RetrieveSourcesResults.ContainsKey(jobId))
            {
                identificationProgressDefinition.Status = JobStatusEnum.Complete;                
            }
            
            if (!enhancedFileIdentificationProgressDefinitions.ContainsKey(jobId))
            {
                enhancedFileIdentificationProgressDefinitions.Add(jobId, identificationProgressDefinition);
            }
            else
            {
                enhancedFileIdentificationProgressDefinitions[jobId] = identificationProgressDefinition;
            }

            messageBus.SendMessage(new EnhancedFileIdentificationJobProgress(identificationProgressDefinition));

            return true;
        }

        /// <summary>
        /// Polls every 50 ms until the monitor reports progress, then every 250 ms. Ends when
        /// identification completes, or, without enhanced identification, when retrieval completes,
        /// or when retrieval is cancelled, or once the job's result is stored (a failed run).
        /// </summary>
        private async Task WaitForRetrieveSourceComplete(JobDefinitionId jobId)
        {
            // Starts at 50 ms and switches to 250 ms after the first poll that finds retrieval
            // progress.
            var delay = 50;
            bool finishedLoading;
            bool resultStored;

            RetrieveSourcesProgressDefinition retrievalProgressDefinition;
            EnhancedFileIdentificationProgressDefinition identificationProgressDefinition;

            do
            {
                 finishedLoading = false;
                // Read before the poll, so the poll after the result is stored sees the monitor's
                // final state.
                resultStored = RetrieveSourcesResults.ContainsKey(jobId);
                retrievalProgressDefinition = null;
                identificationProgressDefinition = null;
                 
 
                // TryGetValue keeps the poll from throwing if the monitor has not been registered
                // or has already been removed.
                if (retrieveSourcesProgressMonitors.TryGetValue(jobId, out var pMonitor) && SetRetrieveAndIdentifyProgressFromMonitor(jobId, pMonitor, out retrievalProgressDefinition, out identificationProgressDefinition))
                {
                    delay = 250;
                }  
               
                // When identification has reported, its status alone decides whether the loop
                // ends.
                if (identificationProgressDefinition != null)
                {
                    finishedLoading = identificationProgressDefinition.Status == JobStatusEnum.Complete;
                }
                else if (retrievalProgressDefinition != null && (!retrievalProgressDefinition.EnhancedFileIdentification || retrievalProgressDefinition.RetrievalCancelled))
                {
                    var status = retrievalProgressDefinition.Status;
                    // A cancelled retrieval never starts identification, so its Cancelled status
                    // ends the loop with enhanced identification on too.
                    finishedLoading = status == JobStatusEnum.Complete || status == JobStatusEnum.Cancelled;
                }
                // The delay also runs after the final poll, before the loop condition is checked.
                await Task.Delay(delay);
            } while (!finishedLoading && !resultStored);

            Log.Debug("SourceFileWranglerRepository().WaitForRetrieveSourcesComplete(). finishedScanning == true");

            // If no retrieval progress was ever stored, the method returns here, skipping the
            // final publish and the delayed clean-up.
            if (!retrieveSourcesProgressDefinitions.ContainsKey(jobId))
            {
                return;
            }
            
            if (retrieveSourcesProgressMonitors.TryGetValue(jobId, out var monitor))
            {
                // One more poll after the loop, so the last state the monitor reports is
                // published.
                SetRetrieveAndIdentifyProgressFromMonitor(jobId, monitor, out retrievalProgressDefinition, out identificationProgressDefinition);
            }

            // Keeps the finished job visible to GetJobs and its definitions in place for five
            // seconds before they are removed.
            await Task.Delay(5000);
            
            // Only progress state is removed here, and the stored result stays until DeleteRequest
            // is called.
            retrieveSourcesProgressMonitors.Remove(jobId);
            retrieveSourcesProgressDefinitions.Remove(jobId);

            if (enhancedFileIdentificationProgressDefinitions.ContainsKey(jobId))
            {
                enhancedFileIdentificationProgressDefinitions.Remove(jobId);
            }
        }

    }
}
