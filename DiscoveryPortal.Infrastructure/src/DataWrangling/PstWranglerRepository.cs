/*
 * Wraps an IPstWrangler to run three kinds of PST work: folder retrieval, scan-and-repair, and
 * creation of output PSTs from selected folders. Retrieval and scan requests create a
 * JobDefinitionId and register a cancel token and a progress monitor under it. They then start,
 * without awaiting, a worker and a poller. The worker calls the wrangler on a pool thread and
 * stores a result, or null when cancelled. The poller turns monitor progress into job definitions,
 * publishes them on the message bus and stops once that result is stored. Callers fetch results by
 * job ID, and output creation relies on folder lists cached by an earlier retrieval.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Data.Wrangler.API;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces;
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.MessageFilters;
using Data.Wrangler.API.Interfaces.Options;
using Data.Wrangler.API.MessageFilters;
using Data.Wrangler.API.Options;
using Data.Wrangler.API.Results;
using DiscoveryPortal.Common;
using DiscoveryPortal.Domain;
using DiscoveryPortal.Domain.DataWrangling;
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Definitions;
using DiscoveryPortal.Domain.DataWrangling.Progress;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Domain.DataWrangling.States;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Infrastructure.DataWrangling.Monitors;
using VELMELIA.Logging;
using ScanPstInstallationStatus = Data.Wrangler.API.Enums.ScanPstInstallationStatus;

namespace DiscoveryPortal.Infrastructure.DataWrangling
{
    /// <summary>
    /// Keeps per-job state in job-ID-keyed concurrent dictionaries, because worker tasks write them
    /// from pool threads while pollers and callers read them. The output-PST fields, by contrast,
    /// are single instance-wide slots.
    /// </summary>
    internal class PstWranglerRepository : JobEnabledRepositoryBase, IPstWranglerRepository
    {
        private readonly IMessageBus messageBus;
        /// <summary>
        /// Cache of the raw API folders for each PST path. CreateRetrievePstFoldersResult fills it
        /// and CreateOutputPsts and CreateOutputPstAsync read it, so output creation needs a
        /// completed retrieval for each PST first.
        /// </summary>
        private readonly IDictionary<string, IList<IPstFolder>> pstFoldersByFilePath;
        private readonly IPstWrangler pstWrangler;
        private readonly IDictionary<JobDefinitionId, RetrievePstFoldersProgressDefinition> retrievePstFoldersProgressDefinitions;
        private readonly IDictionary<JobDefinitionId, IRetrievePstFoldersProgressMonitor> retrievePstFoldersProgressMonitors;
        /// <summary>
        /// A null value records a cancelled retrieval. GetPstFoldersRequestResult treats such an
        /// entry the same as a missing key.
        /// </summary>
        private readonly IDictionary<JobDefinitionId, WranglerRetrievePstFoldersResult> retrievePstFoldersResults;
        /// <summary>
        /// A null value records a cancelled scan. Non-null entries are removed by the first
        /// successful read in GetScanAndRepairRequestResult.
        /// </summary>
        private readonly IDictionary<JobDefinitionId, WranglerScanAndRepairPstsResult> scanAndRepairPstsResults;
        private readonly IDictionary<JobDefinitionId, ScanPstProgressDefinition> scanPstProgressDefinitions;
        private readonly IDictionary<JobDefinitionId, IScanPstProgressMonitor> scanPstProgressMonitors;
        /// <summary>
        /// Read once in the constructor, so GetScanPstInstallationState does not see installation
        /// changes made later.
        /// </summary>
        private readonly ScanPstInstallationStatus scanPstStatus;
        /// <summary>
        /// Replaced for every PST that CreateOutputPstAsync processes.
        /// WaitForCreateOutputFilesComplete polls it and keeps the 50 ms start delay until it is
        /// first set.
        /// </summary>
        private ICreateOutputPstProgressMonitor? createOutputPstProgressMonitor;
        /// <summary>
        /// Set to Running before each PST's work starts and to Complete when it ends. The output
        /// poller exits on Complete, and the progress method uses it to fold counts into the
        /// running total.
        /// </summary>
        private JobStatusEnum currentOutputPstCreationStatus;
        private IDictionary<string, PstGroup>? outputPstGroupsByFilePath;
        /// <summary>
        /// Completed-message total of the output PSTs already finished in the current
        /// CreateOutputPsts call. It lets progress keep counting upward across files.
        /// </summary>
        private int summaryPstMessagesCompleted;

        public PstWranglerRepository(
            IPstWrangler pstWrangler,
            IMessageBus messageBus)
        {
            this.pstWrangler = pstWrangler;
            this.messageBus = messageBus;

            // Installation status is captured here once and never re-queried.
            scanPstStatus = pstWrangler.ScanPstInstallationStatus;
            retrievePstFoldersProgressDefinitions = new ConcurrentDictionary<JobDefinitionId, RetrievePstFoldersProgressDefinition>();
            retrievePstFoldersProgressMonitors = new ConcurrentDictionary<JobDefinitionId, IRetrievePstFoldersProgressMonitor>();
            scanPstProgressDefinitions = new ConcurrentDictionary<JobDefinitionId, ScanPstProgressDefinition>();
            scanPstProgressMonitors = new ConcurrentDictionary<JobDefinitionId, IScanPstProgressMonitor>();
            retrievePstFoldersResults = new ConcurrentDictionary<JobDefinitionId, WranglerRetrievePstFoldersResult>();
            scanAndRepairPstsResults = new ConcurrentDictionary<JobDefinitionId, WranglerScanAndRepairPstsResult>();
            pstFoldersByFilePath = new ConcurrentDictionary<string, IList<IPstFolder>>();
        }

        /// <summary>
        /// Raised by the output poller with the cumulative number of messages written across all
        /// PSTs of the current output run.
        /// </summary>
        public event IPstWranglerRepository.PstWranglingProgressDelegate? PstWranglingProgress;

        /// <summary>
        /// Raised once per CreateOutputPsts call with the total message count computed before any
        /// file is written.
        /// </summary>
        public event IPstWranglerRepository.PstWranglingStartedDelegate? PstWranglingStarted;

        public override bool DeleteRequest(JobDefinitionId jobId)
        {
            // Checks scan results first and only falls back to retrieval results when the ID is
            // absent there. Returns false when neither dictionary holds the ID. Progress monitors
            // and definitions are not touched, because the pollers remove those themselves.
            return scanAndRepairPstsResults.ContainsKey(jobId) ?
                scanAndRepairPstsResults.Remove(jobId) :
                retrievePstFoldersResults.ContainsKey(jobId) && retrievePstFoldersResults.Remove(jobId);
        }

        public override IList<WranglerBaseJobDefinition> GetJobs()
        {
            // Snapshot of the jobs that currently have a progress definition: scan jobs first,
            // then retrieval jobs. A job disappears from this list once its poller removes the
            // definition, about five seconds after it finishes.
            var jobs = new List<WranglerBaseJobDefinition>();

            if (scanPstProgressDefinitions.Any())
            {
                jobs.AddRange(scanPstProgressDefinitions.Values);
            }

            if (retrievePstFoldersProgressDefinitions.Any())
            {
                jobs.AddRange(retrievePstFoldersProgressDefinitions.Values);
            }

            return jobs;
        }

        /// <summary>
        /// Creates one output PST for each syncgroup PST specified.
        /// </summary>
        /// <param name="psts">The syncgroup PSTs to output.</param>
        public async IAsyncEnumerable<FileGroup> CreateOutputPsts(IEnumerable<PstGroup> psts)
        {
            // Setup a new separate outputIds and CancelTokens container for each job.
            var jobId = new JobDefinitionId(Guid.NewGuid());
            // These fields are reset at the start of every call and shared with
            // CreateOutputPstAsync and the output poller. A duplicate PstGroup.File makes
            // Dictionary.Add throw an ArgumentException.
            outputPstGroupsByFilePath = new Dictionary<string, PstGroup>();
            currentOutputPstCreationStatus = JobStatusEnum.Running;
            summaryPstMessagesCompleted = 0;
            long totalMessagesToOutput = 0;

            foreach (PstGroup pst in psts)
            {
                outputPstGroupsByFilePath.Add(pst.File, pst);
                // Requires that pstFoldersByFilePath already hold pst.File; otherwise the indexer
                // throws KeyNotFoundException. For example, selected folders of 10 unfiltered
                // messages and one filtered folder showing 5 of its 40 messages add 10 + 5 = 15.
                totalMessagesToOutput += pstFoldersByFilePath[pst.File]
                    .Where(folder => pst.FolderIds.Contains(folder.EntryId))
                    .Sum(folder => folder.Filtered ? folder.FilteredMessageCount : folder.MessageCount);
            }

            // Put the outputs in a temp subfolder. Use a timestamp to ensure the folder name is unique by adding it as another subfolder.
            DirectoryPath tempOutputDir = DirectoryPath.TempPath().CombineDirectory([DateTime.Now.ToString("yyyyMMdd_HHmmss")]);
            // The directory is created up front, before any per-PST subfolders are combined
            // beneath it.
            tempOutputDir.EnsureExists();

            Log.Debug("PstWranglerRepository.CreateOutputPsts() started for job ID: {0}.", jobId);
            Log.Debug(m => m("Output Directory: {0}", tempOutputDir));

            // The worker looks the token up with CancelTokens[jobId], so it must be registered
            // before the first PST starts.
            CancelTokens.Add(jobId, new CancelToken());

            // Raised before any file is written, so a listener can size its progress against the
            // later cumulative progress counts.
            PstWranglingStarted?.Invoke((int)totalMessagesToOutput);

            // Handle this incrementally in case a lot of memory is used creating the next file to output.
            foreach (string pstFilePath in outputPstGroupsByFilePath.Keys)
            {
                PstGroup outputPst = outputPstGroupsByFilePath[pstFilePath];
                // The relative path is computed case-insensitively between the group's Path and
                // the PST's own directory. That relative part is recreated under the timestamped
                // folder, so outputs mirror the source layout.
                var relativeFilePath = PathUtils.GetRelativePath(outputPst.Path, FilePath.GetDirectory(outputPst.File).OriginalPath, StringComparison.OrdinalIgnoreCase);
                DirectoryPath outputDirForPst = tempOutputDir.CombineDirectory(relativeFilePath);
                outputDirForPst.EnsureExists();

                // The output keeps the source file name, which matches the OutputFileName that
                // CreateOutputPstAsync passes to the wrangler.
                var outputFilePath = outputDirForPst.ToFile(PathUtils.GetFileName(pstFilePath));

                FileGroup? nextFileGroup = null;

                // The creator is invoked first and runs synchronously up to its own await, setting
                // a fresh monitor and Running status. Only then does the poller start, so for the
                // second and later PSTs it cannot stop on the previous file's Complete status.
                await Task.WhenAll(CreateOutputPstAsync(jobId, pstFilePath, outputDirForPst), WaitForCreateOutputFilesComplete());

                // The group's directory is the timestamped root, not the per-PST subfolder, while
                // the file entry is the full path of the new PST.
                nextFileGroup = new FileGroup(
                    outputPst.Name,
                    new NativeDirectory(tempOutputDir.FullPath),
                    [new NativeFile(outputFilePath.FullPath)]);

                // Each FileGroup is yielded as soon as its file is written. The next PST is only
                // processed when the consumer asks for the next item.
                yield return nextFileGroup;
            }
        }

        /// <summary>
        /// Retrieves the results for a <see cref="RequestRetrievePstFolders" /> request.
        /// </summary>
        /// <param name="jobId">The ID of the job as returned from <see cref="RequestRetrievePstFolders" />.</param>
        /// <param name="folders">The folders retrieved from the PSTs.</param>
        /// <param name="statusText">A status string indicating the results of the request.</param>
        /// <returns>A flag specifying if the results were successfully retrieved. True indicates success.</returns>
        public bool GetPstFoldersRequestResult(JobDefinitionId jobId, out IEnumerable<WranglerPstFolder> folders, out string statusText)
        {
            // A null entry means the job was cancelled. It falls through to the failure branch, as
            // an unknown ID does.
            if (retrievePstFoldersResults.ContainsKey(jobId) && retrievePstFoldersResults[jobId] != null)
            {
                // The entry is left in place, so repeated calls return the same result until
                // DeleteRequest removes it.
                WranglerRetrievePstFoldersResult results = retrievePstFoldersResults[jobId]; 

                folders = results.Folders;
                bool success;

                if (!results.Success)
                {
                    success = false;
                    // Errors holds the CSV text built in CreateRetrievePstFoldersResult, placed on
                    // a new line after the job ID.
                    statusText = $"PST Folder results for request with job ID: {jobId} had errors:{Environment.NewLine}{results.Errors}";
                    Log.Warning(statusText);
                }
                else
                {
                    success = true;
                    statusText = "Success";
                }

                return success;
            }

            // On failure callers receive an empty list rather than null.
            folders = new List<WranglerPstFolder>();
            statusText = $"Could not get PST Folder results for request with job ID: {jobId}.";
            Log.Warning(statusText);
            return false;
        }

        /// <summary>
        /// Validates that a PST file exists, can be opened, and is in a scannable state.
        /// </summary>
        /// <param name="pstFilePath">The file path for the PST file to check.</param>
        /// <returns>The state of the PST file, with text describing it.</returns>
        public PstState GetPstState(string pstFilePath)
        {
            // Each call queries the wrangler afresh and does not use the folder cache.
            Data.Wrangler.API.Enums.PstStatus status = pstWrangler.GetPstStatus(pstFilePath).Status;
            string text = status switch
            {
                Data.Wrangler.API.Enums.PstStatus.Normal => $"The PST '{pstFilePath}' can be processed",
                Data.Wrangler.API.Enums.PstStatus.NoFileName => "No PST file name was provided",
                Data.Wrangler.API.Enums.PstStatus.NotFound => $"The PST '{pstFilePath}' does not exist",
                Data.Wrangler.API.Enums.PstStatus.InUse => $"The PST '{pstFilePath}' is locked by another application",
                Data.Wrangler.API.Enums.PstStatus.Corrupted => $"The PST '{pstFilePath}' is corrupted and cannot be processed",
                Data.Wrangler.API.Enums.PstStatus.Encrypted => $"The PST '{pstFilePath}' is encrypted and cannot be processed",
                _ => $"The status of the PST '{pstFilePath}' is unknown"
            };

            // The cast converts by numeric value, so the domain PstStatus must keep the same
            // underlying values as the API enum.
            return new PstState((Domain.DataWrangling.PstStatus)status, text);
        }

        /// <summary>
        /// Retrieves the results for a <see cref="RequestScanAndRepairPsts" /> request.
        /// </summary>
        /// <param name="jobId">The ID of the job as returned from <see cref="RequestScanAndRepairPsts" />.</param>
        /// <param name="results">The validation results about the scan repair results. Only valid if the returned boolean was true, false otherwise.</param>
        /// <param name="statusText">A status string indicating the overall results of the request.</param>
        /// <returns>A flag specifying if the results were successfully retrieved. True indicates success.</returns>
        public bool GetScanAndRepairRequestResult(JobDefinitionId jobId, out WranglerScanAndRepairPstsResult results, out string statusText)
        {
            // A cancelled scan stores null, so this test fails for it and the null entry stays
            // until DeleteRequest removes it.
            if (scanAndRepairPstsResults.ContainsKey(jobId) && scanAndRepairPstsResults[jobId] != null)
            {
                results = scanAndRepairPstsResults[jobId];

                bool success;
                if (!results.Success)
                {
                    success = false;
                    statusText = $"ScanPST results for request with job ID: {jobId} had errors:{Environment.NewLine}{results.Errors}";
                }
                else
                {
                    success = true;
                    statusText = "Success";
                }

                // The result is removed on the first read, so a second call with the same ID
                // returns false with the "Could not get" text.
                scanAndRepairPstsResults.Remove(jobId);

                return success;
            }

            // The out parameter is null on failure, so callers must check the return value before
            // using it.
            results = null;
            statusText = $"Could not get ScanPST results for request with job ID: {jobId}.";
            Log.Warning(statusText);
            return false;
        }

        /// <summary>
        /// Gets the state of the scan PST installation, and text suitable for display.
        /// </summary>
        /// <returns>The ScanPST installation state.</returns>
        public ScanPstInstallationState GetScanPstInstallationState()
        {
            // Any status outside the three named values yields empty display text.
            var displayText = scanPstStatus switch
            {
                ScanPstInstallationStatus.NotInstalled => "ScanPST is not installed",
                ScanPstInstallationStatus.OlderVersion => "ScanPST is installed, but does not support automation by Data Wrangler",
                ScanPstInstallationStatus.Installed => "ScanPST is installed and supports automation by Data Wrangler",
                _ => string.Empty,
            };

            // Converted by numeric value, like GetPstState, so both enums must keep matching
            // values.
            return new ScanPstInstallationState((Domain.DataWrangling.ScanPstInstallationStatus)scanPstStatus, displayText);
        }

        /// <summary>
        /// Requests to begin an asynchronous process to retrieve PST folders.
        /// Once the process has been started, <see cref="GetPstFoldersRequestResult" /> can be continually called to retrieve the results
        /// or Id of the job to get the progress.
        /// </summary>
        /// <param name="retrievePstFoldersConfig">The configuration to retrieve the folders for.</param>
        /// <returns>The ID of the started job.</returns>
        public JobDefinitionId RequestRetrievePstFolders(RetrievePstFoldersConfiguration retrievePstFoldersConfig)
        {
            var jobId = new JobDefinitionId(Guid.NewGuid());
            // The monitor and token are registered before the work starts, because the worker and
            // poller index both dictionaries by this ID.
            retrievePstFoldersProgressMonitors.Add(jobId, new RetrievePstFoldersProgressMonitor());
            CancelTokens.Add(jobId, new CancelToken());

            // DoRetrievePstFolders is async void. It returns at its first await, so this method
            // hands back the ID while retrieval continues in the background.
            DoRetrievePstFolders(retrievePstFoldersConfig, jobId);

            Log.Debug("PstWranglerRepository.RequestRetrievePstFolders() started for job ID: {0}.", jobId);

            return jobId;
        }

        /// <summary>
        /// Requests to begin an asynchronous process to scan and repair the specified PSTs.
        /// Once the process has been started, <see cref="GetScanAndRepairRequestResult"/> can be continually called to retrieve the results.
        /// </summary>
        /// <param name="scanAndRepairConfig">The PST scan and repair configuration.</param>
        /// <returns>The ID of the started job.</returns>
        public JobDefinitionId RequestScanAndRepairPsts(ScanAndRepairPstsConfiguration scanAndRepairConfig)
        {
            var jobId = new JobDefinitionId(Guid.NewGuid());
            // Registered before DoScanPsts for the same reason as in RequestRetrievePstFolders:
            // the worker indexes the monitor and token by jobId.
            scanPstProgressMonitors.Add(jobId, new ScanPstProgressMonitor());
            CancelTokens.Add(jobId, new CancelToken());

            // Returns at its first await, so the ID comes back while the scan continues in the
            // background.
            DoScanPsts(scanAndRepairConfig, jobId);
            Log.Debug("PstWranglerRepository.RequestScanAndRepairPsts() started for job ID: {0}.", jobId);

            return jobId;
        }

        public WranglerPstsValidationResult ValidateRequestedPsts(IList<string> pstFilePaths)
        {
            // Validation runs on a pool thread, but Wait blocks the caller until it ends, so the
            // method is synchronous as seen by the caller.
            var validateRequiredTask = Task<PstValidationResult>.Factory.StartNew(
                () => pstWrangler.ValidatePsts(pstFilePaths));

            validateRequiredTask.Wait();

            PstValidationResult result = validateRequiredTask.Result;

            // Only the three path lists from the validation data are passed on, while errors are
            // flattened to CSV text.
            return new WranglerPstsValidationResult(
                result.Success,
                result.Errors.GetErrorCsv(),
                result.Warnings,
                result.ValidationData.CorruptPstList,
                result.ValidationData.InUsePstList,
                result.ValidationData.ValidPstList);
        }

        /// <summary>
        /// Converts one API folder into the portal's folder record, keyed by the PST's file name
        /// and directory.
        /// </summary>
        private static WranglerPstFolder CreatePstFolderData(IPstFolder apiFolder, FilePath pstFilePath)
        {
            (long recursiveSize, int recursiveMessageCount) = apiFolder.RecursiveSizeAndMessageCount();
            var folder = new WranglerPstFolder(
                pstFilePath.FileName,
                pstFilePath.Directory.FullPath,
                apiFolder.Name,
                apiFolder.EntryId,
                apiFolder.ParentEntryId,
                apiFolder.FullFolderPath,
                apiFolder.HasChildren,
                apiFolder.Filtered,
                apiFolder.Depth,
                apiFolder.MessageCount,
                apiFolder.Size,
                recursiveMessageCount,
                recursiveSize);

            // Filtered counts and sizes are only filled for filtered folders; unfiltered folders
            // keep whatever defaults WranglerPstFolder assigns.
            if (apiFolder.Filtered)
            {
                folder.FilteredMessageCount = apiFolder.FilteredMessageCount;
                folder.FilteredSize = apiFolder.FilteredSize;
                (long recursiveFilteredSize, int recursiveFilteredMessageCount) = apiFolder.RecursiveFilteredSizeAndMessageCount();
                folder.RecursiveFilteredMessageCount = recursiveFilteredMessageCount;
                folder.RecursiveFilteredSize = recursiveFilteredSize;
            }

            return folder;
        }

        /// <summary>
        /// Copies the per-PST outcome of each ScanPST run into a ScanPstState keyed by PST path,
        /// next to the overall success, errors, warnings and scan counts.
        /// </summary>
        private static WranglerScanAndRepairPstsResult CreateScanAndRepairResult(RepairAndRevalidateResult apiResult)
        {
            var resultsByPst = new Dictionary<string, ScanPstState>();

            foreach (string pstPath in apiResult.ScanPstResults.Keys)
            {
                ScanPstResult scanResult = apiResult.ScanPstResults[pstPath];
                var scanPstResult = new ScanPstState(scanResult.BackupCompleted, scanResult.ScanFinished, scanResult.ValidPst, scanResult.ExitCode);
                resultsByPst.Add(pstPath, scanPstResult);
            }

            return new WranglerScanAndRepairPstsResult(
                apiResult.Success,
                apiResult.Errors.GetErrorCsv(),
                apiResult.Warnings,
                resultsByPst,
                apiResult.CompletedScanCount,
                apiResult.TotalScanCount);
        }

        /// <summary>
        /// Writes one debug entry for the summary, one for the path mapping and, only when there
        /// are warnings, one more for the warnings.
        /// </summary>
        private static void LogSameFromSameResult(SameFromSameCreateContainerResult result)
        {
            string logMessage = $"PstWranglerRepository.CreateOutputFilesAsync(). Success: {result.Success}. Cancelled: {result.Cancelled}. Created File Count: {result.CreatedFilesCount}.";

            if (result.CompletedInputFilePaths.Any())
            {
                // The list is joined with "'; '" so every path appears wrapped in single quotes.
                logMessage += $" Completed Input File Paths: '{string.Join("'; '", result.CompletedInputFilePaths)}'.";
            }

            Log.Debug(logMessage);

            var originalAndCreatedFilePathsSb = new StringBuilder();
            originalAndCreatedFilePathsSb.AppendLine("Original And Created File Paths:");

            foreach (string originalFilePath in result.OriginalAndCreatedFilePaths.Keys)
            {
                IList<string> paths = result.OriginalAndCreatedFilePaths[originalFilePath];
                // Picks "Path" for a single created file and "Paths" otherwise, including when the
                // list is empty.
                string s = paths.Count == 1 ? string.Empty : "s";
                originalAndCreatedFilePathsSb.AppendLine($"\tOriginal Path: '{originalFilePath}'. Created Path{s}: '{string.Join("'; '", paths)}'.");
            }

            Log.Debug(originalAndCreatedFilePathsSb.ToString());

            if (result.AnyWarnings)
            {
                var warningsSb = new StringBuilder();
                warningsSb.AppendLine("Warnings:");

                foreach (string warning in result.Warnings)
                {
                    warningsSb.AppendLine($"\t{warning}");
                }

                Log.Debug(warningsSb.ToString());
            }

            Log.Debug(m => m("Errors:{0}{1}", Environment.NewLine, result.Errors.GetErrorCsv()), result.AnyErrors);
        }

        /// <summary>
        /// Logs each ScanPST log file and then decides whether to delete it.
        /// </summary>
        private void CleanUpScanPstLogFiles(RepairAndRevalidateResult repairResult)
        {
            IDictionary<string, ScanPstResult> scanPstResults = repairResult.ScanPstResults;
            foreach (string pstFilePath in scanPstResults.Keys)
            {
                ScanPstResult scanPstResult = scanPstResults[pstFilePath];
                // Both the path and the extension are lowercased, so the Replace below matches
                // regardless of the original casing. The log path is therefore always all
                // lowercase.
                string pstFileExtension = new FilePath(pstFilePath).Extension.ToLowerInvariant();
                // Replace swaps every occurrence of the lowercased extension text in the
                // lowercased path for ".log", not only the trailing one.
                var logFilePath = pstFilePath.ToLowerInvariant().Replace(pstFileExtension, ".log");
                string logData = pstWrangler.GetScanPstLogFileData(logFilePath, scanPstResult.LogFileEncoding);
                // Log contents are only written to the debug log for scans that were not
                // cancelled.
                if (!scanPstResult.Cancelled)
                {
                    Log.Debug($"ScanPST log file for '{pstFilePath}':{Environment.NewLine}{logData}");
                }

                // Logs are kept on disk only for scans that finished without cancellation and left
                // the PST invalid. Valid or cancelled PSTs have their log deleted.
                if (!scanPstResult.ValidPst && !scanPstResult.Cancelled)
                {
                    continue;
                }

                bool deleted = pstWrangler.DeleteScanPstLogFile(logFilePath);
                if (deleted)
                {
                    Log.Info("Successfully deleted the ScanPST log file '{0}'.", logFilePath);
                }
                else
                {
                    Log.Warning("The ScanPST log file '{0}' could not be deleted.", logFilePath);
                }
            }
        }

        /// <summary>
        /// Builds output options for one PST from its selected cached folders and runs the
        /// wrangler's copy on a pool thread. It drives the shared status and monitor fields read by
        /// WaitForCreateOutputFilesComplete.
        /// </summary>
        private async Task CreateOutputPstAsync(JobDefinitionId jobId, string pstFilePath, DirectoryPath outputDirectory)
        {
            IReadOnlyCollection<string> outputFolderIds = outputPstGroupsByFilePath[pstFilePath].FolderIds;

            // Only cached folders whose EntryId is in the group's FolderIds are copied; IDs with
            // no cached folder are ignored.
            List<IPstFolder> folders = pstFoldersByFilePath[pstFilePath].Where(f => outputFolderIds.Contains(f.EntryId)).ToList();

            // The whole output is marked filtered if any one selected folder is filtered.
            var filtered = folders.Any(f => f.Filtered);

            string outputFileName = Path.GetFileNameWithoutExtension(pstFilePath);

            var outputOption = new OutputOptions(
                pstFilePath,
                outputDirectory.FullPath,
                PstWranglingOutputTypes.Pst) { OutputFileName = outputFileName, Filtered = filtered, DestinationMailboxName = outputFileName };

            foreach (IPstFolder folder in folders)
            {
                outputOption.SelectedFolders.Add(folder);
            }

            // Both fields are set before the await, so a poller started after this call sees this
            // PST's new monitor and Running status.
            currentOutputPstCreationStatus = JobStatusEnum.Running;
            createOutputPstProgressMonitor = new CreateOutputPstProgressMonitor();

            await Task.Run(() =>
            {
                SameFromSameCreateContainerResult result = pstWrangler.CreateOnePstFromOnePst(
                    outputOption,
                    0,
                    CancelTokens[jobId],
                    createOutputPstProgressMonitor);

                LogSameFromSameResult(result);
            });

            // Reached only after the copy and its logging end, and the poller stops once it sees
            // this value. If the copy throws, this line is not reached.
            currentOutputPstCreationStatus = JobStatusEnum.Complete;
        }

        /// <summary>
        /// Merges the per-PST retrieval results into one: success only if every item succeeded,
        /// with errors joined line by line, warnings concatenated and all folders converted.
        /// </summary>
        private WranglerRetrievePstFoldersResult CreateRetrievePstFoldersResult(IEnumerable<GetFoldersAsListResult> apiResultList)
        {
            var allSuccess = true;
            var isFirstErrorChecked = true;
            var errors = new StringBuilder();
            var warnings = new List<string>();
            var retrievedFolders = new List<WranglerPstFolder>();

            foreach (GetFoldersAsListResult getFoldersResult in apiResultList)
            {
                // The &= keeps allSuccess false once any item has failed. An empty list yields
                // true with no folders.
                allSuccess &= getFoldersResult.Success;
                if (getFoldersResult.AnyErrors)
                {
                    // true is passed only for the first result in the list, whether or not that
                    // first result had errors.
                    string errList = getFoldersResult.Errors.GetErrorCsv(isFirstErrorChecked);
                    errors.AppendLine(errList);
                }

                if (isFirstErrorChecked)
                {
                    isFirstErrorChecked = false;
                }

                if (getFoldersResult.AnyWarnings)
                {
                    warnings.AddRange(getFoldersResult.Warnings);
                }

                // Results without a folder list add nothing to the cache or the returned folders,
                // though their errors and warnings are still kept.
                if (getFoldersResult.FoldersAsList != null)
                {
                    if (!pstFoldersByFilePath.ContainsKey(getFoldersResult.InputFilePath))
                    {
                        // Both branches store the new list, so a later retrieval of the same path
                        // replaces the earlier cached folders.
                        pstFoldersByFilePath[getFoldersResult.InputFilePath] = getFoldersResult.FoldersAsList;
                    }
                    else
                    {
                        pstFoldersByFilePath[getFoldersResult.InputFilePath] = getFoldersResult.FoldersAsList;
                    }
                    var inputFile = new FilePath(getFoldersResult.InputFilePath);
                    // Each converted folder carries the file name and directory of the PST it came
                    // from.
                    retrievedFolders.AddRange(getFoldersResult.FoldersAsList.Select(apiFolder => CreatePstFolderData(apiFolder, inputFile)));
                }
            }

            return new WranglerRetrievePstFoldersResult(allSuccess, errors.ToString(), warnings, retrievedFolders);
        }

        /// <summary>
        /// Starts the worker and poller together. Errors are not returned to
        /// RequestRetrievePstFolders, since that method does not await this one.
        /// </summary>
        private async void DoRetrievePstFolders(RetrievePstFoldersConfiguration retrievePstFoldersConfig, JobDefinitionId jobId)
        {
            await Task.WhenAll(
                RetrievePstFoldersAsync(retrievePstFoldersConfig, jobId),
                WaitForRetrievePstFoldersComplete(jobId));
        }

        private async void DoScanPsts(ScanAndRepairPstsConfiguration scanAndRepairConfig, JobDefinitionId jobId)
        {
            // Builds the validation input that RepairAndRevalidatePsts expects from the configured
            // paths.
            IPstValidationData validationData = new PstValidationData();
            foreach (string pstPath in scanAndRepairConfig.PstFilePaths)
            {
                // Considering all files as having issues for now.
                validationData.AddCorruptPst(pstPath);
            }

            // Runs the repair worker alongside its poller. The poller only finishes after the
            // worker has stored a result.
            await Task.WhenAll(
                ScanPstsAsync(jobId, validationData, scanAndRepairConfig.CreateBackups, scanAndRepairConfig.RequestedThreads),
                WaitForScanPstsComplete(jobId));
        }

        private async Task RetrievePstFoldersAsync(RetrievePstFoldersConfiguration retrievePstFoldersConfig, JobDefinitionId jobId)
        {
            IMessageFilterCollection? filterCollection = null;
            // The sent-date filter is applied only when both dates are given. With one or neither,
            // null is passed and no message filter is used.
            if (retrievePstFoldersConfig.FilterStartDate != null && retrievePstFoldersConfig.FilterEndDate != null)
            {
                var sentDateFilter = new DateSentFilter("Sent Date")
                {
                    StartDate = retrievePstFoldersConfig.FilterStartDate,
                    EndDate = retrievePstFoldersConfig.FilterEndDate,
                    UseTimeValues = false,
                    UseUtc = true
                };

                filterCollection = new MessageFilterCollection();
                filterCollection.AddAFilter(sentDateFilter);
            }
            
            await Task.Run(() =>
            {
                // Blocking call, which is why it runs inside Task.Run. The token and monitor must
                // already be registered under jobId.
                IList<GetFoldersAsListResult> apiResultList = pstWrangler.GetFoldersAsLists(
                    retrievePstFoldersConfig.PstFilePaths,
                    filterCollection,
                    CancelTokens[jobId],
                    retrievePstFoldersProgressMonitors[jobId]);

                // A cancellation of any single PST discards the results of the entire job.
                if (apiResultList.Any(r => r.Cancelled))
                {
                    // The result and cache dictionaries are concurrent dictionaries, because they
                    // are written from pool threads while the pollers read them.
                    retrievePstFoldersResults.Add(jobId, null);
                }
                else
                {
                    WranglerRetrievePstFoldersResult folders = CreateRetrievePstFoldersResult(apiResultList);
                    // Storing the result is what lets SetRetrievePstFoldersProgressFromMonitor
                    // report Complete and end the poller.
                    retrievePstFoldersResults.Add(jobId, folders);
                }
            });
        }

        private async Task ScanPstsAsync(JobDefinitionId jobId, IPstValidationData validationData, bool createBackups, uint requestedThreads)
        {
            await Task.Run(() =>
            {
                // Every configured PST was added as corrupt in DoScanPsts, so each one is scanned.
                RepairAndRevalidateResult repairResult = pstWrangler.RepairAndRevalidatePsts(
                    validationData,
                    createBackups,
                    requestedThreads,
                    CancelTokens[jobId],
                    scanPstProgressMonitors[jobId]);

                if (repairResult.Cancelled)
                {
                    // On cancellation the log files are cleaned up before the null result is
                    // stored. Cancelled scans always have their logs deleted.
                    CleanUpScanPstLogFiles(repairResult);
                    scanAndRepairPstsResults.Add(jobId, null);
                }
                else
                {
                    WranglerScanAndRepairPstsResult results = CreateScanAndRepairResult(repairResult);
                    // The result is stored before cleanup, so the poller may finish and a caller
                    // may read it while log files are still being processed.
                    scanAndRepairPstsResults.Add(jobId, results);
                    CleanUpScanPstLogFiles(repairResult);
                }
            });
        }

        /// <summary>
        /// Reports the messages completed in the current PST plus all earlier ones, e.g. 100 done
        /// in the first PST and 30 so far in the second gives 130.
        /// </summary>
        private void SetCreateOutputPstsProgressFromMonitor()
        {
            int currentPstMessageCount = createOutputPstProgressMonitor.CompletedMessages;
            int resultCount = currentPstMessageCount + summaryPstMessagesCompleted;
            PstWranglingProgress?.Invoke(resultCount);

            // Counts are folded into the running total only once the current PST has completed, so
            // in-progress counts are never added twice.
            if (currentOutputPstCreationStatus != JobStatusEnum.Complete)
            {
                return;
            }

            // Assumes CompletedMessages is final at this point, so the next PST's progress starts
            // on top of it.
            summaryPstMessagesCompleted += currentPstMessageCount;
        }

        /// <summary>
        /// Returns null until the monitor has progress, and the poller keeps waiting in that case.
        /// Otherwise it publishes a fresh definition and stores it for GetJobs.
        /// </summary>
        private RetrievePstFoldersProgressDefinition? SetRetrievePstFoldersProgressFromMonitor(JobDefinitionId jobId, IRetrievePstFoldersProgressMonitor progressMonitor)
        {
            RetrievePstFoldersProgress progress = progressMonitor.Progress;
            if (progress == null)
            {
                return null;
            }

            JobStatusEnum resultStatus = JobStatusEnum.Running;
            // Finished only when the monitor reports all work done and the worker has stored a
            // result, null included. That way callers can already read the result once Complete is
            // published.
            if (progress.AllWorkCompleted && retrievePstFoldersResults.ContainsKey(jobId))
            {
                // A single cancelled file marks the whole job Cancelled.
                resultStatus = progress.ProgressDetails.Any(d => d.FileCancelled) ? JobStatusEnum.Cancelled : JobStatusEnum.Complete;
            }

            var definition = new RetrievePstFoldersProgressDefinition
            {
                Id = jobId,
                Status = resultStatus,
                ElapsedTime = progress.ElapsedTime,
                CompletedFiles = progress.CompletedFiles,
                TotalFiles = progress.TotalFiles,
                TotalFoldersCount = progress.TotalFoldersCount,
                TotalFoldersSize = progress.TotalFoldersSize,
                ProgressDetails = progress.ProgressDetails,
            };

            // Insert or replace, so the dictionary always holds the latest snapshot of this job.
            if (!retrievePstFoldersProgressDefinitions.ContainsKey(jobId))
            {
                retrievePstFoldersProgressDefinitions.Add(jobId, definition);
            }
            else
            {
                retrievePstFoldersProgressDefinitions[jobId] = definition;
            }

            // Published on every poll, whether or not the status changed.
            messageBus.SendMessage(new RetrievePstFoldersJobProgress(definition));

            return definition;
        }

        /// <summary>
        /// Same pattern as the retrieval variant, with completion decided by the per-PST scan
        /// details.
        /// </summary>
        private ScanPstProgressDefinition? SetScanPstProgressFromMonitor(JobDefinitionId jobId, IScanPstProgressMonitor progressMonitor)
        {
            ScanPstProgress progress = progressMonitor.Progress;
            if (progress == null)
            {
                return null;
            }

            JobStatusEnum resultStatus = JobStatusEnum.Running;
            // All returns true for empty ProgressDetails, so with no detail entries only the
            // stored result decides completion.
            if (progress.ProgressDetails.All(d => d.ScanCompleted) && scanAndRepairPstsResults.ContainsKey(jobId))
            {
                resultStatus = progress.ProgressDetails.Any(d => d.ScanCancelled) ? JobStatusEnum.Cancelled : JobStatusEnum.Complete;
            }

            var definition = new ScanPstProgressDefinition
            {
                Id = jobId,
                Status = resultStatus,
                ElapsedTime = progress.ElapsedTime,
                FilesCompleted = progress.FilesCompleted,
                FilesRepaired = progress.FilesRepaired,
                ProgressDetails = progress.ProgressDetails
            };

            if (!scanPstProgressDefinitions.ContainsKey(jobId))
            {
                scanPstProgressDefinitions.Add(jobId, definition);
            }
            else
            {
                scanPstProgressDefinitions[jobId] = definition;
            }

            messageBus.SendMessage(new ScanPstJobProgress(definition));

            return definition;
        }

        /// <summary>
        /// Polls every 50 ms until the first monitor exists, then every 1000 ms, reporting progress
        /// until the current PST's status is Complete.
        /// </summary>
        private async Task WaitForCreateOutputFilesComplete()
        {
            var delay = 50;
            var finishedCreating = false;

            do
            {
                if (createOutputPstProgressMonitor != null)
                {
                    // At least one progress event is raised per poll once a monitor exists,
                    // including the final poll that sees Complete.
                    SetCreateOutputPstsProgressFromMonitor();

                    finishedCreating = currentOutputPstCreationStatus == JobStatusEnum.Complete;
                    delay = 1000;
                }

                await Task.Delay(delay);
            } while (!finishedCreating);

            Log.Debug("PstWranglerRepository().WaitForCreateOutputFilesComplete(). finishedCreating == true");
        }

        private async Task WaitForRetrievePstFoldersComplete(JobDefinitionId jobId)
        {
            var delay = 50;
            var finishedRetrieval = false;

            do
            {
                // A missing monitor keeps the 50 ms delay and retries. Once found, polling drops
                // to every 250 ms.
                if (retrievePstFoldersProgressMonitors.TryGetValue(jobId, out IRetrievePstFoldersProgressMonitor? progressMonitor))
                {
                    RetrievePstFoldersProgressDefinition? progressDefinition = SetRetrievePstFoldersProgressFromMonitor(jobId, progressMonitor);

                    // The loop ends only on Complete or Cancelled; a stalled job with Running
                    // status keeps it polling.
                    finishedRetrieval = (progressDefinition != null && (progressDefinition.Status == JobStatusEnum.Complete || progressDefinition.Status == JobStatusEnum.Cancelled));
                    delay = 250;
                }

                await Task.Delay(delay);
            } while (!finishedRetrieval);

            Log.Debug("PstWranglerRepository().WaitForRetrievePstFoldersComplete(). finishedScanning == true");

            // One more check to try and make sure results from the other tasks are set.
            for (int x = 0; x < 5; x++)
            {
                // Republishes the final state five times, 250 ms apart, so subscribers that missed
                // the finishing message still get it.
                if (retrievePstFoldersProgressMonitors.TryGetValue(jobId, out IRetrievePstFoldersProgressMonitor? progressMonitor))
                {
                    SetRetrievePstFoldersProgressFromMonitor(jobId, progressMonitor);
                }
                await Task.Delay(250);
            }
            // After this wait the job's monitor and definition are removed and it vanishes from
            // GetJobs. Its result stays until it is read or deleted.
            await Task.Delay(5000);

            retrievePstFoldersProgressMonitors.Remove(jobId);
            retrievePstFoldersProgressDefinitions.Remove(jobId);
        }

        /// <summary>
        /// Same lifecycle as WaitForRetrievePstFoldersComplete, but polling every 2000 ms once the
        /// monitor is found.
        /// </summary>
        private async Task WaitForScanPstsComplete(JobDefinitionId jobId)
        {
            var delay = 50;
            var finishedScanning = false;

            do
            {
                if (scanPstProgressMonitors.TryGetValue(jobId, out IScanPstProgressMonitor? progressMonitor))
                {
                    ScanPstProgressDefinition? progressDefinition = SetScanPstProgressFromMonitor(jobId, progressMonitor);

                    finishedScanning = (progressDefinition != null && (progressDefinition.Status == JobStatusEnum.Complete || progressDefinition.Status == JobStatusEnum.Cancelled));
                    delay = 2000;
                }

                await Task.Delay(delay);
            } while (!finishedScanning);

            Log.Debug("PstWranglerRepository().WaitForScanPstsComplete(). finishedScanning == true");

            // One more check to try and make sure results from the other tasks are set.
            for (int x = 0; x < 5; x++)
            {
                // These five republishes run back to back with no delay between them, unlike the
                // retrieval variant.
                if (scanPstProgressMonitors.TryGetValue(jobId, out IScanPstProgressMonitor? progressMonitor))
                {
                    SetScanPstProgressFromMonitor(jobId, progressMonitor);
                }
            }

            // Give the above messages time to be handled.
            await Task.Delay(5000);

            // Only monitor and definition are removed here. The stored result is removed by
            // GetScanAndRepairRequestResult or DeleteRequest.
            scanPstProgressMonitors.Remove(jobId);
            scanPstProgressDefinitions.Remove(jobId);
        }
    }
}
