/*
 * Runs an external PST scan tool as a child process, one call per file, and tracks its progress by
 * reading the log file the tool writes. Each scan first registers status details under a
 * caller-supplied guid and a fresh parameters and result entry under the file path, then starts a
 * thread-pool task that launches and waits on the process alongside an async loop that polls and
 * parses the log. The process's Exited handler, the wait-loop timeout and, when a cancel token is
 * set, a cancel watcher each finalise the shared result and status entries. InitializeScanStatus
 * must be called first, because it creates the three dictionaries and the aggregate status that
 * every other step locks and updates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Data.Wrangler.API.DataObjects;
using Data.Wrangler.API.Enums;
using Data.Wrangler.API.Interfaces.Common;
using Data.Wrangler.API.Interfaces.Monitors;
using Data.Wrangler.API.Interfaces.Tools;
using Data.Wrangler.API.Results;
using Data.Wrangler.API.Status;
using VELMELIA.Logging;

namespace Data.Wrangler.API.Tools
{
    /// <summary>
    /// Tool for repairing or otherwise scanning PST files
    /// </summary>
    internal class ScanPstRunner : IScanPstRunner
    {
        #region Constants

        /// <summary>
        /// Upper bound on how long RunScanPst waits for the Exited handler, in milliseconds; at 500
        /// ms per pass the loop gives up after 1800 sleeps, which is 15 minutes.
        /// </summary>
        private const int MaximumSleepTime = 900000;
        /// <summary>
        /// Format string shared by both scan modes; {0} receives the PST path, so a path "C:\a.pst"
        /// gives -silent -log replace -file "C:\a.pst", to which the mode-specific suffix below is
        /// appended.
        /// </summary>
        private const string ScanPstCommonParameters = "-silent -log replace -file \"{0}\"";
        private const string ScanPstWithoutRepairParam = " -no repair";
        private const string ScanPstWithRepairBackupParam = " -backupfile \"{0}\"";
        private const string ScanPstWithRepairParam = " -rescan 20";
        /// <summary>
        /// Poll interval used both as the Monitor.TryEnter timeout in every lock loop and as the
        /// delay between log reads and wait-loop passes.
        /// </summary>
        private const int SleepTimeIncrement = 500;

        #endregion

        #region Private Instance Variables

        /// <summary>
        /// Per-file launch settings keyed by PST path; a second scan of the same path replaces the
        /// entry, and the Exited handler searches it to find which file a finished process belongs
        /// to.
        /// </summary>
        IDictionary<string, ScanParameters> _scanParameters;
        /// <summary>
        /// Per-file results keyed by PST path; the object returned by the scan methods is the
        /// instance stored here, which the background tasks keep filling in after the call returns.
        /// </summary>
        IDictionary<string, ScanPstResult> _scanResults;
        /// <summary>
        /// Live progress details keyed by the caller's guid, read and rewritten by the log reader
        /// and pushed to ScanStatus and the progress monitor.
        /// </summary>
        IDictionary<Guid, ScanPstStatusDetails> _scanStatusDetails;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of the ScanPstRunner object.
        /// </summary>
        public ScanPstRunner()
        {
            // A null token makes each scan take the path with no cancel watcher.
            CancelToken = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// When set, each scan also waits on WaitForCancel and can kill the running process once
        /// RequestCancel becomes true.
        /// </summary>
        public ICancelToken CancelToken { get; set; }

        /// <summary>
        /// When null, status updates are only written to the debug log instead of being sent to a
        /// monitor.
        /// </summary>
        public IScanPstMonitor ProgressMonitor { get; set; }

        /// <summary>
        /// Used as the executable name when the scan process is started.
        /// </summary>
        public string ScanPstInstallPath { get; set; }

        /// <summary>
        /// Aggregate counters for the whole batch; also used as a lock object when details are
        /// added and passed to the monitor.
        /// </summary>
        public ScanPstStatus ScanStatus { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before any scan: it replaces all three dictionaries, discarding earlier
        /// entries, and starts new counters with TotalFiles set to fileCount and the completed and
        /// repaired counts starting from zero.
        /// </summary>
        public void InitializeScanStatus(int fileCount)
        {
            _scanParameters = new Dictionary<string, ScanParameters>();
            _scanResults = new Dictionary<string, ScanPstResult>();
            _scanStatusDetails = new Dictionary<Guid, ScanPstStatusDetails>();

            ScanStatus = new ScanPstStatus { TotalFiles = fileCount };
        }

        /// <summary>
        /// Returns almost at once: the run method it calls is async void and yields at its first
        /// await, so the returned result usually has ScanFinished false and is completed later in
        /// place.
        /// </summary>
        public ScanPstResult ScanWithoutRepair(string pstFilePath, Guid guid)
        {
            // The log path is the lower-cased PST path with ".pst" swapped for ".log", for example
            // "D:\Mail\Box.PST" becomes "d:\mail\box.log"; ReadLogFile polls this path.
            var logFilePath = pstFilePath.ToLowerInvariant().Replace(".pst", ".log");
            // FileInfo.Length throws FileNotFoundException when the PST does not exist, so a
            // missing file fails here before anything is registered.
            var originalFileSize = new FileInfo(pstFilePath).Length;
            var details = new ScanPstStatusDetails
            {
                FilePath = pstFilePath,
                LogFilePath = logFilePath,
                OriginalFileSize = originalFileSize
            };

            var lockTaken = false;
            var timeout = TimeSpan.FromMilliseconds(SleepTimeIncrement);
            try
            {
                // Retries TryEnter in 500 ms slices until the lock is held; the body then runs
                // exactly once because lockTaken is true afterwards, and the finally releases the
                // lock even if Add throws.
                while (!lockTaken)
                {
                    Monitor.TryEnter(_scanStatusDetails, timeout, ref lockTaken);
                    if (!lockTaken)
                        continue;
                    // Dictionary.Add throws on a guid already present, so each guid may be used
                    // for only one scan between calls to InitializeScanStatus.
                    _scanStatusDetails.Add(guid, details);
                    Log.Info("Creating ScanPstStatusDetails object for guid: {0}.", guid);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_scanStatusDetails);
                }
            }

            var scanParams = new ScanParameters
            {
                EventHandled = false,
                WithRepair = false,
                ScanParamString = string.Format(ScanPstCommonParameters, pstFilePath) + ScanPstWithoutRepairParam,
                Status = Enums.ScanStatus.NotStarted
            };

            Log.Info("ScanPstRunner.ScanWithoutRepair(). Guid: {0}. Parameters: '{1}'.", guid, scanParams);

            // Must precede the run call, because RunScanPst and GetResults index both dictionaries
            // by this path and would throw KeyNotFoundException without the entries.
            UpdateParametersAndResults(pstFilePath, scanParams);

            // The token is read once here, so setting CancelToken later does not change the path
            // of a scan already started.
            if (CancelToken == null)
            {
                RunScanPstWithoutCancel(pstFilePath, guid);
            }
            else
            {
                RunScanPstWithCancel(pstFilePath, guid);
            }

            // The result object was just created by UpdateParametersAndResults; it is the live
            // instance that the Exited handler, the timeout branch or the cancel branch fills in
            // later.
            return _scanResults[pstFilePath];
        }

        /// <summary>
        /// Same flow as ScanWithoutRepair, but the arguments request a repair with rescans and,
        /// when createBackup is true, a backup file; the tool then modifies the PST at pstFilePath
        /// in place.
        /// </summary>
        public ScanPstResult ScanWithRepair(string pstFilePath, bool createBackup, Guid guid)
        {
            var logFilePath = pstFilePath.ToLowerInvariant().Replace(".pst", ".log");
            var originalFileSize = new FileInfo(pstFilePath).Length;
            var details = new ScanPstStatusDetails
            {
                FilePath = pstFilePath,
                LogFilePath = logFilePath,
                OriginalFileSize = originalFileSize,
            };

            var lockTaken = false;
            var timeout = TimeSpan.FromMilliseconds(SleepTimeIncrement);
            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(_scanStatusDetails, timeout, ref lockTaken);
                    if (!lockTaken)
                        continue;
                    _scanStatusDetails.Add(guid, details);
                    Log.Info("Creating ScanPstStatusDetails object for guid: {0}.", guid);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_scanStatusDetails);
                }
            }

            var scanParams = new ScanParameters
            {
                EventHandled = false,
                WithRepair = true,
                ScanParamString = string.Format(ScanPstCommonParameters, pstFilePath) + ScanPstWithRepairParam,
                Status = Enums.ScanStatus.NotStarted
            };

            if (createBackup)
            {
                // Path.ChangeExtension replaces only the last extension, so "C:\Mail\Box.pst"
                // yields "C:\Mail\Box.bak.pst".
                var backupFilepath = Path.ChangeExtension(pstFilePath, ".bak.pst");
                scanParams.ScanParamString += string.Format(ScanPstWithRepairBackupParam, backupFilepath);
            }

            Log.Info("ScanPstRunner.ScanWithRepair(). Guid: {0}. Parameters: '{1}'.", guid, scanParams.ScanParamString);

            UpdateParametersAndResults(pstFilePath, scanParams);

            if (CancelToken == null)
            {
                RunScanPstWithoutCancel(pstFilePath, guid);
            }
            else
            {
                RunScanPstWithCancel(pstFilePath, guid);
            }

            return _scanResults[pstFilePath];
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Pulls the latest progress markers from the full log text, using LastIndexOf so the most
        /// recent occurrence of each wins, and writes them into details. Each text value is read up
        /// to the next Environment.NewLine, so a marker on an unterminated last line makes
        /// Substring throw; ReadLogFile catches that and retries on its next pass.
        /// </summary>
        private static void ParseLogFile(ScanPstStatusDetails details)
        {
            var newLine = Environment.NewLine;
            int index;
            int endPlace;
            var logContent = details.CurrentLogEntry;

            // check for the scan number
            index = logContent.LastIndexOf(" - Scan Number ", StringComparison.Ordinal);
            if (index != -1)
            {
                // 15 is the length of " - Scan Number ", so for "... - Scan Number 3" followed by
                // a newline the substring is "3" and CurrentScanNumber becomes 3; non-numeric text
                // leaves the previous number unchanged.
                index += 15; // move to the start of the scan number
                endPlace = logContent.IndexOf(newLine, index, StringComparison.Ordinal);
                int scanNumber;
                if (int.TryParse(logContent.Substring(index, endPlace - index), out scanNumber))
                {
                    details.CurrentScanNumber = scanNumber;
                }
            }

            // check for the current activity
            index = logContent.LastIndexOf("**Beginning ", StringComparison.Ordinal);
            if (index != -1)
            {
                // Skipping only the two asterisks keeps the word "Beginning" in the stored
                // activity text.
                index += 2; // move past the initial double asterisks
                endPlace = logContent.IndexOf(newLine, index, StringComparison.Ordinal);
                details.CurrentActivity = logContent.Substring(index, endPlace - index);
            }

            // check for the sub activity
            index = logContent.LastIndexOf("  **Attempting to ", StringComparison.Ordinal);
            if (index != -1)
            {
                // Four characters are skipped, the two leading spaces and two asterisks, so the
                // sub-activity starts with "Attempting to".
                index += 4; // move past the initial lead-in chars
                endPlace = logContent.IndexOf(newLine, index, StringComparison.Ordinal);
                details.CurrentSubActivity = logContent.Substring(index, endPlace - index);
            }

            // check for a message indicating the repairs are starting
            index = logContent.LastIndexOf("Start Repairing ", StringComparison.Ordinal);
            // These three flags reflect whether each marker appears anywhere in the current log
            // text, so they can return to false if the tool starts a fresh log.
            details.Repairing = index != -1;

            // check for a message indicating the backup completed
            index = logContent.LastIndexOf("Finished backup for ", StringComparison.Ordinal);
            details.BackupCompleted = index != -1;

            // check for a message indicating repair is finished
            index = logContent.LastIndexOf("Finished Repairing ", StringComparison.Ordinal);
            details.Repaired = index != -1;
            // The repaired size is taken from the PST path itself once repair is reported, and is
            // read again on later passes only while it is still zero.
            if (details.Repaired && (details.RepairedFileSize == 0))
            {
                var fileInfo = new FileInfo(details.FilePath);
                var fileSize = fileInfo.Length;
                details.RepairedFileSize = fileSize;
            }

            details.UpdateElapsedTime();
        }

        /// <summary>
        /// Completes a result from the process's redirected streams. ReadToEnd blocks until each
        /// stream is closed, so this is called only from the Exited handler or after the wait loop
        /// has ended.
        /// </summary>
        private void GetResults(string pstFilePath)
        {
            _scanResults[pstFilePath].ScanFinished = true;
            _scanResults[pstFilePath].StdOutput = _scanParameters[pstFilePath].ScanPstProcess.StandardOutput.ReadToEnd();
            _scanResults[pstFilePath].StdError = _scanParameters[pstFilePath].ScanPstProcess.StandardError.ReadToEnd();
            _scanResults[pstFilePath].ElapsedTime = DateTime.Now - _scanParameters[pstFilePath].StartTime;
        }

        /// <summary>
        /// Polls the log every 500 ms while the scan runs, parsing progress and pushing it to the
        /// monitor. Errors are logged and swallowed so the WhenAll in the run methods is not
        /// faulted by log problems.
        /// </summary>
        private async Task ReadLogFile(Guid guid)
        {
            Log.Info("Starting ScanPstRunner.ReadLogFile() for guid: {0}.", guid);
            bool finished = false;

            ScanPstStatusDetails details = null;
            string logFilePath = string.Empty;

            int retryCount = 0;
            var lockTaken = false;
            var timeout = TimeSpan.FromMilliseconds(SleepTimeIncrement);

            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(_scanStatusDetails, timeout, ref lockTaken);
                    if (!lockTaken)
                        continue;
                    // Throws KeyNotFoundException if the guid was never registered; the scan
                    // methods add it before this task starts.
                    details = _scanStatusDetails[guid];
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_scanStatusDetails);
                }
            }

            if (details == null)
            {
                finished = true;
            }

            var logCreated = false;

            // retryCount grows only while the log has not appeared yet, so the loop gives up after
            // 10 empty checks, about five seconds; once the log exists it runs until ScanCompleted
            // is set or the log disappears.
            while (!finished && (retryCount < 10))
            {
                try
                {
                    // RunScanPst sets ScanCompleted after the process exits, times out or fails to
                    // start, and the cancel path sets it too, so this is the normal exit.
                    if (details.ScanCompleted)
                    {
                        finished = true;
                        Log.Info("Exiting ScanPstRunner.ReadLogFile() because scan completed for guid: {0} and log file: '{1}'",
                            guid, logFilePath);
                        await Task.Delay(SleepTimeIncrement);
                        continue;
                    }

                    logFilePath = details.LogFilePath;
                    var fileInfo = new FileInfo(logFilePath);
                    if (fileInfo.Exists)
                    {
                        logCreated = true;
                        details.LogFileSize = fileInfo.Length;
                    }
                    else if (logCreated)
                    {
                        // if the log was created, but doesn't exist now, the application has terminated
                        finished = true;
                    }
                    else
                    {
                        // otherwise, wait until the log file is created
                        Log.Debug("ScanPstRunner.ReadLogFile(). Log file not created yet for guid: {0}. Attempt: {1}",
                            guid, retryCount + 1);
                        // Only the not-yet-created case counts toward the retry limit.
                        retryCount++;
                    }

                    if ((!finished) && logCreated)
                    {
                        try
                        {
                            // FileShare.ReadWrite lets the file be opened while the tool still
                            // holds it for writing; the reader decodes it as UTF-16 little-endian
                            // (Encoding.Unicode) and reads the whole file on each pass.
                            using (var stream = new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (var streamReader = new StreamReader(stream, Encoding.Unicode))
                            {
                                details.CurrentLogEntry = streamReader.ReadToEnd();
                            }

                            // parse the information to get the current scan number, activity, and sub-activity
                            if (!string.IsNullOrEmpty(details.CurrentLogEntry))
                            {
                                // details is the same object already in the dictionary, so the
                                // write-back under the lock stores the same reference again before
                                // the status is published.
                                ParseLogFile(details);
                                lockTaken = false;
                                try
                                {
                                    while (!lockTaken)
                                    {
                                        Monitor.TryEnter(_scanStatusDetails, timeout, ref lockTaken);
                                        if (!lockTaken)
                                            continue;
                                        _scanStatusDetails[guid] = details;
                                    }
                                }
                                finally
                                {
                                    if (lockTaken)
                                    {
                                        Monitor.Exit(_scanStatusDetails);
                                    }
                                }

                                UpdateScanPstStatus(guid);
                            }
                        }
                        catch (Exception ex)
                        {
                            // apparently the log file is locked, so exit and try again
                            Log.Error("ScanPstRunner.ReadLogFile(). Exception thrown while reading log file for guid {0}. Exception details: {1}.",
                                guid, ex.ToLogMessage());
                            // don't throw exception - we don't want main application to be halted because of this
                        }
                    }

                }
                catch (Exception ex)
                {
                    Log.Error("ScanPstRunner.ReadLogFile(). Exception thrown while processing log file for guid: {0}. Exception details: {1}.",
                        guid, ex.ToLogMessage());
                    // don't throw exception - we don't want main application to be halted because of this
                }

                // Paces every pass, including those that ended in a caught exception.
                await Task.Delay(SleepTimeIncrement);
            }

            Log.Info("Exiting ScanPstRunner.ReadLogFile() for guid: {0} and log file: '{1}'.", guid, logFilePath);
        }

        /// <summary>
        /// Runs on a thread-pool thread and blocks it: starts the process, then polls EventHandled
        /// until the Exited handler sets it or the timeout is hit, and finally marks the guid's
        /// details completed.
        /// </summary>
        private void RunScanPst(string pstFilePath, Guid guid)
        {
            _scanParameters[pstFilePath].Status = Enums.ScanStatus.NotStarted;
            var scanType = _scanParameters[pstFilePath].WithRepair ? "with" : "without";

            Log.Info("ScanPstRunner.RunScanPst(). Guid: {0}. Scanning {1} repair for PST: '{2}'.",
                guid, scanType, pstFilePath);

            var elapsedSleepTime = 0;
            _scanParameters[pstFilePath].EventHandled = false;

            // Output and error are redirected so GetResults can capture them after exit; no
            // console window is created.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = ScanPstInstallPath,
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas",
                Arguments = _scanParameters[pstFilePath].ScanParamString,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            // The Process is stored in the parameters entry before use so the Exited handler can
            // match it by Id and the cancel path can kill it; the using disposes it when this
            // method ends.
            using (var process = _scanParameters[pstFilePath].ScanPstProcess = new Process())
            {
                _scanParameters[pstFilePath].StartTime = DateTime.Now;
                try
                {
                    _scanParameters[pstFilePath].ScanPstProcess.StartInfo = processStartInfo;
                    // Exited is raised only when EnableRaisingEvents is true, and it must be set
                    // before Start for the handler to see the exit.
                    _scanParameters[pstFilePath].ScanPstProcess.EnableRaisingEvents = true;
                    _scanParameters[pstFilePath].ScanPstProcess.Exited += ScanPstProcess_Exited;
                    _scanParameters[pstFilePath].ScanPstProcess.Start();
                    _scanParameters[pstFilePath].Status = Enums.ScanStatus.InProgress;
                    _scanStatusDetails[guid].ScanStarted = true;
                }
                catch (Exception ex)
                {
                    Log.Error("ScanPstRunner.RunScanPst(). Guid: {0}. Scanning {1} repair for PST: '{2}', threw the " +
                              "following exception: {3}", guid, scanType, pstFilePath, ex.ToLogMessage());
                    // On a start failure the scan is marked Completed with exit code 1.
                    // EventHandled is set, so the wait loop below ends at once and GetResults
                    // is not run against a process that never started.
                    _scanParameters[pstFilePath].EventHandled = true;
                    _scanResults[pstFilePath].ScanFinished = true;
                    _scanParameters[pstFilePath].Status = Enums.ScanStatus.Completed;
                    _scanResults[pstFilePath].ElapsedTime = DateTime.Now - _scanParameters[pstFilePath].StartTime;
                    _scanResults[pstFilePath].ExitCode = 1;
                }

                // Publishes the started state, or the failed start, to the monitor before the long
                // wait.
                UpdateScanPstStatus(guid);

                // Each pass adds 500 ms before checking, so after 1801 passes elapsedSleepTime is
                // 900500, which exceeds the limit and ends the wait as a timeout with exit code 1.
                while (!_scanParameters[pstFilePath].EventHandled)
                {
                    elapsedSleepTime += SleepTimeIncrement;
                    if (elapsedSleepTime > MaximumSleepTime)
                    {
                        Log.Info("ScanPstRunner.RunScanPst(). Guid: {0}. Scanning {1} repair reached maximum wait time, " +
                                 "{2} milliseconds, while waiting for PST: '{3}'.",
                            guid, scanType, MaximumSleepTime, pstFilePath);
                        _scanStatusDetails[guid].ScanCompleted = true;
                        _scanResults[pstFilePath].ElapsedTime = DateTime.Now - _scanParameters[pstFilePath].StartTime;
                        _scanResults[pstFilePath].ScanFinished = true;
                        _scanResults[pstFilePath].ExitCode = 1;
                        _scanResults[pstFilePath].LogFileEncoding = Encoding.UTF8;
                        _scanParameters[pstFilePath].Status = Enums.ScanStatus.Completed;
                        break;
                    }

                    Thread.Sleep(SleepTimeIncrement);
                }

                // Set on every path out of the wait, which also stops ReadLogFile on its next
                // pass.
                _scanStatusDetails[guid].ScanCompleted = true;

                UpdateScanPstStatus(guid);

                // The Exited handler already called GetResults when it ran, so this covers only
                // timeouts.
                if (!_scanParameters[pstFilePath].EventHandled)
                {
                    GetResults(pstFilePath);
                }
            }
        }

        /// <summary>
        /// Wraps the blocking RunScanPst in Task.Run so it can be combined with the async log
        /// reader without tying up the caller.
        /// </summary>
        private async Task RunScanPstTask(string pstFilePath, Guid guid)
        {
            await Task.Run(() => RunScanPst(pstFilePath, guid));
        }

        /// <summary>
        /// WhenAny resumes once both the scan and the log reader have ended, or as soon as the
        /// cancel watcher finishes. The remaining tasks keep running, including a WaitForCancel
        /// that only stops once cancel is requested.
        /// </summary>
        private async void RunScanPstWithCancel(string pstFilePath, Guid guid)
        {
            // Both inner tasks start here; the log reader runs synchronously until its first
            // await, and the scan moves to the thread pool.
            var task = Task.WhenAny(Task.WhenAll(RunScanPstTask(pstFilePath, guid),
                                    ReadLogFile(guid)),
                                    WaitForCancel(pstFilePath, guid));

            // the following await completes when both of the first two tasks or the cancel watcher complete
            await task;

            // A cancel that arrives after the process has already been marked Completed falls
            // through to the else branch and is counted as a completed file.
            if (CancelToken.RequestCancel &&
                (_scanParameters[pstFilePath].Status != Enums.ScanStatus.Completed))
            {
                try
                {
                    _scanParameters[pstFilePath].ScanPstProcess.Kill();
                }
                catch (Exception ex)
                {
                    Log.Error("Exception thrown while trying to cancel scan for ID: {0} and PST: {1}: {2}",
                        guid, pstFilePath, ex.ToLogMessage());
                    await Task.Delay(SleepTimeIncrement);
                }

                _scanStatusDetails[guid].ScanCancelled = true;
                _scanStatusDetails[guid].ScanCompleted = true;
                // Unhooking the handler, together with setting Status to Cancelled rather than
                // Completed, keeps a later Exited event from marking this path as a success.
                _scanParameters[pstFilePath].ScanPstProcess.Exited -= ScanPstProcess_Exited;
                _scanParameters[pstFilePath].Status = Enums.ScanStatus.Cancelled;
                _scanResults[pstFilePath].Cancelled = true;
                // Cancelled runs report this fixed exit code.
                _scanResults[pstFilePath].ExitCode = 1223;

                Log.Info("Guid {0}: Run for PST '{1}' stopping because cancel was requested.", guid, pstFilePath);
            }
            else
            {
                // Reached once the scan and the log reader have both ended, so the process has
                // exited or timed out.
                Log.Info("Guid {0}: Run stopping because SCANPST completed.", guid);
                // Completed and repaired counts change only here and in RunScanPstWithoutCancel,
                // once per finished file, and repair counts depend on the Repaired flag that
                // ParseLogFile read from the log.
                ScanStatus.FilesCompleted++;
                if (_scanStatusDetails[guid].Repaired)
                {
                    ScanStatus.FilesRepaired++;
                    UpdateResultsForSuccessfulRepair(pstFilePath, _scanStatusDetails[guid].BackupCompleted);
                }
            }

            // update the progress monitor
            UpdateScanPstStatus(guid);
        }

        /// <summary>
        /// Without a cancel token the run continues once both the scan and the log reader have
        /// ended, so a file is counted as completed only after the tool exits or times out.
        /// </summary>
        private async void RunScanPstWithoutCancel(string pstFilePath, Guid guid)
        {
            // Awaiting Task.WhenAny on the single WhenAll task waits for both tasks without
            // rethrowing a fault from either, so the counters below still update if the scan or
            // log task throws.
            var task = Task.WhenAll(RunScanPstTask(pstFilePath, guid),
                                    ReadLogFile(guid));

            // the following await completes when both of the above tasks complete
            await Task.WhenAny(task);
            Log.Info("Guid {0}: Run stopping.", guid);
            ScanStatus.FilesCompleted++;
            if (_scanStatusDetails[guid].Repaired)
            {
                ScanStatus.FilesRepaired++;
                UpdateResultsForSuccessfulRepair(pstFilePath, _scanStatusDetails[guid].BackupCompleted);
            }

            // update the progress monitor
            UpdateScanPstStatus(guid);
        }

        /// <summary>
        /// Raised on a thread-pool thread when any started scan process ends. It finds the one path
        /// whose stored process has the same Id and is not yet Completed, and records success for
        /// it.
        /// </summary>
        private void ScanPstProcess_Exited(object sender, EventArgs e)
        {
            if (!(sender is Process p))
                return;

            List<string> keys;
            // The key list is copied under the same lock that UpdateParametersAndResults takes, so
            // a scan registering a new path cannot change the collection while it is enumerated.
            lock (_scanParameters)
            {
                keys = new List<string>(_scanParameters.Keys);
            }

            foreach (var pstFilePath in keys)
            {
                // The keys are a copy taken under the lock, so this check skips any key that is
                // no longer present by the time it is reached.
                if (!_scanParameters.ContainsKey(pstFilePath))
                    continue;
                // Skips paths already finalised by a start failure or timeout, so their exit code
                // 1 is not replaced.
                if (_scanParameters[pstFilePath].Status == Enums.ScanStatus.Completed)
                    continue;
                var scanPstProcess = _scanParameters[pstFilePath].ScanPstProcess;
                // Matching by process Id is what ties this event to its path when several scans
                // run at once.
                if ((scanPstProcess == null) || (scanPstProcess.Id != p.Id))
                    continue;

                Log.Info("ScanPstRunner.RunScanPst() exited normally.");
                _scanResults[pstFilePath].ScanFinished = true;
                // Any matched exit is recorded as success with exit code 0; the process's own
                // ExitCode property is not read here.
                _scanResults[pstFilePath].ExitCode = 0;
                _scanResults[pstFilePath].Success = true;
                _scanParameters[pstFilePath].Status = Enums.ScanStatus.Completed;

                GetResults(pstFilePath);
                // EventHandled is set only after GetResults has captured the output, so
                // RunScanPst's wait loop cannot dispose the process before its streams are read.
                _scanParameters[pstFilePath].EventHandled = true;

                // At most one path is handled per event.
                break;
            }
        }

        /// <summary>
        /// Registers the launch settings for a path, replacing any earlier ones, then gives it a
        /// new empty result whose log encoding is UTF-16. The two locks are taken one after the
        /// other, never together.
        /// </summary>
        private void UpdateParametersAndResults(string pstFilePath, ScanParameters scanParams)
        {
            var lockTaken = false;
            var timeout = TimeSpan.FromMilliseconds(SleepTimeIncrement);
            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(_scanParameters, timeout, ref lockTaken);
                    if (!lockTaken)
                        continue;
                    if (_scanParameters.ContainsKey(pstFilePath))
                    {
                        _scanParameters[pstFilePath] = scanParams;
                    }
                    else
                    {
                        _scanParameters.Add(pstFilePath, scanParams);
                    }
                    Log.Debug("ScanPstRunner.UpdateParametersAndResults(). Updated parameters for '{0}'.", pstFilePath);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_scanParameters);
                }
            }

            lockTaken = false;
            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(_scanResults, timeout, ref lockTaken);
                    if (!lockTaken)
                        continue;
                    // A fresh result is created on every call, so rescanning a path does not carry
                    // over ScanFinished, ExitCode or other values from an earlier run.
                    var scanResults = new ScanPstResult { LogFileEncoding = Encoding.Unicode };

                    if (_scanResults.ContainsKey(pstFilePath))
                    {
                        _scanResults[pstFilePath] = scanResults;
                    }
                    else
                    {
                        _scanResults.Add(pstFilePath, scanResults);
                    }

                    Log.Debug("ScanPstRunner.UpdateParametersAndResults(). Updated results for '{0}'.", pstFilePath);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_scanResults);
                }
            }
        }

        /// <summary>
        /// Called only when the log showed a finished repair; marks the PST as valid and records
        /// whether the log also reported a finished backup.
        /// </summary>
        private void UpdateResultsForSuccessfulRepair(string pstFilePath, bool backupCompleted)
        {
            var lockTaken = false;
            var timeout = TimeSpan.FromMilliseconds(SleepTimeIncrement);
            try
            {
                while (!lockTaken)
                {
                    Monitor.TryEnter(_scanResults, timeout, ref lockTaken);
                    if (!lockTaken)
                        continue;
                    if (!_scanResults.ContainsKey(pstFilePath))
                    {
                        Log.Warning("The ScanPstResult object for the input file '{0}' was not found.", pstFilePath);
                        // lockTaken is already true, so this continue ends the loop without
                        // setting anything and the finally still releases the lock.
                        continue;
                    }

                    _scanResults[pstFilePath].ValidPst = true;
                    _scanResults[pstFilePath].BackupCompleted = backupCompleted;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_scanResults);
                }
            }
        }

        /// <summary>
        /// Publishes one guid's details to the batch status and the monitor. Locks are nested in a
        /// fixed order: the details dictionary, then ScanStatus, then ProgressMonitor, each retried
        /// in 500 ms slices, and each released in its own finally.
        /// </summary>
        private void UpdateScanPstStatus(Guid guid)
        {
            var details = new ScanPstStatusDetails();

            var statusDetailsLockTaken = false;
            var scanStatusLockTaken = false;
            var progressMonitorLockTaken = false;
            var timeout = TimeSpan.FromMilliseconds(SleepTimeIncrement);

            try
            {
                while (!statusDetailsLockTaken)
                {
                    Monitor.TryEnter(_scanStatusDetails, timeout, ref statusDetailsLockTaken);
                    if (!statusDetailsLockTaken)
                        continue;
                    // An unknown guid gets an empty details object added, so later updates for it
                    // find an entry.
                    if (_scanStatusDetails.ContainsKey(guid))
                    {
                        details = _scanStatusDetails[guid];
                    }
                    else
                    {
                        _scanStatusDetails.Add(guid, details);
                    }

                    // Without a monitor, the counters and every detail field are written to the
                    // debug log instead.
                    if (ProgressMonitor == null)
                    {
                        Log.Debug("Status. TotalFiles: {0}; FilesCompleted: {1}; FilesRepaired: {2}.",
                            ScanStatus.TotalFiles, ScanStatus.FilesCompleted, ScanStatus.FilesRepaired);
                        Log.Debug("Status details for guid: {0}. OriginalFileSize: {1:N0}; ScanStarted: {2}; ScanCancelled: {3}; ScanCompleted: {4}; " +
                                  "CurrentScanNumber: {5}; CurrentActivity: {6}; CurrentSubActivity: {7}; Repairing: {8}; Repaired: {9}; " +
                                  "BackupCompleted: {10}; LogFileSize: {11:N0}; ElapsedTime: {12:c}; RepairedFileSize: {13:N0}.",
                            guid, details.OriginalFileSize, details.ScanStarted, details.ScanCancelled, details.ScanCompleted,
                            details.CurrentScanNumber, details.CurrentActivity, details.CurrentSubActivity,
                            details.Repairing, details.Repaired, details.BackupCompleted, details.LogFileSize,
                            details.ElapsedTime, details.RepairedFileSize);
                    }
                    else
                    {
                        try
                        {
                            while (!scanStatusLockTaken)
                            {
                                Monitor.TryEnter(ScanStatus, timeout, ref scanStatusLockTaken);
                                if (!scanStatusLockTaken)
                                    continue;
                                ScanStatus.AddDetails(guid, details);
                                try
                                {
                                    while (!progressMonitorLockTaken)
                                    {
                                        Monitor.TryEnter(ProgressMonitor, timeout, ref progressMonitorLockTaken);
                                        if (!progressMonitorLockTaken)
                                            continue;
                                        // A completed scan is reported through SetCompletedStatus;
                                        // any other state goes through UpdateStatus with the same
                                        // ScanStatus object.
                                        if (details.ScanCompleted)
                                        {
                                            ProgressMonitor.SetCompletedStatus(ScanStatus);
                                        }
                                        else
                                        {
                                            ProgressMonitor.UpdateStatus(ScanStatus);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (progressMonitorLockTaken)
                                    {
                                        Monitor.Exit(ProgressMonitor);
                                    }
                                }
                            }
                        }
                        finally
                        {
                            if (scanStatusLockTaken)
                            {
                                Monitor.Exit(ScanStatus);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (statusDetailsLockTaken)
                {
                    Monitor.Exit(_scanStatusDetails);
                }
            }
        }

        /// <summary>
        /// Ends only once RequestCancel is true, checked every 100 ms; the do-while means it always
        /// waits at least one interval, and it keeps running after the scan itself has finished.
        /// </summary>
        private async Task WaitForCancel(string pstFilePath, Guid guid)
        {
            do
            {
                await Task.Delay(100);
            } while (!CancelToken.RequestCancel);
            Log.Info("ScanPstRunner.WaitForCancel(). Cancel requested for PST '{0}', guid {1}.", pstFilePath, guid);
        }

        #endregion
    }
}
