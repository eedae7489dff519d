/*
 * Validates Outlook PST files with Aspose.Email, lists their folders with message counts, sizes
 * and filter matches, runs scanpst.exe scans with or without repair, and checks output options
 * before handing them to PST or zip creators from a small dependency-injection container. The
 * constructor loads the Aspose licenses from an embedded resource and locates scanpst.exe,
 * recording the outcome in ScanPstInstallationStatus. Folder listing and scanning each start a set
 * number of worker tasks. The workers take paths from a shared list and write into a shared
 * results collection, with Monitor locks on those instance fields guarding both. The public method
 * waits for every worker and then returns that collection. Each call replaces this state in
 * instance fields at its start, so overlapping calls of the same kind on one instance share and
 * overwrite it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Data.Wrangler.API.Common;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.DataObjects;
using Data.Wrangler.API.Interfaces.MessageFilters;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Interfaces.Options;
using Data.Wrangler.API.Interfaces.Tools;
using Data.Wrangler.API.Options;
using Data.Wrangler.API.Results;
using Data.Wrangler.API.Status;
using Data.Wrangler.API.Tools;
using VELMELIA.Logging;
using Microsoft.Extensions.DependencyInjection;
using IPstWrangler = Data.Wrangler.API.Interfaces.IPstWrangler;

namespace Data.Wrangler.API
{
    /// <inheritdoc cref="IPstWrangler" />
    public class PstWrangler : IPstWrangler
    {
        /// <summary>
        /// Office version whose scanpst.exe counts as Installed; SetScanPstInstallationPath records
        /// a copy of any other version as OlderVersion, and the scan methods then refuse to start.
        /// </summary>
        private const int    CommandLineVersion      = 16;
        /// <summary>
        /// Milliseconds that one Monitor.TryEnter attempt waits. Every lock loop in this class
        /// retries until it gets its lock, so this bounds a single attempt, not the total time a
        /// thread can wait.
        /// </summary>
        private const int    LockTimeout             = 500;
        /// <summary>
        /// Messages requested per GetContents call when summing a folder; a folder of 1,201
        /// messages is read in three requests starting at 0, 500 and 1000.
        /// </summary>
        private const int    MessageWalkingChunkSize = 500;
        /// <summary>
        /// Inserted as {0} of ScanPstLocationTemplate for the second candidate of each version,
        /// giving Microsoft Office\Root\Office16\scanpst.exe instead of Microsoft
        /// Office\Office16\scanpst.exe.
        /// </summary>
        private const string RootSubDirectory        = "\\Root";
        /// <summary>
        /// Path relative to a Program Files root: {0} is empty or RootSubDirectory and {1} is the
        /// version number, so version 15 with an empty {0} gives Microsoft
        /// Office\Office15\scanpst.exe.
        /// </summary>
        private const string ScanPstLocationTemplate = "Microsoft Office{0}\\Office{1}\\scanpst.exe";

        /// <summary>
        /// Tried in this order and the search stops at the first version found, so an older copy is
        /// picked only when no version 16 copy exists in either Program Files root.
        /// </summary>
        private static readonly int[] OfficeVersions = { 16, 15, 14, 12 };

        /// <summary>
        /// Both the 64-bit and the 32-bit Program Files roots are searched for each version, the
        /// 64-bit one first.
        /// </summary>
        private static readonly string[] ProgramFileLocations =
        {
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
        };

        /// <summary>
        /// Runner resolved once in the constructor and reused by every scan call; the scan methods
        /// set its token, monitor and scan status before starting workers, and
        /// SetScanPstInstallationPath writes the found path into it.
        /// </summary>
        private readonly IScanPstRunner                      _scanPstRunner;
        /// <summary>
        /// Task id mapped to the PST path that task is reading during folder listing.
        /// AcquirePstForFolderRetrieval skips paths already present and
        /// FinishGetFoldersTaskProcessing removes the entry; the dictionary is also the lock object
        /// for itself.
        /// </summary>
        private IDictionary<int, string>                     _filesInProcess;
        /// <summary>
        /// Filters for the current listing; null means no filtering, and each PstFolder's Filtered
        /// flag is simply whether this is non-null.
        /// </summary>
        private IMessageFilterCollection                     _filters;
        /// <summary>
        /// Validated paths still waiting to be read by listing workers; workers remove entries as
        /// they take them, under a lock on this list.
        /// </summary>
        private IList<string>                                _getFoldersInput;
        /// <summary>
        /// Monitor for the current listing; when null, UpdateGetFoldersStatus only writes debug
        /// lines and stores nothing in the status.
        /// </summary>
        private IGetFoldersMonitor                           _getFoldersMonitor;
        /// <summary>
        /// Results of the current listing, holding the per-file validation failures and every
        /// worker result; this list object is what GetFoldersAsLists returns.
        /// </summary>
        private IList<GetFoldersAsListResult>                _getFoldersResults;
        /// <summary>
        /// Combined progress of the current listing, with each PST's details stored under its guid;
        /// it is locked before the monitor is called.
        /// </summary>
        private GetFoldersStatus                             _getFoldersStatus;
        /// <summary>
        /// Paths still waiting to be scanned in the current batch; workers take them from the front
        /// under a lock on this list.
        /// </summary>
        private IList<string>                                _pstsToScan;
        /// <summary>
        /// Scan results of the current batch keyed by path, filled by workers under a lock and
        /// returned when no worker throws.
        /// </summary>
        private IDictionary<string, ScanPstResult>           _scanResultsByFilePath;

        /// <summary>
        /// Thread counts start at 1 until a listing or scan sets them. The runner has to be
        /// resolved before SetScanPstInstallationPath runs, because that method writes the found
        /// path into it.
        /// </summary>
        public PstWrangler()
        {
            GetFoldersThreadCount = 1;
            ScanPstThreadCount = 1;
            _scanPstRunner = GetScanPstRunner();
            InitializeAsposeLicenses();
            SetScanPstInstallationPath();
        }

        #region Implementation of IPstWrangler

        /// <inheritdoc cref="IPstWrangler.GetFoldersThreadCount" />
        public int GetFoldersThreadCount { get; private set; }

        /// <inheritdoc cref="IPstWrangler.ScanPstInstallationStatus" />
        public ScanPstInstallationStatus ScanPstInstallationStatus { get; private set; }

        /// <inheritdoc cref="IPstWrangler.ScanPstThreadCount" />
        public int ScanPstThreadCount { get; private set; }

        /// <inheritdoc cref="IPstWrangler.CreateMultiplePstsFromMultiplePsts(IList{IOutputOptions}, int, ICancelToken, ICreatorMonitor)" />
        public SameFromSameCreateContainerResult CreateMultiplePstsFromMultiplePsts(IList<IOutputOptions> outputOptionsList,
                                                                                    int splitSize,
                                                                                    ICancelToken cancelToken = null,
                                                                                    ICreatorMonitor progressMonitor = null)
        {
            // Validation errors and, later, the creator's output both go into this one object,
            // which is what the caller gets back.
            var result = new SameFromSameCreateContainerResult();
            var error  = false;
            string methodName = $"{ nameof(CreateMultiplePstsFromMultiplePsts) }";
            Log.Info($"Starting {nameof(PstWrangler)}.{methodName}().");
            Log.Info("Parameters:");
            // Every entry is validated rather than stopping at the first bad one, so result
            // collects an error for each invalid entry before the method gives up.
            foreach (var outputOptions in outputOptionsList)
            {
                
                // VerifyOutputOptionsValues calls GetPstStatus, so this loop opens and walks every
                // input PST once before any creation starts.
                if (VerifyOutputOptionsValues(outputOptions,
                                              result,
                                              methodName))
                {
                    Log.Info(
                        $@"{nameof(IOutputOptions.InputFilePath)}: '{outputOptions.InputFilePath}'; {nameof(IOutputOptions.OutputFilePath)}: '{outputOptions.OutputFilePath
                        }'; {nameof(OutputOptions.SelectedFolders)}: {GetSelectedFolderNames(outputOptions.SelectedFolders)}.");
                    Log.Info($"{nameof(IOutputOptions.Filtered)}: {outputOptionsList[0].Filtered
                    }; {nameof(splitSize)}: {splitSize
                    }.");
                }
                else
                {
                    error = true;
                }
            }

            // A single invalid entry cancels the whole batch; result then carries only validation
            // errors and no creator is built.
            if (error)
            {
                return result;
            }

            // GetPstCreator builds a new service provider on each call, so every request works
            // with its own creator instance.
            var creator = GetPstCreator();
            // The creator is given result and fills it in place; the same object is returned, so
            // its contents come entirely from the validation above and the creator.
            creator.CreateMultiplePstsFromMultiplePsts(outputOptionsList, result, splitSize, cancelToken, progressMonitor);
            return result;
        }

        /// <inheritdoc cref="IPstWrangler.CreateMultipleZipsFromMultiplePsts(IList{IOutputOptions}, int, ICancelToken, ICreatorMonitor)" />
        public SameFromSameCreateContainerResult CreateMultipleZipsFromMultiplePsts(IList<IOutputOptions> outputOptionsList,
                                                                                    int                   splitSize,
                                                                                    ICancelToken          cancelToken = null,
                                                                                    ICreatorMonitor       progressMonitor = null)
        {
            var result = new SameFromSameCreateContainerResult();
            var error  = false;
            string methodName = $"{ nameof(CreateMultipleZipsFromMultiplePsts) }";
            Log.Info($"Starting {nameof(PstWrangler)}.{methodName}().");
            Log.Info("Parameters:");
            // Same all-entries validation as the PST variant; only the kind of creator that does
            // the work differs.
            foreach (var outputOptions in outputOptionsList)
            {
                
                if (VerifyOutputOptionsValues(outputOptions,
                                              result,
                                              methodName))
                {
                    Log.Info(
                        $@"{nameof(IOutputOptions.InputFilePath)}: '{outputOptions.InputFilePath}'; {nameof(IOutputOptions.OutputFilePath)}: '{outputOptions.OutputFilePath
                        }'; {nameof(OutputOptions.SelectedFolders)}: {GetSelectedFolderNames(outputOptions.SelectedFolders)}.");
                    Log.Info($"{nameof(IOutputOptions.Filtered)}: {outputOptionsList[0].Filtered
                    }; {nameof(splitSize)}: {splitSize
                    }.");
                }
                else
                {
                    error = true;
                }
            }

            if (error)
            {
                return result;
            }

            // Resolved from a freshly built provider, like the PST creator, so no zip creator is
            // shared between calls.
            var creator = GetZipCreator();
            creator.CreateMultipleZipsFromMultiplePsts(outputOptionsList, result, splitSize, cancelToken, progressMonitor);
            return result;
        }

        /// <inheritdoc cref="IPstWrangler.CreateOnePstFromMultiplePsts(IList{IOutputOptions}, int, ICancelToken, ICreatorMonitor)" />
        public OneFromManyCreatePstResult CreateOnePstFromMultiplePsts(IList<IOutputOptions> outputOptionsList,
                                                                       int                   splitSize,
                                                                       ICancelToken    cancelToken = null,
                                                                       ICreatorMonitor progressMonitor = null)
        {
            var result = new OneFromManyCreatePstResult();
            var error  = false;
            string methodName = $"{ nameof(CreateOnePstFromMultiplePsts) }";
            Log.Info($"Starting {nameof(PstWrangler)}.{methodName}().");
            Log.Info("Parameters:");
            // Each input is checked on its own; the output settings are logged only once all
            // inputs pass, and they are taken from the first entry.
            foreach (var outputOptions in outputOptionsList)
            {
                
                if (VerifyOutputOptionsValues(outputOptions,
                                              result,
                                              methodName))
                {
                    Log.Info(
                        $@"InputFilePaths '{outputOptions.InputFilePath}'; {nameof(OutputOptions.SelectedFolders)}: {GetSelectedFolderNames(outputOptions.SelectedFolders)}.");
                }
                else
                {
                    error = true;
                }
            }

            if (error)
            {
                return result;
            }

            // OutputFilePath and Filtered are logged from entry 0 only, after every entry has been
            // validated.
            Log.Info($"{nameof(IOutputOptions.OutputFilePath)}: '{outputOptionsList[0].OutputFilePath
            }'; {nameof(IOutputOptions.Filtered)}: {outputOptionsList[0].Filtered
            }; {nameof(splitSize)}: {splitSize
            }.");

            var creator = GetPstCreator();
            // The whole options list goes to the creator together with result, which it fills in
            // place.
            creator.CreateOnePstFromMultiplePsts(outputOptionsList, result, splitSize, cancelToken, progressMonitor);
            return result;
        }

        /// <inheritdoc cref="IPstWrangler.CreateOnePstFromOnePst(IOutputOptions, int, ICancelToken, ICreatorMonitor)" />
        public SameFromSameCreateContainerResult CreateOnePstFromOnePst(IOutputOptions    outputOptions,
                                                                        int               splitSize,
                                                                        ICancelToken      cancelToken = null,
                                                                        ICreatorMonitor   progressMonitor = null)
        {
            var result = new SameFromSameCreateContainerResult();

            string methodName = $"{ nameof(CreateOnePstFromOnePst) }";

            Log.Info($"Starting {nameof(PstWrangler)}.{methodName}().");
            // On failure VerifyOutputOptionsValues has already added the error and set Success to
            // false on result, so it is returned without a creator being built.
            if (VerifyOutputOptionsValues(outputOptions,
                                              result,
                                              methodName))
            {
                Log.Info(
                    $@"Parameters: {nameof(IOutputOptions.InputFilePath)}: '{outputOptions.InputFilePath
                    }'; {nameof(IOutputOptions.OutputFilePath)}: '{outputOptions.OutputFilePath
                    }'; {nameof(splitSize)}: {splitSize
                    }; {nameof(OutputOptions.SelectedFolders)}: {GetSelectedFolderNames(outputOptions.SelectedFolders)
                    }; {nameof(IOutputOptions.Filtered)}: {outputOptions.Filtered
                    }.");
            }
            else
            {
                return result;
            }

            // Only reached after the single options entry passed every check, including opening
            // the input PST as Normal.
            var creator = GetPstCreator();
            creator.CreateOnePstFromOnePst(outputOptions, result, splitSize, cancelToken, progressMonitor);
            return result;
        }

        /// <inheritdoc cref="IPstWrangler.CreateOneZipFromOnePst(IOutputOptions, int, ICancelToken, ICreatorMonitor)" />
        public SameFromSameCreateContainerResult CreateOneZipFromOnePst(IOutputOptions outputOptions,
                                                                        int                   splitSize,
                                                                        ICancelToken          cancelToken = null,
                                                                        ICreatorMonitor       progressMonitor = null)
        {
            var result = new SameFromSameCreateContainerResult();

            string methodName = $"{ nameof(CreateOneZipFromOnePst) }";

            Log.Info($"Starting {nameof(PstWrangler)}.{methodName}().");
            // Validation works as in CreateOnePstFromOnePst; a failure returns the result already
            // filled by VerifyOutputOptionsValues.
            if (VerifyOutputOptionsValues(outputOptions,
                                              result,
                                              methodName))
            {
                Log.Info(
                    $@"Parameters: {nameof(IOutputOptions.InputFilePath)}: '{outputOptions.InputFilePath
                    }'; {nameof(IOutputOptions.OutputFilePath)}: '{outputOptions.OutputFilePath
                    }'; {nameof(splitSize)}: {splitSize
                    }; {nameof(OutputOptions.SelectedFolders)}: {GetSelectedFolderNames(outputOptions.SelectedFolders)
                    }; {nameof(IOutputOptions.Filtered)}: {outputOptions.Filtered
                    }.");
            }
            else
            {
                return result;
            }

            // The zip creator writes into the same result object this method returns.
            var creator = GetZipCreator();
            creator.CreateOneZipFromOnePst(outputOptions, result, splitSize, cancelToken, progressMonitor);
            return result;
        }

        /// <inheritdoc cref="IPstWrangler.DeleteScanPstLogFile(string)" />
        public bool DeleteScanPstLogFile(string logFilePath)
        {
            // A missing file and a failed delete both return false; only the log level and message
            // tell them apart.
            if (!ApiUtilities.FileExists(logFilePath))
            {
                Log.Warning($"{nameof(PstWrangler)}.{nameof(DeleteScanPstLogFile)}(). Log file '{logFilePath}' not found.");
                return false;
            }

            try
            {
                // Exceptions from File.Delete, such as a locked file or missing permission, are
                // caught below and turned into a false return.
                File.Delete(logFilePath);
                Log.Info($"Successfully deleted ScanPST log file '{logFilePath}'. ");
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(PstWrangler)}.{nameof(DeleteScanPstLogFile)}(). Exception thrown while trying to delete the ScanPST log file '{logFilePath}'. Exception: {e.ToLogMessage()}");
            }

            return false;
        }

        /// <inheritdoc cref="IPstWrangler.GetDeduplicatedPstName(string,IList{string},out bool)" />
        public string GetDeduplicatedPstName(string pstName, IList<string> existingPsts, out bool isDuped)
        {
            isDuped = false;
            // With no existing names the input is returned unchanged and isDuped stays false.
            if (!existingPsts.Any())
            {
                return pstName;
            }

            // Suffixes start at _2, so the first duplicate of Archive becomes Archive_2; number is
            // shared by all later steps and only grows.
            var number = 2;
            var newPstName = pstName;
            foreach (var existingNameFull in existingPsts)
            {
                // Only the first pstName.Length characters of each existing name are compared, so
                // Archive also matches Archive_2 or Archives; an existing name shorter than
                // pstName is compared whole and cannot match.
                var substringLength = Math.Min(pstName.Length, existingNameFull.Length);
                var existingName = existingNameFull.Substring(0, substringLength);
                if (!existingName.Equals(pstName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                isDuped = true;
                // Each matching entry advances the suffix at least once, and the do-while repeats
                // only while the candidate equals that same entry. For Inbox with the list Inbox,
                // Inbox_2: the first entry gives Inbox_2 with number 3, the second gives Inbox_3
                // with number 4.
                do
                {
                    newPstName = $"{pstName}_{number}";
                    number++;
                }
                while (newPstName.Equals(existingNameFull, StringComparison.OrdinalIgnoreCase));
            }

            // Final case-insensitive check against the whole list keeps bumping the suffix until
            // the candidate equals no entry. When no entry matched above, newPstName is still
            // pstName, which then equals no entry and is returned unchanged.
            while (existingPsts.Any(e => e.Equals(newPstName, StringComparison.OrdinalIgnoreCase)))
            {
                newPstName = $"{pstName}_{number}";
                number++;
            }

            return newPstName;
        }

        /// <inheritdoc cref="IPstWrangler.GetFoldersAsLists(IList{string},ICancelToken,IGetFoldersMonitor)" />
        public IList<GetFoldersAsListResult> GetFoldersAsLists(IList<string> pstFilePaths,
                                                               ICancelToken cancelToken = null,
                                                               IGetFoldersMonitor progressMonitor = null)
        {
            // Unfiltered listing; maxThreads 0 is handed through to
            // ApiUtilities.GetThreadCountForParallelActivity, which decides the worker count.
            return GetFoldersAsLists(pstFilePaths, null, 0, cancelToken, progressMonitor);
        }

        /// <inheritdoc cref="IPstWrangler.GetFoldersAsLists(IList{string},IMessageFilterCollection,ICancelToken,IGetFoldersMonitor)" />
        public IList<GetFoldersAsListResult> GetFoldersAsLists(IList<string> pstFilePaths,
                                                               IMessageFilterCollection filters,
                                                               ICancelToken cancelToken = null,
                                                               IGetFoldersMonitor progressMonitor = null)
        {
            // Filtered listing with maxThreads 0, resolved the same way as in the unfiltered
            // overload.
            return GetFoldersAsLists(pstFilePaths, filters, 0, cancelToken, progressMonitor);
        }

        /// <inheritdoc cref="IPstWrangler.GetFoldersAsLists(IList{string},int,ICancelToken,IGetFoldersMonitor)" />
        public IList<GetFoldersAsListResult> GetFoldersAsLists(IList<string> pstFilePaths,
                                                               int maxThreads,
                                                               ICancelToken cancelToken = null,
                                                               IGetFoldersMonitor progressMonitor = null)
        {
            // Unfiltered listing with a caller-chosen thread limit.
            return GetFoldersAsLists(pstFilePaths, null, maxThreads, cancelToken, progressMonitor);
        }

        /// <inheritdoc cref="IPstWrangler.GetFoldersAsLists(IList{string},IMessageFilterCollection,int,ICancelToken,IGetFoldersMonitor)" />
        public IList<GetFoldersAsListResult> GetFoldersAsLists(IList<string> pstFilePaths,
                                                               IMessageFilterCollection filters,
                                                               int maxThreads,
                                                               ICancelToken cancelToken = null,
                                                               IGetFoldersMonitor progressMonitor = null)
        {
            // A null or empty list returns a one-element list holding a failed result with no
            // InputFilePath, and no instance state is touched.
            if (pstFilePaths == null || !pstFilePaths.Any())
            {
                const string error = "PstWrangler.GetFoldersAsLists(). The 'pstFilePaths' parameter cannot be null or empty.";
                var exception = new ArgumentNullException(error, nameof(pstFilePaths));
                Log.Error($"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). Exception: {exception.ToLogMessage()}");
                var topLevelResult = new GetFoldersAsListResult { Success = false };
                topLevelResult.AddError(new ErrorData { Description = error, Exception = exception });
                return new List<GetFoldersAsListResult> { topLevelResult };
            }

            // The results list is replaced here, before validation, so the per-file failures added
            // below end up in the list returned at the end.
            _getFoldersResults = new List<GetFoldersAsListResult>();
            var pstsToProcess = new List<string>();

            foreach (var pstFilePath in pstFilePaths)
            {
                // A missing file gets its own failed result carrying its path, and the loop moves
                // on to the next path.
                if (!ApiUtilities.FileExists(pstFilePath))
                {
                    string error = $"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). The file '{pstFilePath}' in the 'pstFilePaths' parameter does not exist.";
                    var exception = new ArgumentException(error, nameof(pstFilePaths));
                    Log.Error($"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). Exception: {exception.ToLogMessage()}");
                    var topLevelResult = new GetFoldersAsListResult { Success = false, InputFilePath = pstFilePath };
                    topLevelResult.AddError(new ErrorData { Description = error, Exception = exception });
                    _getFoldersResults.Add(topLevelResult);
                    continue;
                }

                // GetPstStatus opens and walks each PST, so a file that is in use, corrupt or
                // cannot be opened is reported here and left out of processing.
                var pstStatus = GetPstStatus(pstFilePath);
                if (pstStatus.Status != PstStatus.Normal)
                {
                    string error = $"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). The file '{pstFilePath}' in the 'pstFilePaths' parameter does not represent a PST that can be processed.";
                    var exception = new ArgumentException(error, nameof(pstFilePaths));
                    Log.Error($"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). Exception: {exception.ToLogMessage()}");
                    var topLevelResult = new GetFoldersAsListResult { Success = false, InputFilePath = pstFilePath };
                    topLevelResult.AddError(new ErrorData { Description = error, Exception = exception });
                    _getFoldersResults.Add(topLevelResult);
                    continue;
                }

                pstsToProcess.Add(pstFilePath);
            }

            // Only IDateSentFilter entries are checked and other filter types pass untouched. A
            // date failure returns a fresh one-element list, dropping the per-file failures
            // already collected.
            if (null != filters
                && filters.HasFilters)
            {
                foreach (var filter in filters.GetAllFilters())
                {
                    if (!(filter is IDateSentFilter dateFilter))
                    {
                        continue;
                    }

                    // Compared with local DateTime.Now, so a start date even slightly in the
                    // future is rejected.
                    if (dateFilter.StartDate != null)
                    {
                        if (dateFilter.StartDate > DateTime.Now)
                        {
                            string error = $"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). The 'StartDate' property ({dateFilter.StartDate.Value}) of the date filter in the 'filters' parameter cannot be later than the current date/time.";
                            var exception = new ArgumentException(error, nameof(filters));
                            Log.Error($"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). Exception: {exception.ToLogMessage()}");
                            var topLevelResult = new GetFoldersAsListResult { Success = false };
                            topLevelResult.AddError(new ErrorData { Description = error, Exception = exception });
                            return new List<GetFoldersAsListResult> { topLevelResult };
                        }
                    }

                    if (dateFilter.EndDate != null)
                    {
                        if (dateFilter.EndDate > DateTime.Now)
                        {
                            string error = $"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). The 'EndDate' property ({dateFilter.EndDate.Value}) of the date filter in the 'filters' parameter cannot be later than the current date/time.";
                            var exception = new ArgumentException(error, nameof(filters));
                            Log.Error($"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). Exception: {exception.ToLogMessage()}");
                            var topLevelResult = new GetFoldersAsListResult { Success = false };
                            topLevelResult.AddError(new ErrorData { Description = error, Exception = exception });
                            return new List<GetFoldersAsListResult> { topLevelResult };
                        }
                    }

                    // Equal start and end dates pass; only a start later than the end fails.
                    if (dateFilter.StartDate != null && dateFilter.EndDate != null)
                    {
                        if (dateFilter.StartDate > dateFilter.EndDate)
                        {
                            string error = $"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). The 'StartDate' property ({dateFilter.StartDate.Value}) of the date filter in the 'filters' parameter cannot be later than the 'EndDate' property ({dateFilter.EndDate.Value}).";
                            var exception = new ArgumentException(error, nameof(filters));
                            Log.Error($"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). Exception: {exception.ToLogMessage()}");
                            var topLevelResult = new GetFoldersAsListResult { Success = false };
                            topLevelResult.AddError(new ErrorData { Description = error, Exception = exception });
                            return new List<GetFoldersAsListResult> { topLevelResult };
                        }
                    }
                }
            }

            // When no path survived, the per-file failures are returned, and the shared worker
            // fields keep whatever an earlier call left in them.
            if (!pstsToProcess.Any())
            {
                Log.Error($"{nameof(PstWrangler)}.{nameof(GetFoldersAsLists)}(). The list of PST file paths did not contain any valid PSTs.");
                return _getFoldersResults;
            }

            // Shared worker state is set only now, after every check. _getFoldersInput is the
            // validated list itself, which the workers empty as they take paths.
            _getFoldersInput    = pstsToProcess;
            _filters            = filters;
            _getFoldersMonitor  = progressMonitor;
            _getFoldersStatus   = new GetFoldersStatus();
            _filesInProcess     = new Dictionary<int, string>();

            // Logs true for any non-null filter collection, including one whose HasFilters is
            // false.
            Log.Info($"Filtering is enabled: {_filters != null}.");
            // Blocks until every worker finishes; an exception from a worker is rethrown by
            // RunGetFoldersTasks instead of becoming a result.
            RunGetFoldersTasks(maxThreads, cancelToken);
            return _getFoldersResults;
        }

        /// <inheritdoc cref="IPstWrangler.GetPstStatus(string)" />
        public PstStatusResult GetPstStatus(string pstFilePath)
        {
            var start = DateTime.Now;
            Log.Info($"Starting {nameof(PstWrangler)}.{nameof(GetPstStatus)}().");
            // FullPath is set before any check, so even the blank-path result names its input.
            var totalResult = new PstStatusResult { FullPath = pstFilePath };

            // A blank path gives NoFileName without any attempt to open a file.
            if (string.IsNullOrWhiteSpace(pstFilePath))
            {
                const string error = "PstWrangler.GetPstStatus(). The 'pstFilePath' parameter cannot be null or empty.";
                var exception = new ArgumentNullException(error, nameof(pstFilePath));
                Log.Error($"{nameof(PstWrangler)}.{nameof(GetPstStatus)}(). Exception: {exception.ToLogMessage()}");
                totalResult.AddError(new ErrorData { Description = error, Exception = exception });
                totalResult.Status = PstStatus.NoFileName;
                totalResult.Success = false;
                return totalResult;
            }

            try
            {
                // OpenPst reports problems through out parameters: a warning is copied onto the
                // result, and a null storage together with its error text becomes NotFound. The
                // storage is disposed when the try block exits.
                using var folderStorage = PstUtilities.OpenPst(pstFilePath, out var error, out var warning);

                if (!string.IsNullOrEmpty(warning))
                {
                    totalResult.AddWarning(warning);
                }

                if (null == folderStorage)
                {
                    totalResult.AddError(new ErrorData { Exception = new Exception(error) });
                    totalResult.Status = PstStatus.NotFound;
                }
                else
                {
                    // Status is set by the walk or by the catch blocks below; the walk writes
                    // Normal when it finishes without finding a corrupt folder.
                    WalkSubFoldersForHealthStatus(folderStorage.RootFolder, totalResult);
                }
            }
            catch (IOException io)
            {
                Log.Error($"{nameof(PstWrangler)}.{nameof(GetPstStatus)}(). IOException thrown. PST in use. {io.ToLogMessage()}");
                totalResult.AddError(new ErrorData { Description = $"{nameof(PstWrangler)}.{nameof(GetPstStatus)}(). IOException thrown. PST in use. ", InputFile = pstFilePath, Exception = io });
                totalResult.Status = PstStatus.InUse;
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(PstWrangler)}.{nameof(GetPstStatus)}(). Exception thrown. {e.ToLogMessage()}");
                totalResult.AddError(new ErrorData { Description = $"{nameof(PstWrangler)}.{nameof(GetPstStatus)}(). Exception thrown. ", InputFile = pstFilePath, Exception = e });
                totalResult.Status = PstStatus.Corrupted;
            }

            // Success is derived from the errors added above; each failing branch has added one.
            totalResult.SetSuccessBasedOnErrors();
            var elapsedTime = DateTime.Now - start;
            Log.Info($"{nameof(PstWrangler)}.{nameof(GetPstStatus)}(). Completed in {elapsedTime}.");
            totalResult.ElapsedTime = elapsedTime;
            return totalResult;
        }

        /// <inheritdoc cref="IPstWrangler.GetScanPstLogFileData(string, Encoding)" />
        public string GetScanPstLogFileData(string logFilePath, Encoding encoding)
        {
            // An empty string is returned both for a missing file and for a failed read, so
            // callers cannot tell either case from an empty log.
            string logData = string.Empty;

            if (!ApiUtilities.FileExists(logFilePath))
            {
                Log.Warning($"SCANPST.EXE log file '{logFilePath}' not found.");
                return logData;
            }

            try
            {
                // A null encoding makes File.ReadAllText throw, which the catch below turns into
                // an empty string.
                logData = File.ReadAllText(logFilePath, encoding);
                Log.Info($"Reading SCANPST.EXE log file '{logFilePath}' with encoding: {encoding}.");
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(PstWrangler)}.{nameof(GetScanPstLogFileData)}(). Exception thrown while trying to read from the SCANPST.EXE log file '{logFilePath}'. Exception: {e.ToLogMessage()}");
                return logData;
            }

            return logData;
        }

        /// <inheritdoc cref="IPstWrangler.ScanPstsWithoutRepair(IList{string},uint,ICancelToken,IScanPstMonitor)"/>
        public IDictionary<string, ScanPstResult> ScanPstsWithoutRepair(IList<string> pstFilePaths,
                                                                        uint requestedThreads,
                                                                        ICancelToken cancelToken = null,
                                                                        IScanPstMonitor progressMonitor = null)
        {
            var methodStart = DateTime.Now;
            Log.Info($"Starting {nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}().");
            IDictionary<string, ScanPstResult> errorResults;

            // Null or empty input returns one failed result under the key <null> rather than
            // throwing.
            if (pstFilePaths                == null
                || !pstFilePaths.Any())
            {
                const string error  = "PstWrangler.ScanPstsWithoutRepair(). The 'pstFilePaths' parameter cannot be null or empty.";
                var exception       = new ArgumentNullException(error, nameof(pstFilePaths));
                Log.Error($"{nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}(). Exception: {exception.ToLogMessage()}");
                var result = new ScanPstResult { Success = false, ScanFinished = false, ExitCode = (int)ScanPstExitCode.InvalidInputParameters };
                result.AddError(new ErrorData { Description = error, Exception = exception });
                return new Dictionary<string, ScanPstResult> { { "<null>", result } };
            }

            // The first missing file ends the call with a single-entry dictionary for that path;
            // the other paths get no result at all.
            foreach (var pstFilePath in pstFilePaths)
            {
                if (!ApiUtilities.FileExists(pstFilePath))
                {
                    string error = $"{nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}(). The file '{pstFilePath}' in the 'pstFilePaths' parameter does not exist.";
                    var exception       = new ArgumentException(error, nameof(pstFilePaths));
                    Log.Error($"{nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}(). Exception: {exception.ToLogMessage()}");
                    var result = new ScanPstResult { Success = false, ScanFinished = false, ExitCode = (int)ScanPstExitCode.InvalidInputParameters };
                    result.AddError(new ErrorData { Description = error, Exception = exception });
                    return new Dictionary<string, ScanPstResult> { { pstFilePath, result } };
                }
            }

            errorResults = new Dictionary<string, ScanPstResult>();

            // Every path gets a NotScanPstExe result when scanpst.exe was not found or is not
            // version 16.
            if (!IsScanPstInstalled())
            {
                foreach (var pstFilePath in pstFilePaths)
                {
                    var result = new ScanPstResult
                                 {
                                     ExitCode     = (int)ScanPstExitCode.NotScanPstExe,
                                     ScanFinished = false,
                                     Success      = false,
                                     ValidPst     = false,
                                 };
                    string error = $"{nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}() cannot run for PST '{pstFilePath}', because SCANPST.EXE is not installed, or is an older version.";
                    Log.Error(error);
                    result.AddError(new ErrorData { Exception = new Exception(error) });
                    errorResults.Add(pstFilePath, result);
                }

                return errorResults;
            }

            // Only picks the log wording; the worker count actually used is computed by
            // ApiUtilities a few lines below.
            var threadMessage = requestedThreads switch
                                {
                                    1 => "1 thread was",
                                    0 => "The maximum number of threads were",
                                    _ => $"{requestedThreads} threads were",
                                };
            Log.Info($"{threadMessage} requested for running SCANPST.EXE instances.");

            // These runner settings and the queue and result fields are overwritten on every call
            // and read by the workers, so they always belong to the latest batch.
            _scanPstRunner.CancelToken      = cancelToken;
            _scanPstRunner.ProgressMonitor  = progressMonitor;
            _scanPstRunner.InitializeScanStatus(pstFilePaths.Count);
            // A copy of the input, so workers removing paths leave the caller's list as it was.
            _pstsToScan                     = new List<string>(pstFilePaths);
            _scanResultsByFilePath          = new Dictionary<string, ScanPstResult>();
            // Stored in the public property, so callers can read how many workers the latest batch
            // used.
            ScanPstThreadCount                  = ApiUtilities.GetThreadCountForParallelActivity((int)requestedThreads, pstFilePaths.Count);

            Log.Info($"{nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}(). Performing scanning on {pstFilePaths.Count} PSTs.");
            threadMessage = ScanPstThreadCount == 1 ? "1 thread" : $"{ScanPstThreadCount} threads";
            Log.Info($"{threadMessage} will actually be used for simultaneous processing.");

            var tasks = new List<Task>();

            // Each worker keeps taking paths until the queue is empty, so a worker count lower
            // than the path count still scans every path.
            for (var i = 0; i < ScanPstThreadCount; i++)
            {
                var task = Task.Factory.StartNew(RunScanWithoutRepairTask);
                tasks.Add(task);
            }

            try
            {
                // Task.WaitAll throws an AggregateException if any worker faulted, which the catch
                // below handles.
                Task.WaitAll(tasks.ToArray());
                Log.Debug($"All {nameof(RunScanWithoutRepairTask)}() instances completed.");
            }
            catch (Exception e)
            {
                for (var i = 0; i < pstFilePaths.Count; i++)
                {
                    var result = new ScanPstResult
                                 {
                                     ExitCode     = (int)ScanPstExitCode.UnknownError,
                                     ScanFinished = false,
                                     Success      = false,
                                     ValidPst     = false,
                                 };

                    // The exception is logged once, with the first path, rather than once per
                    // path.
                    if (i == 0)
                    {
                        Log.Error($"{nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}(). Exception thrown. {e.ToLogMessage()}");
                    }

                    result.AddError(new ErrorData { Exception = new Exception($"{nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}(). Exception thrown. ") });
                    errorResults.Add(pstFilePaths[i], result);
                }

                return errorResults;
            }

            var elapsedTime = DateTime.Now - methodStart;
            Log.Info($"{nameof(PstWrangler)}.{nameof(ScanPstsWithoutRepair)}() completed successfully in {elapsedTime}.");
            // Returns the shared field itself; the next scan call assigns a new dictionary to the
            // field instead of clearing this one.
            return _scanResultsByFilePath;
        }

        /// <inheritdoc cref="IPstWrangler.ScanPstsWithRepair(IList{string},bool,uint,ICancelToken,IScanPstMonitor)"/>
        public IDictionary<string, ScanPstResult> ScanPstsWithRepair(IList<string> pstFilePaths,
                                                                     bool createBackups,
                                                                     uint requestedThreads,
                                                                     ICancelToken cancelToken = null,
                                                                     IScanPstMonitor progressMonitor = null)
        {
            var methodStart = DateTime.Now;
            Log.Info($"Starting {nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}().");
            IDictionary<string, ScanPstResult> errorResults;

            // Input checks, installation check and error shapes mirror ScanPstsWithoutRepair;
            // createBackups only matters once it reaches the runner's ScanWithRepair.
            if (pstFilePaths == null
                || !pstFilePaths.Any())
            {
                const string error = "PstWrangler.ScanPstsWithRepair(). The 'pstFilePaths' parameter cannot be null or empty.";
                var exception = new ArgumentNullException(error, nameof(pstFilePaths));
                Log.Error($"{nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}(). Exception: {exception.ToLogMessage()}");
                var result = new ScanPstResult { Success = false, ScanFinished = false, ExitCode = (int)ScanPstExitCode.InvalidInputParameters };
                result.AddError(new ErrorData { Description = error, Exception = exception });
                return new Dictionary<string, ScanPstResult> { { "<null>", result } };
            }

            foreach (var pstFilePath in pstFilePaths)
            {
                if (!ApiUtilities.FileExists(pstFilePath))
                {
                    string error = $"{nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}(). The file '{pstFilePath}' in the 'pstFilePaths' parameter does not exist.";
                    var exception = new ArgumentException(error, nameof(pstFilePaths));
                    Log.Error($"{nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}(). Exception: {exception.ToLogMessage()}");
                    var result = new ScanPstResult { Success = false, ScanFinished = false, ExitCode = (int)ScanPstExitCode.InvalidInputParameters };
                    result.AddError(new ErrorData { Description = error, Exception = exception });
                    return new Dictionary<string, ScanPstResult> { { pstFilePath, result } };
                }
            }

            errorResults = new Dictionary<string, ScanPstResult>();

            // Repair also needs version 16 of scanpst.exe; an older copy gives the same
            // NotScanPstExe result as a missing one.
            if (!IsScanPstInstalled())
            {
                foreach (var pstFilePath in pstFilePaths)
                {
                    var result = new ScanPstResult
                                 {
                                     ExitCode     = (int)ScanPstExitCode.NotScanPstExe,
                                     ScanFinished = false,
                                     Success      = false,
                                     ValidPst     = false,
                                 };
                    string error = $"{nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}() cannot run for PST '{pstFilePath}', because SCANPST.EXE is not installed, or is an older version.";
                    Log.Error(error);
                    result.AddError(new ErrorData { Exception = new Exception(error) });
                    errorResults.Add(pstFilePath, result);
                }

                return errorResults;
            }

            var threadMessage = requestedThreads switch
                                {
                                    1 => "1 thread was",
                                    0 => "The maximum number of threads were",
                                    _ => $"{requestedThreads} threads were",
                                };
            Log.Info($"{threadMessage} requested for running SCANPST.EXE instances.");

            _scanPstRunner.CancelToken      = cancelToken;
            _scanPstRunner.ProgressMonitor  = progressMonitor;
            _scanPstRunner.InitializeScanStatus(pstFilePaths.Count);
            _pstsToScan                     = new List<string>(pstFilePaths);
            _scanResultsByFilePath          = new Dictionary<string, ScanPstResult>();
            ScanPstThreadCount                  = ApiUtilities.GetThreadCountForParallelActivity((int)requestedThreads, pstFilePaths.Count);

            Log.Info($"{nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}(). Performing scanning on {pstFilePaths.Count} PSTs.");
            threadMessage = ScanPstThreadCount == 1 ? "1 thread" : $"{ScanPstThreadCount} threads";
            Log.Info($"{threadMessage} will actually be used for simultaneous processing.");

            var tasks = new List<Task>();

            for (var i = 0; i < ScanPstThreadCount; i++)
            {
                // The lambda captures createBackups so each repair worker passes it to every PST
                // it takes.
                var task = Task.Factory.StartNew(() => { RunScanWithRepairTask(createBackups); });
                tasks.Add(task);
            }

            try
            {
                Task.WaitAll(tasks.ToArray());
                Log.Debug($"All {nameof(RunScanWithRepairTask)}() instances completed.");
            }
            catch (Exception e)
            {
                for (var i = 0; i < pstFilePaths.Count; i++)
                {
                    var result = new ScanPstResult
                                 {
                                     ExitCode     = (int)ScanPstExitCode.UnknownError,
                                     ScanFinished = false,
                                     Success      = false,
                                     ValidPst     = false,
                                 };

                    if (i == 0)
                    {
                        Log.Error($"{nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}(). Exception thrown. {e.ToLogMessage()}");
                    }

                    result.AddError(new ErrorData { Exception = new Exception($"{nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}(). Exception thrown. ") });
                    errorResults.Add(pstFilePaths[i], result);
                }

                return errorResults;
            }

            var elapsedTime = DateTime.Now - methodStart;
            Log.Info($"{nameof(PstWrangler)}.{nameof(ScanPstsWithRepair)}() completed successfully in {elapsedTime}.");
            return _scanResultsByFilePath;
        }

        /// <inheritdoc cref="IPstWrangler.RepairAndRevalidatePsts(IPstValidationData,bool,uint,ICancelToken,IScanPstMonitor)" />
        public RepairAndRevalidateResult RepairAndRevalidatePsts(IPstValidationData validationData,
                                                                 bool createBackups,
                                                                 uint requestedThreads,
                                                                 ICancelToken cancelToken = null,
                                                                 IScanPstMonitor progressMonitor = null)
        {
            var methodStart = DateTime.Now;
            var result = new RepairAndRevalidateResult();

            // A null argument fails at once without running any scan.
            if (validationData == null)
            {
                var exception = new ArgumentNullException($"{nameof(PstWrangler)}.{nameof(RepairAndRevalidatePsts)}(). The '{nameof(validationData)}' parameter cannot be null.", nameof(validationData));
                Log.Error($"{nameof(PstWrangler)}.{nameof(RepairAndRevalidatePsts)}(). Exception: {exception.ToLogMessage()}");
                result.AddError(new ErrorData { Description = $"{nameof(PstWrangler)}.{nameof(RepairAndRevalidatePsts)}(). The '{nameof(validationData)}' parameter cannot be null.", Exception = exception });
                result.Success = false;
                return result;
            }

            // Only the corrupt list is considered; valid and in-use PSTs in validationData are
            // neither scanned nor rechecked.
            result.TotalScanCount = validationData.CorruptPstList.Count;

            // An empty corrupt list returns Success false with a warning instead of an error.
            if (result.TotalScanCount == 0)
            {
                Log.Warning($"{nameof(PstWrangler)}.{nameof(RepairAndRevalidatePsts)}(). The '{nameof(validationData)}' parameter contained no corrupt PSTs, so there is nothing to repair and revalidate.");
                result.AddWarning($"{nameof(PstWrangler)}.{nameof(RepairAndRevalidatePsts)}(). The '{nameof(validationData)}' parameter contained no corrupt PSTs, so there is nothing to repair and revalidate.");
                result.Success = false;
                return result;
            }

            Log.Info($"Running SCANPST.EXE for PSTs: '{string.Join("'; '", validationData.CorruptPstList)}'.");
            // Progress and cancellation are passed through to ScanPstsWithRepair, which handles
            // its own input checks and workers.
            var scanPstResults = ScanPstsWithRepair(validationData.CorruptPstList, createBackups, requestedThreads, cancelToken, progressMonitor);
            // Counts scans whose ScanFinished is true; the early failures inside
            // ScanPstsWithRepair all report ScanFinished false, which gives 0 here.
            result.CompletedScanCount = scanPstResults.Values.Count(p => p.ScanFinished);

            // Revalidation runs when at least one scan finished, and then rechecks every path in
            // the corrupt list, including ones whose scan did not finish.
            if (result.CompletedScanCount > 0)
            {
                // The loop walks a copy of CorruptPstList, so the enumeration is not tied to
                // validationData while AddValidPst is called on it.
                var pstsToRevalidate = new List<string>(validationData.CorruptPstList);
                foreach (var pstFilePath in pstsToRevalidate)
                {
                    var pstStatus = GetPstStatus(pstFilePath);
                    // Errors from reopening are added to this result, so a PST that still fails
                    // makes AnyErrors true and Success false.
                    result.AddErrors(pstStatus.Errors.GetErrors());

                    if (pstStatus.Status == PstStatus.Normal)
                    {
                        // A path can be missing from the scan results, for example when
                        // ScanPstsWithRepair returned early for another path, so the lookup is
                        // guarded.
                        if (scanPstResults.ContainsKey(pstFilePath))
                        {
                            scanPstResults[pstFilePath].ValidPst = true;
                        }

                        // The caller's validationData is changed in place by this call.
                        validationData.AddValidPst(pstFilePath);
                    }
                }
            }

            result.ScanPstResults   = scanPstResults;
            // Reflects the token's state when the call ends, not whether any scan actually stopped
            // early.
            result.Cancelled        = cancelToken?.RequestCancel ?? false;
            // Success needs all three: every scan finished, no errors, and every scan result
            // marked ValidPst. With 3 corrupt PSTs, 3 finished scans and one still corrupt on
            // reopen, that PST adds an error and keeps ValidPst false, so Success is false.
            result.Success          = result.CompletedScanCount == result.TotalScanCount
                                      && !result.AnyErrors
                                      && scanPstResults.Values.All(r => r.ValidPst);

            var elapsedTime     = DateTime.Now - methodStart;
            Log.Info($"{nameof(PstWrangler)}.{nameof(RepairAndRevalidatePsts)}(). Completed in {elapsedTime}.");
            result.ElapsedTime  = elapsedTime;
            return result;
        }

        /// <inheritdoc cref="IPstWrangler.ValidatePsts(IList{string})"/>
        public PstValidationResult ValidatePsts(IList<string> pstFilePaths)
        {
            var methodStart = DateTime.Now;
            var result      = new PstValidationResult();

            // Null or empty input returns a failed result carrying an empty PstValidationData, so
            // ValidationData is never null on return.
            if (pstFilePaths == null || !pstFilePaths.Any())
            {
                const string error = "PstWrangler.ValidatePsts(). The 'pstFilePaths' parameter cannot be null or empty.";
                var exception = new ArgumentNullException(error, nameof(pstFilePaths));
                Log.Error($"{nameof(PstWrangler)}.{nameof(ValidatePsts)}(). Exception: {exception.ToLogMessage()}");
                result.AddError(new ErrorData { Description = error, Exception = exception });
                result.ValidationData = new PstValidationData();
                result.Success = false;
                return result;
            }

            var validationData  = new PstValidationData();
            // One Task.Run per path calls GetPstStatus in parallel with no limit set here, each
            // opening its own PST.
            var statusTasks     = Task.WhenAll(pstFilePaths
                                               .Select(pstFilePath => Task.Run(() => GetPstStatus(pstFilePath)))
                                               .ToList());

            try
            {
                // Blocks until every status check ends; Task.WhenAll keeps the results in input
                // order.
                statusTasks.Wait();

                foreach (var pstResult in statusTasks.Result)
                {
                    var pstFilePath = pstResult.FullPath;

                    // Statuses other than these three, such as NotFound or NoFileName, fall
                    // through and the path lands in no list.
                    switch (pstResult.Status)
                    {
                        case PstStatus.Corrupted:
                            Log.Info($"'{pstFilePath}' marked as corrupted.");
                            validationData.AddCorruptPst(pstFilePath);
                            break;
                        case PstStatus.InUse:
                            Log.Info($"'{pstFilePath}' marked as in use.");
                            validationData.AddInUsePst(pstFilePath);
                            break;
                        case PstStatus.Normal:
                            Log.Info($"'{pstFilePath}' marked as valid.");
                            validationData.AddValidPst(pstFilePath);
                            break;
                    }
                }

                // Success means the sorting ran, not that every PST is healthy; corrupt or in-use
                // PSTs still give Success true.
                result.Success = true;
            }
            catch (Exception e)
            {
                // If waiting or sorting throws, every input path is recorded as corrupt with an
                // error, even paths that opened fine, and Success is not set to true.
                for (var i = 0; i < pstFilePaths.Count; i++)
                {
                    if (i == 0)
                    {
                        Log.Error($"{nameof(PstWrangler)}.{nameof(ValidatePsts)}(). Exception thrown. {e.ToLogMessage()}");
                    }

                    result.AddError(new ErrorData { InputFile = pstFilePaths[i], Exception = new Exception($"{nameof(PstWrangler)}.{nameof(ValidatePsts)}(). Exception thrown. ") });
                    validationData.AddCorruptPst(pstFilePaths[i]);
                }
            }

            // Assigned on both the normal and the exception path, so callers always get a data
            // object.
            result.ValidationData   = validationData;
            var elapsedTime         = DateTime.Now - methodStart;
            Log.Info($"{nameof(PstWrangler)}.{nameof(ValidatePsts)}(). Completed in {elapsedTime}.");
            result.ElapsedTime      = elapsedTime;
            return result;
        }

        #endregion

        /// <summary>
        /// Returns the license embedded as a manifest resource in this assembly;
        /// GetManifestResourceStream gives null when no resource has that name. The caller owns and
        /// disposes the stream.
        /// </summary>
        public static Stream GetAsposeLicenseStream()
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("Data.Wrangler.API.Aspose.Total.lic");
        }

        #region Private methods

        /// <summary>
        /// Flattens the tree depth-first, each folder before its children: Root with children A
        /// (which has child A1) and B gives Root, A, A1, B. A cancel request stops further adds and
        /// leaves a partial list.
        /// </summary>
        private static void FolderStructureToList(IPstFolder         folder,
                                                  IList<IPstFolder>  folderList,
                                                  ICancelToken       cancelToken)
        {
            if (cancelToken != null && cancelToken.RequestCancel)
            {
                Log.Info($"{nameof(PstWrangler)}.{nameof(FolderStructureToList)}(). Cancel requested.");
                return;
            }

            folderList.Add(folder);

            if (!folder.HasChildren)
            {
                return;
            }

            foreach (var subFolder in folder.Children)
            {
                FolderStructureToList(subFolder, folderList, cancelToken);
            }
        }

        /// <summary>
        /// Size is read from the PR_MESSAGE_SIZE MAPI property, or 0 when the message lacks it, so
        /// such messages add to counts but not to sizes.
        /// </summary>
        private static long GetMessageSize(MessageInfo message)
        {
            if (!message.Properties.ContainsKey(MapiPropertyTag.PR_MESSAGE_SIZE))
            {
                return 0;
            }

            return message.Properties[MapiPropertyTag.PR_MESSAGE_SIZE].GetLong();
        }

        /// <summary>
        /// Each call builds a new provider, so the singleton registration does not make creators
        /// shared between calls.
        /// </summary>
        private static IPstCreator GetPstCreator()
        {
            return GetServiceProvider().GetService<IPstCreator>();
        }

        /// <summary>
        /// Called from the constructor, so the instance keeps the one runner it gets here for its
        /// whole life.
        /// </summary>
        private static IScanPstRunner GetScanPstRunner()
        {
            return GetServiceProvider().GetService<IScanPstRunner>();
        }

        /// <summary>
        /// Quoted names of folders whose Selected flag is true, joined with semicolons: A and B
        /// selected give 'A'; 'B', and none selected gives ''.
        /// </summary>
        private static string GetSelectedFolderNames(IList<IPstFolder> selectedFolders)
        {
            return $"'{string.Join("'; '", selectedFolders.Where(f => f.Selected).Select(f => f.Name))}'";
        }

        /// <summary>
        /// A new collection and provider on every call; nothing here is cached or disposed.
        /// </summary>
        private static IServiceProvider GetServiceProvider()
        {
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddSingleton<IPstCreator, PstCreator>();
            serviceCollection.AddSingleton<IZipCreator, ZipCreator>();
            serviceCollection.AddSingleton<IScanPstRunner, ScanPstRunner>();
            return serviceCollection.BuildServiceProvider();
        }

        private static IZipCreator GetZipCreator()
        {
            return GetServiceProvider().GetService<IZipCreator>();
        }

        /// <summary>
        /// Both the Aspose.Email and the Aspose.Zip licenses are read from the one embedded stream,
        /// which is disposed when the method ends.
        /// </summary>
        private static void InitializeAsposeLicenses()
        {
            using var htmlLicenseStream = GetAsposeLicenseStream();
            var asposeEmailLicense          = new Aspose.Email.License();
            asposeEmailLicense.SetLicense(htmlLicenseStream);
            // Rewinds so the Zip license reads the stream from its first byte after the Email
            // license has read from it.
            htmlLicenseStream.Seek(0, SeekOrigin.Begin);
            var asposeZipLicense            = new Aspose.Zip.License();
            asposeZipLicense.SetLicense(htmlLicenseStream);
        }

        /// <summary>
        /// Writes the scan's elapsed time, exit code and captured standard output and error at Info
        /// level, once per scanned PST.
        /// </summary>
        private static void LogResults(ScanPstResult result)
        {
            Log.Info($"Elapsed time: {result.ElapsedTime}");
            Log.Info($"Exit code: {result.ExitCode}");
            Log.Info($"StdOutput: {result.StdOutput}");
            Log.Info($"StdError: {result.StdError}");
        }

        /// <summary>
        /// Checks a PST by enumerating its folders recursively; only folders reporting subfolders
        /// are descended into, messages are not read, and the first corrupt folder ends the walk.
        /// </summary>
        private static void WalkSubFoldersForHealthStatus(FolderInfo parentInfo, PstStatusResult result)
        {
            IEnumerable<FolderInfo> subFolders;

            // Only the EnumerateFolders call is guarded here; exceptions raised while iterating or
            // recursing reach GetPstStatus's catch blocks.
            try
            {
                subFolders = parentInfo.EnumerateFolders();
            }
            catch (Exception e)
            {
                var error = $"{nameof(PstWrangler)}.WalkSubfoldersForHealthStatus() - enumerating child folders threw an exception. PST is corrupted. ";
                Log.Error(error + e.ToLogMessage());
                result.AddError(new ErrorData { Description = error, Exception = e });
                result.Status = PstStatus.Corrupted;
                return;
            }

            foreach (var subFolderInfo in subFolders)
            {
                if (!subFolderInfo.HasSubFolders)
                {
                    continue;
                }

                WalkSubFoldersForHealthStatus(subFolderInfo, result);

                // A corrupt result from a subtree returns at once, so the Normal assignment below
                // cannot overwrite it.
                if (PstStatus.Corrupted == result.Status)
                {
                    return;
                }
            }

            // Every level that completes writes Normal, so the last write comes from the top-level
            // call.
            result.Status = PstStatus.Normal;
        }

        /// <summary>
        /// Takes the first pending path that no other task is reading, records it under taskId in
        /// _filesInProcess and removes it from _getFoldersInput. It locks _getFoldersInput first
        /// and _filesInProcess second, and releases both in finally blocks.
        /// </summary>
        private bool AcquirePstForFolderRetrieval(int taskId, out string pstFilePath)
        {
            bool found = false;
            pstFilePath = string.Empty;
            bool isLockInputAcquired = false;
            bool isLockProcessingAcquired = false;
            var timeOut             = TimeSpan.FromMilliseconds(LockTimeout);

            try
            {
                // TryEnter is retried every LockTimeout until the lock is taken; the body then
                // runs once and the loop ends.
                while (!isLockInputAcquired)
                {
                    Monitor.TryEnter(_getFoldersInput, timeOut, ref isLockInputAcquired);
                    if (!isLockInputAcquired)
                    {
                        continue;
                    }

                    // An empty list returns false, which ends the calling worker's loop.
                    found = _getFoldersInput.Any();

                    if (found)
                    {
                        try
                        {
                            while (!isLockProcessingAcquired)
                            {
                                Monitor.TryEnter(_filesInProcess, timeOut, ref isLockProcessingAcquired);
                                if (!isLockProcessingAcquired)
                                {
                                    continue;
                                }

                                for (var i = 0; i < _getFoldersInput.Count; i++)
                                {
                                    pstFilePath = _getFoldersInput[i];

                                    // A path already recorded for another task is skipped, which
                                    // keeps two tasks from opening the same path when it appears
                                    // twice in the input. found is true on return only when a free
                                    // path was taken.
                                    if (_filesInProcess.Values.Contains(pstFilePath))
                                    {
                                        Log.Debug($"{nameof(PstWrangler)}.{nameof(GetFoldersTask)}(). PST '{pstFilePath
                                        }' is already in use by another thread.");
                                        found = false;
                                        continue;
                                    }

                                    found = true;
                                    // RemoveAt(i) is followed by break, so the index shift caused
                                    // by the removal never reaches the loop.
                                    _getFoldersInput.RemoveAt(i);
                                    Log.Debug($"{nameof(PstWrangler)}.{nameof(GetFoldersTask)}(). PST acquired: '{pstFilePath
                                    }' for thread {taskId}.");

                                    // Task ids are reused across PSTs, so an existing entry is
                                    // overwritten rather than added a second time.
                                    if (_filesInProcess.ContainsKey(taskId))
                                    {
                                        _filesInProcess[taskId] = pstFilePath;
                                    }
                                    else
                                    {
                                        _filesInProcess.Add(taskId, pstFilePath);
                                    }

                                    break;
                                }
                            }
                        }
                        finally
                        {
                            if (isLockProcessingAcquired)
                            {
                                Monitor.Exit(_filesInProcess);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (isLockInputAcquired)
                {
                    Monitor.Exit(_getFoldersInput);
                }
            }

            return found;
        }

        /// <summary>
        /// Pops the first path from _pstsToScan under its lock and returns false once the list is
        /// empty. A path listed twice is taken twice, and UpdateScanPstResults keeps only the first
        /// result for it.
        /// </summary>
        private bool AcquirePstToScan(out string pstFilePath)
        {
            bool found = false;
            bool isLockInputAcquired = false;
            pstFilePath = string.Empty;
            var timeOut = TimeSpan.FromMilliseconds(LockTimeout);

            try
            {
                while (!isLockInputAcquired)
                {
                    Monitor.TryEnter(_pstsToScan, timeOut, ref isLockInputAcquired);
                    if (!isLockInputAcquired)
                    {
                        continue;
                    }

                    found = _pstsToScan.Any();

                    if (found)
                    {
                        pstFilePath = _pstsToScan[0];
                        _pstsToScan.RemoveAt(0);
                    }
                }
            }
            finally
            {
                if (isLockInputAcquired)
                {
                    Monitor.Exit(_pstsToScan);
                }
            }

            return found;
        }

        /// <summary>
        /// Adds the worker's result under the results lock, then under a separate lock removes the
        /// task's entry from _filesInProcess so its path is free again. The two locks are held one
        /// after the other, never together.
        /// </summary>
        private void FinishGetFoldersTaskProcessing(int taskId, GetFoldersAsListResult results)
        {
            bool saveResults = false;
            bool postResults = false;
            var timeOut = TimeSpan.FromMilliseconds(LockTimeout);

            try
            {
                while (!saveResults)
                {
                    Monitor.TryEnter(_getFoldersResults, timeOut, ref saveResults);
                    if (!saveResults)
                    {
                        continue;
                    }

                    _getFoldersResults.Add(results);
                    Log.Debug($"{nameof(PstWrangler)}.{nameof(FinishGetFoldersTaskProcessing)}(). Successfully updated results for thread: {taskId}.");
                }
            }
            finally
            {
                if (saveResults)
                {
                    Monitor.Exit(_getFoldersResults);
                }
            }

            try
            {
                while (!postResults)
                {
                    Monitor.TryEnter(_filesInProcess, timeOut, ref postResults);
                    if (!postResults)
                    {
                        continue;
                    }

                    if (_filesInProcess.ContainsKey(taskId))
                    {
                        Log.Debug($"{nameof(PstWrangler)}.{nameof(FinishGetFoldersTaskProcessing)}(). Successfully removed file path '{_filesInProcess[taskId]
                        }' results for thread: {taskId}.");
                        _filesInProcess.Remove(taskId);
                    }
                    else
                    {
                        Log.Debug($"{nameof(PstWrangler)}.{nameof(FinishGetFoldersTaskProcessing)}(). No file paths found for thread: {taskId}.");
                    }
                }
            }
            finally
            {
                if (postResults)
                {
                    Monitor.Exit(_filesInProcess);
                }
            }
        }

        /// <summary>
        /// Reads a folder's messages in chunks and adds every message's size and count to the
        /// folder and the progress details. Only messages that pass the filters go into the
        /// filtered totals and MessageIds.
        /// </summary>
        private void GetFolderAndMessageDetails(FolderInfo             folder,
                                                IPstFolder             resultFolder,
                                                Guid guid,
                                                int                    threadId = 0,
                                                GetFoldersDetails      details  = null)
        {
            Log.Info($"Started {nameof(PstWrangler)}.{nameof(GetFolderAndMessageDetails)}() for folder '{folder.DisplayName}'.");

            var contentCount = folder.ContentCount;

            // An empty folder returns before Selected is assigned, so it keeps its default value
            // and adds nothing to the progress details.
            if (contentCount == 0)
            {
                Log.Info($"Folder '{folder.DisplayName}' is empty.");
                return;
            }
            var start = DateTime.Now;

            Log.Debug($"{nameof(PstWrangler)}.{nameof(GetFolderAndMessageDetails)}(). Message count: {contentCount}.");

            Log.Info($"Getting message details in {MessageWalkingChunkSize}-message chunks.");
            // contentCount 1,201 gives starts 0, 500 and 1000; the last request covers the
            // remaining 201 messages.
            for (var messageBeginIndex = 0; messageBeginIndex < contentCount; messageBeginIndex += MessageWalkingChunkSize)
            {
                var messages = folder.GetContents(messageBeginIndex, MessageWalkingChunkSize);

                foreach (var message in messages)
                {
                    // Unfiltered totals and progress are updated before filtering, so Size and
                    // MessageCount cover every message in the folder.
                    var messageSize = GetMessageSize(message);
                    resultFolder.Size += messageSize;
                    resultFolder.MessageCount++;
                    details.CurrentFolderSize += messageSize;
                    details.FileFoldersSize += messageSize;
                    details.CurrentFolderMessages++;
                    // Progress is sent once per message, taking the status and monitor locks each
                    // time when a monitor is attached.
                    UpdateGetFoldersStatus(threadId, guid, details);

                    // ApplyFilters is called with false as its second argument; a false return
                    // keeps the message out of the filtered totals and MessageIds. With no filters
                    // every message counts as passing.
                    if (_filters != null && !_filters.ApplyFilters(message, false))
                    {
                        continue;
                    }

                    resultFolder.FilteredSize += messageSize;
                    resultFolder.FilteredMessageCount++;
                    resultFolder.MessageIds.Add(message.EntryIdString);
                }

                Log.Debug($"{nameof(PstWrangler)}.{nameof(GetFolderAndMessageDetails)}(). Processing size for folder '{folder.DisplayName
                }' messages between {messageBeginIndex} and {messageBeginIndex + messages.Count}.");
            }

            // A folder is selected when at least one message passed, so with filters a folder
            // whose messages all fail ends deselected.
            resultFolder.Selected = resultFolder.MessageIds.Any();
            var elapsedTime = DateTime.Now - start;
            Log.Info($"Sum of message sizes for folder '{folder.DisplayName}': {resultFolder.Size:n0}. Completed in {elapsedTime}.");
        }

        /// <summary>
        /// Builds one PST's folder tree, flattens it into the result list, copies errors and
        /// counts, and sends a completion status for the file.
        /// </summary>
        private GetFoldersAsListResult GetFoldersAsList(string pstFilePath, Guid guid, int threadId, ICancelToken cancelToken = null)
        {
            var start = DateTime.Now;
            var result = new GetFoldersAsListResult();
            var folderList = new List<IPstFolder>();
            // Progress details start with only the file name; GetFolderStructure and the walk fill
            // in folder and size figures.
            var details = new GetFoldersDetails { CurrentFile = Path.GetFileName(pstFilePath) };

            var folderStructureResult = GetFolderStructure(pstFilePath, guid, threadId, details, cancelToken);
            result.AddErrors(folderStructureResult.Errors.GetErrors());
            result.FolderCount = folderStructureResult.FolderCount;
            result.MessageCount = folderStructureResult.MessageCount;

            // A cancel during the tree build keeps the empty folder list; FoldersAsList is then an
            // empty list, not null.
            if (cancelToken != null && cancelToken.RequestCancel)
            {
                Log.Info($"{nameof(PstWrangler)}.{nameof(GetFoldersAsList)}(). Cancel requested while processing PST '{pstFilePath}'.");
                result.Cancelled = true;
                details.FileCancelled = true;
            }
            else if (folderStructureResult.FolderStructure == null)
            {
                folderList = null;
            }
            else
            {
                FolderStructureToList(folderStructureResult.FolderStructure, folderList, cancelToken);

                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    Log.Info($"{nameof(PstWrangler)}.{nameof(GetFoldersAsList)}(). Cancel requested while converting folder structure to list for PST '{pstFilePath}'.");
                    result.Cancelled = true;
                    details.FileCancelled = true;
                }
            }

            // FileCompleted is set even after a cancel or failure, so the monitor's
            // SetCompletedStatus is called for every PST a worker takes.
            details.FileCompleted = true;
            UpdateGetFoldersStatus(threadId, guid, details);

            result.FoldersAsList = folderList;
            result.SetSuccessBasedOnErrors();
            var elapsedTime = DateTime.Now - start;
            Log.Info($"{nameof(PstWrangler)}.{nameof(GetFoldersAsList)}(). Completed in {elapsedTime}.");
            result.ElapsedTime = elapsedTime;
            return result;
        }

        /// <summary>
        /// Worker loop for folder listing: takes PSTs one at a time until none can be acquired,
        /// reads each on an inner task it waits for, and then stores the result.
        /// </summary>
        private void GetFoldersTask(ICancelToken cancelToken)
        {
            var start = DateTime.Now;
            Log.Info($"Starting {nameof(PstWrangler)}.{nameof(GetFoldersTask)}().");
            bool found;
            var processedCount = 0;
            // Task.CurrentId is set inside the task started by RunGetFoldersTasks; int.MaxValue
            // applies only when run outside a task. This id keys _filesInProcess.
            var taskId = Task.CurrentId ?? Int32.MaxValue;

            do
            {
                found = AcquirePstForFolderRetrieval(taskId, out var pstFilePath);
                
                // continue jumps to the while test, which is false here, so the loop ends.
                if (!found)
                {
                    continue;
                }
                 
                processedCount++;
                // A new guid per PST keys that file's progress in _getFoldersStatus and ties its
                // log lines together.
                var guid = Guid.NewGuid();
                Log.Debug($"{nameof(PstWrangler)}.{nameof(GetFoldersTask)}(). Thread {taskId} is now using guid: {guid}.");
                // The inner task is waited on at once, so each worker still reads a single PST at
                // a time.
                var task = Task<GetFoldersAsListResult>.Factory.StartNew(() =>
                                                                         {
                                                                             return GetFoldersAsList(pstFilePath, guid, taskId, cancelToken);
                                                                         });
                                                                             task.Wait();
                                                                                 var result = task.Result;
                                                                                 // InputFilePath is set here rather than in
                                                                                 // GetFoldersAsList, so every worker result names its
                                                                                 // input.
                                                                                 result.InputFilePath = pstFilePath;
                                                                                 // Overwrites the Cancelled value set by
                                                                                 // GetFoldersAsList with the token's state after the
                                                                                 // PST finished.
                                                                                 result.Cancelled = cancelToken?.RequestCancel ?? false;
                                                                                 // Stores the result and frees the path before the
                                                                                 // next acquire attempt.
                                                                                 FinishGetFoldersTaskProcessing(taskId, result);
            } while (found);

            var elapsedTime = DateTime.Now - start;
            Log.Debug($"{nameof(PstWrangler)}.{nameof(GetFoldersTask)}(). Thread {Task.CurrentId} processed {processedCount} PSTs in {elapsedTime}.");
        }
        /// <summary>
        /// Opens one PST, creates its root PstFolder at depth 0 with its own messages summed, then
        /// walks the subfolders to build the tree while accumulating message and folder counts.
        /// </summary>
        private GetFolderStructureResult GetFolderStructure(string pstFilePath, Guid guid, int threadId, GetFoldersDetails details, ICancelToken cancelToken = null)
        {
            var start = DateTime.Now;
            var result = new GetFolderStructureResult();

            // A blank path returns a null structure with no error added.
            if (string.IsNullOrWhiteSpace(pstFilePath))
            {
                result.FolderStructure = null;
            }
            else
            {
                try
                {
                    // The storage is disposed when the try block exits, so the entire walk runs
                    // inside it.
                    using var folderStorage = PstUtilities.OpenPst(pstFilePath, out var error, out var warning);

                    if (!string.IsNullOrEmpty(warning))
                    {
                        result.AddWarning(warning);
                    }

                    // A cancel seen right after opening leaves FolderStructure null and adds no
                    // error.
                    if (cancelToken != null && cancelToken.RequestCancel)
                    {
                        Log.Info($"{nameof(PstWrangler)}.{nameof(GetFolderStructure)}(). Cancel requested while processing PST '{pstFilePath}'.");
                        result.Cancelled = true;
                    }
                    else if (null == folderStorage)
                    {
                        string nullStorageError = $"{nameof(PstWrangler)}.{nameof(GetFolderStructure)}(). Storage was null for PST {pstFilePath}.";
                        result.AddError(new ErrorData { Description = nullStorageError, Exception = new Exception(error), InputFile = pstFilePath});
                    }
                    else
                    {
                        var baseInfo = folderStorage.RootFolder;
                        // Progress counts start from the root: one folder, and the root's message
                        // count.
                        details.FileFoldersCount = 1;
                        details.CurrentFolder = baseInfo.DisplayName;
                        details.CurrentFolderMessages = baseInfo.ContentCount;
                        var pstFolder = new PstFolder
                                        {
                                            Name                 = baseInfo.DisplayName,
                                            EntryId              = baseInfo.EntryIdString,
                                            MessageCount         = 0,
                                            Size                 = 0L,
                                            FilteredMessageCount = 0,
                                            FilteredSize         = 0L,
                                            Filtered             = (_filters != null),
                                            Depth                = 0,
                                        };
                        GetFolderAndMessageDetails(baseInfo, pstFolder, guid, threadId, details);
                        result.MessageCount = pstFolder.MessageCount;
                        // The root counts as one folder; the walk adds one for every subfolder it
                        // creates.
                        result.FolderCount  = 1;
                        result.FolderStructure = pstFolder;

                        // Children are added only when the root reports subfolders; otherwise the
                        // tree is the root alone.
                        if (baseInfo.HasSubFolders)
                        {
                            WalkSubfoldersToRead(pstFolder, baseInfo, guid, 0, threadId, details, cancelToken, result);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Open failures and anything thrown by the walk become an error on the result;
                    // FolderStructure may already hold a partial tree at that point.
                    result.AddError(new ErrorData { Description = $"{nameof(PstWrangler)}.{nameof(GetFolderStructure)}(). Exception thrown while trying to open PST " + pstFilePath, Exception = e, InputFile = pstFilePath});
                    Log.Error($"{nameof(PstWrangler)}.{nameof(GetFolderStructure)}(). Exception: {e.ToLogMessage()}");
                }
            }

            result.SetSuccessBasedOnErrors();
            var elapsedTime = DateTime.Now - start;
            Log.Info($"{nameof(PstWrangler)}.{nameof(GetFolderStructure)}(). Completed in {elapsedTime}.");
            result.ElapsedTime = elapsedTime;
            return result;
        }

        /// <summary>
        /// The search is rerun only when the runner's path is null or empty; either way
        /// ScanPstInstallationStatus decides the answer, so only version 16 returns true.
        /// </summary>
        private bool IsScanPstInstalled()
        {
            if (string.IsNullOrEmpty(_scanPstRunner.ScanPstInstallPath))
            {
                SetScanPstInstallationPath();

                if (ScanPstInstallationStatus != ScanPstInstallationStatus.Installed)
                {
                    return false;
                }
            }

            return ScanPstInstallationStatus == ScanPstInstallationStatus.Installed;
        }

        /// <summary>
        /// Starts the worker count that ApiUtilities derives from maxThreads and the number of
        /// valid PSTs, waits for them all, and rethrows any failure after logging it.
        /// </summary>
        private void RunGetFoldersTasks(int maxThreads, ICancelToken cancelToken)
        {
            var inputCount = _getFoldersInput.Count;
            GetFoldersThreadCount = ApiUtilities.GetThreadCountForParallelActivity(maxThreads, inputCount);
            Log.Info($"Number of PSTs: {inputCount}.");
            Log.Info($"Performing PST folder retrieval using {GetFoldersThreadCount} threads.");
            var tasks = new List<Task>();

            for (var i = 0; i < GetFoldersThreadCount; i++)
            {
                var task = Task.Factory.StartNew(() => { GetFoldersTask(cancelToken); });
                tasks.Add(task);
            }
            try
            {
                Task.WaitAll(tasks.ToArray());
                Log.Debug($"All {nameof(GetFoldersTask)}() instances completed.");
            }
            catch (Exception e)
            {
                Log.Error($"{nameof(PstWrangler)}.{nameof(RunGetFoldersTasks)}() threw an exception : {e.ToLogMessage()}");
                throw;
            }
        }

        /// <summary>
        /// Scan worker: takes paths from _pstsToScan until the list is empty, runs one scan at a
        /// time, and saves each result by path.
        /// </summary>
        private void RunScanWithoutRepairTask()
        {
            var taskId = Task.CurrentId ?? Int32.MaxValue;
            bool found;
            var processedCount = 0;

            do
            {
                found = AcquirePstToScan(out var pstFilePath);

                if (!found)
                {
                    continue;
                }

                var guid                = Guid.NewGuid();
                Log.Debug($"{nameof(PstWrangler)}.{nameof(RunScanWithoutRepairTask)}(). Thread {taskId} is now using guid: {guid}, and has acquired the PST '{pstFilePath}' for processing.");
                // Task.Run unwraps the async method's task, so task.Result is the ScanPstResult;
                // Wait blocks this worker until the polling loop ends.
                var task = Task.Run(() =>
                                    {
                                        return ScanWithoutRepairTask(pstFilePath, guid);
                                    });
                task.Wait();
                var scanResult          = task.Result;
                // The guid is set on the result after the scan, so the saved result matches this
                // worker's log lines.
                scanResult.Guid         = guid;

                LogResults(scanResult);
                Log.Info($"{nameof(PstWrangler)}.{nameof(RunScanWithoutRepairTask)}(). Scan finished for '{pstFilePath}', guid: {guid}.");
                UpdateScanPstResults(pstFilePath, scanResult, guid);
                processedCount++;
            } while (found);

            Log.Info($"{nameof(PstWrangler)}.{nameof(RunScanWithoutRepairTask)}() completed for thread {taskId}. {processedCount} file{(processedCount == 1 ? " was" : "s were")} processed.");
        }

        /// <summary>
        /// Repair version of the scan worker; createBackup is passed to every repair this worker
        /// runs.
        /// </summary>
        private void RunScanWithRepairTask(bool createBackup)
        {
            var taskId = Task.CurrentId ?? Int32.MaxValue;
            bool found;
            var processedCount = 0;

            do
            {
                found = AcquirePstToScan(out var pstFilePath);

                if (!found)
                {
                    continue;
                }

                var guid                = Guid.NewGuid();
                Log.Debug($"{nameof(PstWrangler)}.{nameof(RunScanWithRepairTask)}(). Thread {taskId} is now using guid: {guid}, and has acquired the PST '{pstFilePath}' for processing.");
                var task = Task.Run(() =>
                                    {
                                        return ScanWithRepairTask(pstFilePath, createBackup, guid);
                                    });
                task.Wait();
                var scanResult = task.Result;
                scanResult.Guid     = guid;
                LogResults(scanResult);
                Log.Info(scanResult.Cancelled ? $"{nameof(PstWrangler)}.{nameof(RunScanWithRepairTask)}(). Scan cancelled for '{pstFilePath}', guid: {guid}." : $"{nameof(PstWrangler)}.{nameof(RunScanWithRepairTask)}(). Scan finished for '{pstFilePath}', guid: {guid}.");
                Log.Info($"{nameof(PstWrangler)}.{nameof(RunScanWithRepairTask)}(). Scan finished for '{pstFilePath}', guid: {guid}.");
                UpdateScanPstResults(pstFilePath, scanResult, guid);
                processedCount++;
            } while (found);

            Log.Info($"{nameof(PstWrangler)}.{nameof(RunScanWithRepairTask)}() completed for thread {taskId}. {processedCount} file{(processedCount == 1 ? " was" : "s were")} processed.");
        }

        /// <summary>
        /// Starts a scan through the runner, then polls the returned result every 500 ms until its
        /// ScanFinished or Cancelled flag is true, and returns that same object.
        /// </summary>
        private async Task<ScanPstResult> ScanWithoutRepairTask(string pstFilePath, Guid guid)
        {
            var result = _scanPstRunner.ScanWithoutRepair(pstFilePath, guid);

            do
            {
                // The loop waits at least one interval, even when the result is already finished
                // on return.
                await Task.Delay(TimeSpan.FromMilliseconds(500));
            } while (!result.ScanFinished && !result.Cancelled);

            return result;
        }

        /// <summary>
        /// Same polling as ScanWithoutRepairTask, with the runner's repair call and the backup
        /// flag.
        /// </summary>
        private async Task<ScanPstResult> ScanWithRepairTask(string pstFilePath, bool createBackup, Guid guid)
        {
            var result = _scanPstRunner.ScanWithRepair(pstFilePath, createBackup, guid);

            do
            {
                await Task.Delay(TimeSpan.FromMilliseconds(500));
            } while (!result.ScanFinished && !result.Cancelled);

            return result;
        }

        /// <summary>
        /// Searches for scanpst.exe version by version, newest first, trying both Program Files
        /// roots and, in each, the plain and Root layouts; the first hit sets the status and stops
        /// the search.
        /// </summary>
        private void SetScanPstInstallationPath()
        {
            var scanPstInstalledPath    = string.Empty;
            // Reset first, so a repeat search that finds nothing reports NotInstalled rather than
            // an earlier result.
            ScanPstInstallationStatus   = ScanPstInstallationStatus.NotInstalled;

            foreach (var version in OfficeVersions)
            {
                foreach (var programFileLocation in ProgramFileLocations)
                {
                    // First candidate, for example <Program Files>\Microsoft
                    // Office\Office16\scanpst.exe.
                    scanPstInstalledPath    = Path.Combine(programFileLocation, string.Format(ScanPstLocationTemplate, string.Empty, version));

                    if (!ApiUtilities.FileExists(scanPstInstalledPath))
                    {
                        // Second candidate in the same root, with the Root layout: <Program
                        // Files>\Microsoft Office\Root\Office16\scanpst.exe.
                        scanPstInstalledPath    = Path.Combine(programFileLocation, string.Format(ScanPstLocationTemplate, RootSubDirectory, version));

                        if (!ApiUtilities.FileExists(scanPstInstalledPath))
                        {
                            continue;
                        }
                    }

                    Log.Info($"{nameof(PstWrangler)}.{nameof(SetScanPstInstallationPath)}(). The file scanpst.exe was found in the directory '{Path.GetDirectoryName(scanPstInstalledPath)}'.");
                    // Only version 16 counts as Installed. An older scanpst.exe is recorded as
                    // OlderVersion, and the scan methods then refuse to run.
                    ScanPstInstallationStatus = (version == CommandLineVersion) ? ScanPstInstallationStatus.Installed : ScanPstInstallationStatus.OlderVersion;
                    // Leaves the Program Files loop; the check below then leaves the version loop.
                    break;
                }

                // Logged once per version tried, so a machine without scanpst.exe gets four
                // NotInstalled lines.
                Log.Info($"{nameof(PstWrangler)}.{nameof(SetScanPstInstallationPath)}(). The status of the version of scanpst.exe is {ScanPstInstallationStatus}.");
                if (ScanPstInstallationStatus != ScanPstInstallationStatus.NotInstalled)
                {
                    break;
                }
            }

            // When nothing is found this is the last path tried (the Root variant for version 12
            // under the 32-bit root), not an empty string, so ScanPstInstallationStatus, not the
            // path, tells whether scanpst.exe exists.
            _scanPstRunner.ScanPstInstallPath = scanPstInstalledPath;
        }

        /// <summary>
        /// Refreshes the elapsed time in details; when a listing has a monitor, stores the details
        /// under the PST's guid and sends the combined status to the monitor. It locks
        /// _getFoldersStatus first and _getFoldersMonitor second.
        /// </summary>
        private void UpdateGetFoldersStatus(int                 threadId,
                                            Guid guid,
                                            GetFoldersDetails   details)
        {
            details.UpdateElapsedTime();

            // Without a monitor only a debug line is written and nothing is stored in
            // _getFoldersStatus.
            if (_getFoldersMonitor == null || _getFoldersResults == null)
            {
                Log.Debug($"Status details for threadId: {threadId}. ElapsedTime: {details.ElapsedTime}; CurrentFile: {details.CurrentFile}; CurrentFolder: {details.CurrentFolder}; CurrentFolderMessages: {details.CurrentFolderMessages}; CurrentFolderSize: {details.CurrentFolderSize}; FileFoldersCount: {details.FileFoldersCount}; FileFoldersSize: {details.FileFoldersSize}; FileCancelled: {details.FileCancelled}; FileCompleted: {details.FileCompleted}.");
                return;
            }

            bool updateStatus           = false;
            bool sendDetailsToMonitor   = false;
            var timeOut                 = TimeSpan.FromMilliseconds(LockTimeout);

            try
            {
                while (!updateStatus)
                {
                    Monitor.TryEnter(_getFoldersStatus, timeOut, ref updateStatus);
                    if (!updateStatus)
                    {
                        continue;
                    }

                    _getFoldersStatus.AddDetails(guid, details);

                    try
                    {
                        while (!sendDetailsToMonitor)
                        {
                            Monitor.TryEnter(_getFoldersMonitor, timeOut, ref sendDetailsToMonitor);
                            if (!sendDetailsToMonitor)
                            {
                                continue;
                            }

                            // A completed file reports through SetCompletedStatus instead of
                            // UpdateStatus; continue then ends the loop because the lock is
                            // already held.
                            if (details.FileCompleted)
                            {
                                _getFoldersMonitor.SetCompletedStatus(_getFoldersStatus);
                                continue;
                            }

                            _getFoldersMonitor.UpdateStatus(_getFoldersStatus);
                        }
                    }
                    finally
                    {
                        if (sendDetailsToMonitor)
                        {
                            Monitor.Exit(_getFoldersMonitor);
                        }
                    }
                }
            }
            finally
            {
                if (updateStatus)
                {
                    Monitor.Exit(_getFoldersStatus);
                }
            }
        }

        /// <summary>
        /// Stores a scan result by path under a lock. If the path already has a result, the first
        /// one stays and gets a warning, and the new result is discarded.
        /// </summary>
        void UpdateScanPstResults(string pstFilePath, ScanPstResult result, Guid guid)
        {
            var isLockProcessingAcquired    = false;
            var timeOut                     = TimeSpan.FromMilliseconds(LockTimeout);

            try
            {
                while (!isLockProcessingAcquired)
                {
                    Monitor.TryEnter(_scanResultsByFilePath, timeOut, ref isLockProcessingAcquired);
                    if (!isLockProcessingAcquired)
                    {
                        continue;
                    }

                    if (_scanResultsByFilePath.ContainsKey(pstFilePath))
                    {
                        string error = $"{nameof(PstWrangler)}.{nameof(UpdateScanPstResults)}(). Results for running SCANPST.EXE on the file '{pstFilePath}' have already been saved.";
                        Log.Warning(error);
                        _scanResultsByFilePath[pstFilePath].AddWarning(error);
                    }
                    else
                    {
                        _scanResultsByFilePath.Add(pstFilePath, result);
                        Log.Info($"{nameof(PstWrangler)}.{nameof(UpdateScanPstResults)}(). Updated results for PST '{pstFilePath}' processed by thread with guid {guid}.");
                    }
                }
            }
            finally
            {
                if (isLockProcessingAcquired)
                {
                    Monitor.Exit(_scanResultsByFilePath);
                }
            }
        }

        /// <summary>
        /// Checks one options entry in a fixed order and stops at the first failure, adding one
        /// error and setting Success false on result. The order is: input path set, file exists,
        /// PST opens as Normal, base output path set, exists and is a directory, output name set
        /// and valid, at least one folder listed.
        /// </summary>
        private bool VerifyOutputOptionsValues(IOutputOptions outputOptions, BaseResult result, string callingMethod)
        {
            if (string.IsNullOrEmpty(outputOptions.InputFilePath))
            {
                var error = $"{ nameof(PstWrangler) }.{ callingMethod }(). The '{ nameof(OutputOptions.InputFilePath) }' " +
                            $"property of the '{ nameof(outputOptions) }' parameter cannot be null or empty.";
                var exception = new ArgumentNullException(error, nameof(OutputOptions.InputFilePath));
                
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData { Description = error, Exception = exception });
                result.Success = false;
                return false;
            }
            if (!ApiUtilities.FileExists(outputOptions.InputFilePath))
            {
                var error = $"{ callingMethod }(). The file in the '{ nameof(OutputOptions.InputFilePath) }' " +
                            $"property ({ outputOptions.InputFilePath }) of the '{ nameof(outputOptions) }' parameter does not exist.";
                var exception = new ArgumentException(error, nameof(OutputOptions.InputFilePath));
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData
                                {
                                    Description = error,
                                    Exception   = exception,
                                    InputFile   = outputOptions.InputFilePath,
                                });
                result.Success  = false;
                return false;
            }
            // Opens and walks the input PST, so an in-use or corrupt input is rejected here before
            // any output check.
            var pstStatus = GetPstStatus(outputOptions.InputFilePath);

            if (pstStatus.Status != PstStatus.Normal)
            {
                var error = $"{ callingMethod }(). The '{ nameof(OutputOptions.InputFilePath) }' " +
                            $"property ({ outputOptions.InputFilePath }) of the '{ nameof(outputOptions) }' parameter does not represent a PST that can be processed.";
                var exception = new ArgumentException(error, nameof(OutputOptions.InputFilePath));
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData
                                {
                                    Description = error,
                                    Exception   = exception,
                                    InputFile   = outputOptions.InputFilePath,
                                });
                result.Success  = false;
                return false;
            }
            if (string.IsNullOrEmpty(outputOptions.BaseOutputPath))
            {
                var error = $"{ nameof(PstWrangler) }.{ callingMethod }(). The '{ nameof(OutputOptions.BaseOutputPath) }' " +
                            $"property of the '{ nameof(outputOptions) }' parameter cannot be null or empty.";
                var exception = new ArgumentNullException(error, nameof(OutputOptions.BaseOutputPath));
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData { Description = error, Exception = exception });
                result.Success = false;
                return false;
            }
            if (!ApiUtilities.DirectoryExists(outputOptions.BaseOutputPath))
            {
                var error = $"{ callingMethod }(). The directory in the '{ nameof(OutputOptions.BaseOutputPath) }' " +
                            $"property ({ outputOptions.BaseOutputPath }) of the '{ nameof(outputOptions) }' parameter does not exist.";
                var exception   = new ArgumentException(error, nameof(OutputOptions.BaseOutputPath));
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData { Description = error, Exception = exception });
                result.Success  = false;
                return false;
            }
            // Checked after DirectoryExists, so GetAttributes runs only on an existing path, which
            // must carry the Directory attribute.
            if ((File.GetAttributes(outputOptions.BaseOutputPath) & FileAttributes.Directory) != FileAttributes.Directory)
            {
                var error       = $"{ callingMethod }(). The '{ nameof(OutputOptions.BaseOutputPath) }' " +
                                  $"property ({ outputOptions.BaseOutputPath }) of the '{ nameof(outputOptions) }' parameter is not a valid path.";
                var exception   = new ArgumentException(error, nameof(OutputOptions.BaseOutputPath));
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData { Description = error, Exception = exception });
                result.Success  = false;
                return false;
            }
            if (string.IsNullOrEmpty(outputOptions.OutputFileName))
            {
                var error       = $"{ nameof(PstWrangler) }.{ callingMethod }(). The '{ nameof(OutputOptions.OutputFileName) }' " +
                                  $"property of the '{ nameof(outputOptions) }' parameter cannot be null or empty.";
                var exception   = new ArgumentNullException(error, nameof(OutputOptions.OutputFileName));
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData { Description = error, Exception = exception });
                result.Success  = false;
                return false;
            }
            // Name validity is judged by ApiUtilities.IsValidFileName; an invalid name is reported
            // as out of range.
            if (!ApiUtilities.IsValidFileName(outputOptions.OutputFileName))
            {
                var error       = $"{ nameof(PstWrangler) }.{ callingMethod }(). The '{ nameof(OutputOptions.OutputFileName) }' " +
                                  $"property ({ outputOptions.OutputFileName }) of the '{ nameof(outputOptions) }' parameter must be a valid Windows file name.";
                var exception   = new ArgumentOutOfRangeException(error, nameof(OutputOptions.OutputFileName));
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData { Description = error, Exception = exception });
                result.Success  = false;
                return false;
            }
            // Only checks that the list has entries; folders whose Selected flag is false still
            // count.
            if (!outputOptions.SelectedFolders.Any())
            {
                var error = $"{ nameof(PstWrangler) }.{ callingMethod }(). The '{ nameof(OutputOptions.SelectedFolders) }' " +
                            $"property of the '{ nameof(outputOptions) }' parameter cannot be empty.";
                var exception   = new ArgumentNullException(error, nameof(OutputOptions.SelectedFolders));
                Log.Error($@"{ nameof(PstWrangler) }.{ callingMethod }(). Exception: { exception.ToLogMessage() }");
                result.AddError(new ErrorData { Description = error, Exception = exception });
                result.Success  = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recursively adds a PstFolder under parent for each subfolder of parentInfo, summing its
        /// messages and extending the result's counts; depth and the ancestor name list grow by one
        /// level per call.
        /// </summary>
        private void WalkSubfoldersToRead(IPstFolder parent,
                                         FolderInfo parentInfo,
                                         Guid guid,
                                         int depth,
                                         int threadId,
                                         GetFoldersDetails details,
                                         ICancelToken cancelToken,
                                         GetFolderStructureResult result)
        {
            // Counted once per call, that is once per folder that has subfolders, and before the
            // cancel check.
            details.FileFoldersCount++;

            if (cancelToken != null && cancelToken.RequestCancel)
            {
                Log.Info($"{nameof(PstWrangler)}.{nameof(WalkSubfoldersToRead)}(). Cancel requested while processing folder '{parent.Name}'.");
                result.Cancelled = true;
                return;
            }

            // Children of the root get depth 1, their children depth 2.
            depth++;
            IEnumerable<FolderInfo> subFolders;

            try
            {
                subFolders = parentInfo.EnumerateFolders();
            }
            catch (Exception e)
            {
                // An enumeration failure records an error and skips only this folder's children;
                // callers carry on with their remaining siblings.
                var error = $"{nameof(PstWrangler)}.{nameof(WalkSubfoldersToRead)}() - enumerating child folders threw an exception. Cannot continue walking PST structure. ";
                Log.Error(error + e.ToLogMessage());
                result.AddError(new ErrorData { Description = error, Exception = e });
                return;
            }

            foreach (var subFolderInfo in subFolders)
            {
                // Checked before every subfolder, so a cancel leaves the remaining siblings out of
                // the tree.
                if (cancelToken != null && cancelToken.RequestCancel)
                {
                    Log.Debug($"{nameof(PstWrangler)}.{nameof(WalkSubfoldersToRead)}(). Cancel requested while processing folder '{subFolderInfo.DisplayName}'.");
                    result.Cancelled = true;
                    return;
                }

                details.CurrentFolder = subFolderInfo.DisplayName;
                var pstFolder = new PstFolder
                                {
                                    Name                 = subFolderInfo.DisplayName,
                                    EntryId              = subFolderInfo.EntryIdString,
                                    MessageCount         = 0,
                                    Size                 = 0L,
                                    FilteredMessageCount = 0,
                                    FilteredSize         = 0L,
                                    Filtered             = (_filters != null),
                                    Depth                = depth,
                                    ParentEntryId        = parent.EntryId,
                                };

                // Copies the parent's ancestors and then adds the parent's name, so for Root >
                // Inbox > Projects, Projects gets Root and Inbox, in that order.
                if (parent.ParentFolders.Any())
                {
                    foreach (var grandParent in parent.ParentFolders)
                    {
                        pstFolder.ParentFolders.Add(grandParent);
                    }
                }

                pstFolder.ParentFolders.Add(parent.Name);
                GetFolderAndMessageDetails(subFolderInfo, pstFolder, guid, threadId, details);
                // Result counts grow as folders are added, so a walk cut short by a cancel or
                // error still reports what was read.
                result.MessageCount += pstFolder.MessageCount;
                result.FolderCount++;
                parent.Children.Add(pstFolder);

                // Recurses only into folders that report subfolders, passing the new PstFolder as
                // the parent.
                if (subFolderInfo.HasSubFolders)
                {
                    WalkSubfoldersToRead(pstFolder, subFolderInfo, guid, depth, threadId, details, cancelToken, result);
                }
            }
        }

        #endregion
    }
}
