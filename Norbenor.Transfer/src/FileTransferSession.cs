/*
 * Runs one file transfer as a child process and turns its management messages into session and
 * per-file statistics and listener events. start assembles the command line and the credential
 * environment variables and launches the process. Text read from the management connection enters
 * through processReadData, which splits it into blank-line-separated messages. Each message
 * updates session fields and a scratch FileStats, is merged into a table keyed by file name, and
 * is then mapped to a TransferEvent. Listeners receive cloned snapshots from getSessionStats and
 * the current file, and SESSION_STOP or SESSION_ERROR removes the session from the FaspManager set
 * through setFM.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace Norbenor.Transfer
{
    /// <summary>
    /// Session subclass for transfers. All message parsing state lives in these fields, so the
    /// processing methods below must run on one message at a time.
    /// </summary>
    public class FileTransferSession : Session
    {
        /// <summary>
        /// True only while the message being handled has added a file name not already in
        /// _fileStatsList. commitTempActiveFileStats sets it, notifyListeners reads it to choose
        /// FILE_START over PROGRESS, and processMgmtMessage clears it after notifying.
        /// </summary>
        private bool _newFileObserved = false;
        /// <summary>
        /// Scratch stats for the message being parsed. It is created fresh at the start of
        /// processMgmtMessage, filled by updateTempActiveFileStats and set back to null once
        /// committed.
        /// </summary>
        private FileStats tempActiveFileStats;
        /// <summary>
        /// File name to FileStats for files seen and not yet FINISHED. Entries that are FAILED or
        /// SKIPPED are never removed.
        /// </summary>
        private Hashtable _fileStatsList = new Hashtable();

        /// <summary>
        /// Last committed file entry. It can still point to an entry that cleanupFileStatsList has
        /// already removed from the table.
        /// </summary>
        private FileStats currentFileStats;

        /// <summary>
        /// Source and destination paths as reported by the management messages, not as taken from
        /// the order.
        /// </summary>
        private string Destination = "";
        private string Source = "";
        /// <summary>
        /// Type value of the most recent message. It stays set between messages.
        /// </summary>
        private string currMsgType;
        /// <summary>
        /// Local time at construction, reported as StartTime. Management messages never change it.
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Manager that invokeListener asks to drop this session after a terminal event. It stays
        /// null until setFM is called.
        /// </summary>
        private FaspManager _fm;

        /// <summary>
        /// Builds a session with no order and no listener. Unlike the other constructor, it leaves
        /// the state at whatever the base class sets.
        /// </summary>
        public FileTransferSession(bool debugEnabled)
            : base( debugEnabled)
        {
            Operation = "Transfer";
            startTime = DateTime.Now;
        }

        /// <summary>
        /// Builds a session for a submitted order. Registers the optional listener before any event
        /// can fire and marks the session SUBMITTED.
        /// </summary>
        public FileTransferSession(JobOrder order, FileTransferListener listener, string jobId, bool debugEnabled)
            : base(order, jobId, debugEnabled)
        {

            // A null listener is allowed and is just skipped.
            if (listener != null)
            {
                Logger.Log(TraceEventType.Verbose, id + " - Adding a job listener");
                this.addListener(listener);
            }
            Operation = "Transfer";
            startTime = DateTime.Now;
            state = SessionState.SUBMITTED;
        }

        /// <summary>
        /// Must be called before a SESSION_STOP or SESSION_ERROR event is dispatched, because
        /// invokeListener calls _fm at that point.
        /// </summary>
        internal void setFM(FaspManager fm)
        {
            _fm = fm;
        }

        /// <summary>
        /// Joins arguments into one command-line string using the CreateProcess quoting rules. A
        /// null array gives an empty string. A null element throws ArgumentNullException, and an
        /// element containing NUL, CR or LF throws ArgumentOutOfRangeException. For example, the
        /// inputs abc, an empty string and a b become: abc "" "a b".
        /// </summary>
        public static string EscapeArguments(params string[] args) // CreateProcess
        {
            var argBuilder = new StringBuilder();
            for (var i = 0; args != null && i < args.Length; i++)
            {
                if (args[i] == null)
                {
                    throw new System.ArgumentNullException("args[" + i + "]");
                }

                // These characters cannot be represented inside a single command-line argument, so
                // the element is rejected instead of passed on altered.
                if (Regex.IsMatch(args[i], @"[\0\n\r]")) {
                    throw new System.ArgumentOutOfRangeException("args[" + i + "]");
                }

                // An empty argument would disappear without quotes, so it is written as a pair of
                // double quotes.
                if (args[i] == string.Empty)
                {
                    argBuilder.Append("\"\"");
                }
                // Find out whether it's necessary to quote this argument
                else if (!Regex.IsMatch(args[i], @"\s|"""))
                {
                    // With no whitespace and no quote, the argument cannot be split or misread, so
                    // it is copied unchanged.
                    argBuilder.Append(args[i]);
                }
                else
                {
                    // The argument contains spaces (\s) or double quotes ("). It might also contain a mixture of backslashes (\) and double quotes (e.g. a\"b\\"c d).

                    // Quote it
                    argBuilder.Append('"');

                    // Replace any occurrence of one or more backslashes followed by either a double quote or the end of the string.
                    argBuilder.Append(Regex.Replace(args[i], @"(\\*)(""|$)", delegate(Match m)
                    {
                        // Inside quotes, backslashes are literal unless they come before a quote,
                        // so backslashes before a quote or before the closing quote are doubled
                        // and a quote is escaped. For example, a\"b becomes a\\\"b, giving
                        // "a\\\"b" overall, and c d\ becomes "c d\\". The empty match at the end
                        // of the string returns an empty string.
                        return m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Value == "\"" ? "\\\"" : "");
                    }));

                    argBuilder.Append('"');
                }

                // Elements are separated by exactly one space, with nothing after the last one.
                if (i + 1 < args.Length)
                {
                    argBuilder.Append(' ');
                }
            }
            return argBuilder.ToString();
        }

        /// <summary>
        /// Builds the transfer process arguments and environment, starts the process and hands it
        /// to TempFileDeleter. On any failure it logs the error, tries to delete the source temp
        /// file and rethrows the exception.
        /// </summary>
        internal override void start(int mgmtPort)
        {
            try
            {
                List<string> args = new List<string>();

                // When the job is split across several processes, -C tells this process its index
                // and the total count, for example 2:4.
                if (nbProcesses > 1)
                {
                    args.Add("-C");
                    args.Add(processIndex + ":" + nbProcesses);
                }

                // A non-empty norbenor.altManagementPort environment variable overrides the port
                // passed in. If it does not parse as an int, the error is logged and the passed-in
                // port is kept.
                string altMgmtPort = System.Environment.GetEnvironmentVariable("norbenor.altManagementPort");
                if (altMgmtPort != null && altMgmtPort != string.Empty)
                {
                    try
                    {
                        mgmtPort = int.Parse(altMgmtPort);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(TraceEventType.Error, "Invalid: not setting the alternative management port: " + altMgmtPort + " ex:" + e);
                    }
                }

                // The port is attached directly to the flag: -Ms9092 asks for skipped-file
                // reports, and -M9092 does not.
                if (_order.getXferParams().reportSkippedFiles)
                {
                    args.Add("-Ms" + mgmtPort);
                }
                else
                {
                    args.Add("-M" + mgmtPort);
                }
                if (debugEnabled)
                {
                    args.Add("-DD");
                }

                // The session id is passed with -u. The order's own arguments follow all options
                // added here.
                args.Add("-u");
                args.Add(id);
                args.AddRange(_order.buildCommand(xferId, xferRetry));

                ProcessStartInfo myps = new ProcessStartInfo();
                myps.CreateNoWindow = true;

                // The arguments are escaped so that paths with spaces or quotes reach the process
                // as single arguments.
                myps.Arguments = EscapeArguments(args.ToArray());
                myps.FileName = Environment.getFaspScpPath();
                myps.UseShellExecute = false; // we want to redirect error output, and DO NOT WANT a shell
                myps.RedirectStandardError = true; // to suppress stderr from creating visible windows

                String transferPassword;

                // The password comes from the remote end: the destination for an upload and the
                // source otherwise. The cast throws if that location is not a RemoteFileLocation,
                // and the outer catch handles it.
                if (_order.isUpload())
                {
                    transferPassword = ((RemoteFileLocation)_order.getDestination()).getPassword();
                }
                else
                {
                    transferPassword = ((RemoteFileLocation)_order.getSource()).getPassword();
                }

                // Credentials travel in the child's environment variables and not in the
                // arguments, so the launch log line below does not include them.
                myps.EnvironmentVariables.Add("NORBENOR_SCP_PASS", transferPassword);

                // The cookie and token are added only when they are non-empty. The content
                // protection passphrase is added whenever it is non-null, even if it is empty.
                if (_order.getXferParams().cookie != null && _order.getXferParams().cookie.Length > 0)
                {
                    myps.EnvironmentVariables.Add("NORBENOR_SCP_COOKIE", _order.getXferParams().cookie);
                }
                if (_order.getXferParams().token != null && _order.getXferParams().token.Length > 0)
                {
                    myps.EnvironmentVariables.Add("NORBENOR_SCP_TOKEN", _order.getXferParams().token);
                }
                if (_order.getXferParams().contentProtectionPassphrase != null)
                {
                    myps.EnvironmentVariables.Add("NORBENOR_SCP_FILEPASS", _order.getXferParams().contentProtectionPassphrase);
                }

                Logger.Log(TraceEventType.Information, id + " - Launching  " + myps.FileName + " " + myps.Arguments);

                try
                {
                    // The started process, the source temp file name and this session are handed
                    // to TempFileDeleter. The object itself is not kept.
                    new TempFileDeleter(Process.Start(myps), _order.getSource().TempFileName, this);
                }
                catch (Exception e)
                {
                    // This wrapped exception is also caught by the outer handler below, so a
                    // failed Process.Start still leads to the temp file delete attempt.
                    throw new FaspManagerException("SessionID: " + id + "Failed to start the transfer. Check Environment::NorbenorScpPath", e);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(TraceEventType.Error, "SessionID: " + id + " - Failed to launch transfer. Exception thrown: " + ex);

                // The delete is attempted even if the failure came before launch. A failed delete,
                // including a null name, is only logged, so the original exception is still the
                // one rethrown.
                string tempfilepath = null;
                try
                {
                    tempfilepath = _order.getSource().TempFileName;
                    File.Delete(tempfilepath);
                }
                catch (Exception deleteException)
                {
                    Logger.Log(TraceEventType.Error, "SessionID: " + id + " - Failed to delete temp file [" + tempfilepath + "] on launch failure. Exception: " + deleteException);
                }

                // The original launch exception is rethrown to the caller after cleanup.
                throw ex;
            }
        }

        /** 
         * Get the name of the file currently being transferred. In case of a folder transfer, this will be the different for each file. 
         */
        public string getCurrentFile()
        {
            // Returns null until the first message that names a file has been committed.
            if (currentFileStats == null)
            {
                return null;
            }
            return currentFileStats.name;
        }

        /// <summary>
        /// Called when the transfer process dies unexpectedly. Does nothing once the session is
        /// FINISHED. Otherwise, a file still TRANSFERRING is marked FAILED with code 11, and
        /// SESSION_ERROR is raised, which also removes the session from the manager.
        /// </summary>
        public override void handleAscpCrash()
        {
            if (state == SessionState.FINISHED)
            {
                return;
            }
           
            // Only a file caught mid-transfer is marked failed. Files already finished, skipped or
            // failed keep their state.
            if (currentFileStats != null && currentFileStats.state == FileState.TRANSFERRING)
            {
                currentFileStats.state = FileState.FAILED;
                currentFileStats.errCode = 11;
                currentFileStats.errDescription = "Internal error";
            }
            this.invokeListener(TransferEvent.SESSION_ERROR);
        }
        /// <summary>
        /// Delivers one event to every registered listener, then, for a terminal event, unregisters
        /// the session from the manager.
        /// </summary>
        protected virtual void invokeListener(TransferEvent evnt)
        {
            FileTransferListener listener;
            // The listener list is copied first, so a listener that adds or removes listeners
            // during the callback does not affect this loop.
            ArrayList currListeners = new ArrayList(_listenersList);
            // One snapshot is built per event. Each listener receives its own Clone of it and of
            // the current file stats, or null when no file has been seen.
            SessionStats sessionStats = getSessionStats();
            Logger.Log(TraceEventType.Verbose, this.id + " - Invoking listeners. Event: " + evnt.ToString());
            for (int i = 0; i < currListeners.Count; i++)
            {
                listener = (FileTransferListener)currListeners[i];
                if (listener != null)
                {
                    try
                    {
                        // An exception from one listener is logged and does not stop the remaining
                        // listeners from being called.
                        listener.fileSessionEvent(evnt, sessionStats.Clone(), currentFileStats != null ? currentFileStats.Clone() : null);
                    }
                    catch (Exception exc)
                    {
                        Logger.Log(TraceEventType.Error, "Listener [" + listener.ToString() + "] throws exception when invoked. Exception " + exc);
                    }
                }
            }
            // Removal happens only after all listeners have run, so they still see the session
            // while handling the final event. The session is removed by its write socket, and this
            // needs setFM to have been called.
            if (evnt == TransferEvent.SESSION_STOP || evnt == TransferEvent.SESSION_ERROR)
            {
                _fm.removeCompletedSession(getWriteSocket());
            }
        }

        private void cleanFinishedFileStats()
        {
        }

        /// <summary>
        /// Returns a clone, so callers cannot change the stored entry. Returns null before any file
        /// is known.
        /// </summary>
        public FileStats getCurrentFileStats()
        {
            return currentFileStats != null ? currentFileStats.Clone() : null;
        }

        /// <summary>
        /// Reassembles messages from arbitrary chunks of the stream. msgBuffer holds any incomplete
        /// tail between calls. For example, the buffer "Type: INIT\n\nType: SES" processes the
        /// message "Type: INIT" and keeps "Type: SES" for the next call.
        /// </summary>
        protected internal override void processReadData(string rawMsgString)
        {
            string message = null;
            msgBuffer += rawMsgString;
            int sepIndex = 0;
            // A blank line ends a message. The loop handles every complete message in the buffer,
            // in arrival order.
            while (msgBuffer.IndexOf("\n\n") != -1)
            {
                sepIndex = msgBuffer.IndexOf("\n\n");
                message = msgBuffer.Substring(0, sepIndex);
                // The two newline characters are dropped so the next message starts cleanly.
                msgBuffer = msgBuffer.Substring(sepIndex + 2);
                processMgmtMessage(message);
            }
        }

        /// <summary>
        /// Parses one message of Key: Value lines into session fields and the scratch FileStats,
        /// then commits the file stats, raises the matching event and prunes finished files.
        /// </summary>
        private void processMgmtMessage(string message)
        {
            bool errors = false;

            // Empty lines are dropped, so extra newlines inside a message are ignored.
            string[] splitMsg = message.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            // Before proceeding further ensure that this is a complete and proper message
            tempActiveFileStats = new FileStats();
            int sepIndex;
            string key, value;

            // Session fields are updated line by line as each line is read. If the message turns
            // out to be malformed, those updates stay in place, but no file commit or event
            // happens.
            foreach (string keyValPair in splitMsg)
            {
                sepIndex = keyValPair.IndexOf(":");
                // A line with no colon is accepted only as the FASPMGR version line. Any other
                // such line marks the whole message as malformed.
                if (sepIndex == -1)
                {
                    if (keyValPair.Contains("FASPMGR"))
                    {
                        this.version = keyValPair;
                    }
                    else
                    {
                        errors = true;
                    }
                }
                else
                {
                    key = keyValPair.Substring(0, sepIndex).Trim();
                    // The value starts two characters after the colon, which skips the colon and
                    // the space after it. For example, "Type: STATS" gives the key Type and the
                    // value STATS.
                    value = keyValPair.Substring(sepIndex + 2).Trim();
                    // The type is recorded before dispatch, so later lines in the same message,
                    // such as Code and Description, are routed by it. This only works when the
                    // Type line comes before them.
                    if (key == "Type")
                    {
                        this.currMsgType = value;
                    }
                    updateFASPSessionData(key, value);
                }
            }

            Logger.Log(TraceEventType.Verbose, id + " - Processing " + currMsgType + " message\n" + message);
            // A malformed message is logged and dropped without notifying anyone. The scratch
            // stats are left for the next message to replace.
            if (errors)
            {
                Logger.Log(TraceEventType.Warning, id + " - Errors parsing the management message: " + message);
                return;
            }

            // update the file stats and notify listeners
            commitTempActiveFileStats();

            tempActiveFileStats = null;
            // The event is chosen after the commit, because the commit decides whether this
            // message introduced a new file.
            notifyListeners(this.currMsgType);
            // The flag is cleared so that only the first message naming a file produces
            // FILE_START.
            this._newFileObserved = false;
            // Pruning runs after notification, so a FILE_STOP listener still receives the finished
            // file through currentFileStats.
            cleanupFileStatsList();
        }

        /// <summary>
        /// Removes every entry whose state is FINISHED, so a later message with the same name
        /// creates a fresh entry.
        /// </summary>
        private void cleanupFileStatsList()
        {
            // The keys are copied to an array first, because removing entries while enumerating a
            // Hashtable throws an exception.
            string[] keyList = new string[_fileStatsList.Keys.Count];
            _fileStatsList.Keys.CopyTo(keyList, 0);
            foreach (string key in keyList)
            {
                if (((FileStats)this._fileStatsList[key]).state == FileState.FINISHED)
                {
                    _fileStatsList.Remove(key);
                }
            }
        }

        /// <summary>
        /// Maps a message type to a TransferEvent, updates the file counters and dispatches the
        /// event. Types not listed here, such as QUERY, START or ARGSTOP, produce no event.
        /// </summary>
        private void notifyListeners(string currMsgType)
        {
            TransferEvent transferEvent;
            switch (currMsgType)
            {
                case "INIT":
                    transferEvent = TransferEvent.CONNECTING;
                    break;
                case "SESSION":
                    transferEvent = TransferEvent.SESSION_START;
                    break;
                case "NOTIFICATION":
                    transferEvent = TransferEvent.RATE_MODIFICATION;
                    break;
                case "STATS":
                    // A STATS message counts as a file start only when it added a new file name to
                    // the table. Otherwise it is a progress update.
                    if (this._newFileObserved)
                    {
                        transferEvent = TransferEvent.FILE_START;
                    }
                    else
                    {
                        transferEvent = TransferEvent.PROGRESS;
                    }
                    break;
                // STOP and SKIP both count toward filesComplete, and SKIP also counts toward
                // filesSkipped.
                case "STOP":
                    transferEvent = TransferEvent.FILE_STOP;
                    this.filesComplete++;
                    break;
                case "FILEERROR":
                    transferEvent = TransferEvent.FILE_ERROR;
                    this.filesFailed++;
                    break;
                case "ERROR":
                    transferEvent = TransferEvent.SESSION_ERROR;
                    break;
                case "DONE":
                    transferEvent = TransferEvent.SESSION_STOP;
                    break;
                case "SKIP":
                    transferEvent = TransferEvent.FILE_SKIP;
                    this.filesComplete++;
                    this.filesSkipped++;
                    break;
                // Unknown types return here, before invokeListener, so no listener sees them.
                default:
                    return;
            }

            this.invokeListener(transferEvent);
        }

        /// <summary>
        /// Applies one key/value pair to the session or forwards it to the scratch FileStats.
        /// Unknown keys are ignored. Numeric fields that fail to parse, including negative values
        /// for unsigned fields, are set to 0 and logged.
        /// </summary>
        private void updateFASPSessionData(string key, string value)
        {
            switch (key)
            {
                case "Adaptive":
                    this.Adaptive = PolicyHelper.policyFromMgmtValue(value);
                    break;
                case "ArgScansAttempted":
                    break;
                case "ArgScansCompleted":
                    break;
                // Each numeric field follows the same pattern: parse the value, and on any
                // conversion exception store 0 and log the key and raw value.
                case "BWMeasurement":
                    try
                    {
                        this.BWMeasurement = Convert.ToUInt32(value);
                    }
                    catch (Exception)
                    {
                        this.BWMeasurement = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "BlockInfo":
                    this.BlockInfo = value;
                    break;
                case "Bytescont":
                    this.updateTempActiveFileStats(key, value);
                    break;
                // Under FILEERROR, Code and Description describe the failed file. Under any other
                // type, they set the session error.
                case "Code":
                    if (this.currMsgType == "FILEERROR")
                    {
                        this.updateTempActiveFileStats(key, value);
                    }
                    else
                    {
                        try
                        {
                            this.errNum = Convert.ToInt16(value);
                        }
                        catch (Exception)
                        {
                            this.errNum = 0;
                            Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                        }
                    }
                    break;
                case "Cookie":
                    this.Cookie = value;
                    break;
                case "Delay":
                    try
                    {
                        this.Delay = Convert.ToUInt32(value);
                    }
                    catch (Exception)
                    {
                        this.Delay = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "Description":
                    if (this.currMsgType == "FILEERROR")
                    {
                        this.updateTempActiveFileStats(key, value);
                    }
                    else
                    {
                        this.errDescription = value;
                    }
                    break;
                case "Destination":
                    this.Destination = value;
                    break;
                // Any value other than Receive, including an empty one, counts as an upload.
                case "Direction":
                    this.Direction = value;
                    if (this.Direction == "Receive")
                    {
                        this.IsUpload = false;
                    }
                    else
                    {
                        this.IsUpload = true;
                    }
                    break;
                case "DiskInfo":
                    this.DiskInfo = value;
                    break;
                case "Elapsedusec":
                    try
                    {
                        this.ElapsedUsec = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.ElapsedUsec = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                // Encryption is only ever set to true, so once a message reports Yes, a later
                // different value does not clear it.
                case "Encryption":
                    if (value == "Yes")
                    {
                        this.Encryption = true;
                    }
                    break;
                case "EndByte":
                    updateTempActiveFileStats(key, value);
                    break;
                case "FileBytes":
                    try
                    {
                        this.FileBytes = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.FileBytes = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "File":
                    updateTempActiveFileStats(key, value);
                    break;
                case "FileScansCompleted":
                    break;
                case "Host":
                    this.Host = value;
                    break;
                case "Loss":
                    try
                    {
                        this.totalLostBytes = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.totalLostBytes = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "ManifestFile":
                    this.manifestFilePath = value;
                    break;
                case "MinRate":
                    try
                    {
                        this.minimumRateKbps = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.minimumRateKbps = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "Operation":
                    this.Operation = value;
                    break;
                case "Password":
                    this.Password = value;
                    break;
                case "PathScansAttempted":
                    try
                    {
                        this.sourcePathsScanAttempted = int.Parse(value);
                    }
                    catch (Exception)
                    {
                        this.sourcePathsScanAttempted = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "PathScansExcluded":
                    try
                    {
                        this.sourcePathsScanExcluded = int.Parse(value);
                    }
                    catch (Exception)
                    {
                        this.sourcePathsScanExcluded = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "PathScansFailed":
                    try
                    {
                        this.sourcePathsScanFailed = int.Parse(value);
                    }
                    catch (Exception)
                    {
                        this.sourcePathsScanFailed = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "PathScansIrregular":
                    try
                    {
                        this.sourcePathsScanIrregular = int.Parse(value);
                    }
                    catch (Exception)
                    {
                        this.sourcePathsScanIrregular = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "PMTU":
                    try
                    {
                        this.pmtu = Int32.Parse(value);
                    }
                    catch (Exception)
                    {
                        this.pmtu = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "Policy":
                    // do nothing
                    break;
                case "Port":
                    try
                    {
                        this.udpPort = Convert.ToUInt32(value);
                    }
                    catch (Exception)
                    {
                        this.udpPort = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "PreTransferBytes":
                    try
                    {
                        this.preTransferBytes = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.preTransferBytes = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "PreTransferDirs":
                    // ignoring this artifact of filter rules
                    break;
                case "PreTransferSpecial":
                    // ignoring this artifact of filter rules
                    break;
                case "PreTransferFiles":
                    try
                    {
                        this.preTransferFiles = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.preTransferFiles = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "Priority":
                    try
                    {
                        this.priority = Convert.ToUInt32(value);
                    }
                    catch (Exception)
                    {
                        this.priority = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "Progress":
                    this.Progress = value;
                    break;
                case "Query":
                    this.Query = value;
                    break;
                case "QueryResponse":
                    this.QueryResponse = value;
                    break;
                case "Rate":
                    try
                    {
                        this.targetRateKbps = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.targetRateKbps = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "Remote":
                    if (value == "Yes")
                    {
                        this.IsRemote = true;
                    }
                    else
                    {
                        this.IsRemote = false;
                    }
                    break;
                case "ServiceLevel":
                    try
                    {
                        this.bandwidthCapKbps = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.bandwidthCapKbps = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                // The first SessionId wins: it is stored only while the current value is exactly
                // the empty string.
                case "SessionId":
                    if (this.SessionId == "")
                    {
                        this.SessionId = value;
                    }
                    break;
                case "Size":
                    updateTempActiveFileStats(key, value);
                    break;
                case "Source":
                    this.Source = value;
                    break;
                case "StartByte":
                    this.updateTempActiveFileStats(key, value);
                    break;
                case "Token":
                    this.Token = value;
                    break;
                case "TransferBytes":
                    try
                    {
                        this.TransferBytes = Convert.ToUInt64(value);
                    }
                    catch (Exception)
                    {
                        this.TransferBytes = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "TransfersAttempted":
                    try
                    {
                        this.transfersAttempted = int.Parse(value);
                    }
                    catch (Exception)
                    {
                        this.transfersAttempted = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "TransfersPassed":
                    try
                    {
                        this.transfersPassed = int.Parse(value);
                    }
                    catch (Exception)
                    {
                        this.transfersPassed = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "TransfersSkipped":
                    try
                    {
                        this.transfersSkipped = int.Parse(value);
                    }
                    catch (Exception)
                    {
                        this.transfersSkipped = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                // Sets the session state from the message type. Types not listed, for example
                // NOTIFICATION, leave the state unchanged.
                case "Type":
                    this.currMsgType = value;

                    if (value == "DONE")
                    {
                        state = SessionState.FINISHED;
                    }
                    else if (value == "ERROR")
                    {
                        state = SessionState.FAILED;
                    }
                    else if (value == "INIT")
                    {
                        state = SessionState.CONNECTING;
                    }
                    else if (value == "QUERY")
                    {
                        state = SessionState.AUTHENTICATING;
                    }
                    else if (value == "SESSION")
                    {
                        state = SessionState.STARTED;
                    }
                    else if (value == "STATS" ||
                        value == "STOP" ||
                        value == "START" ||
                        value == "FILEERROR" ||
                        value == "SKIP" ||
                        value == "ARGSTOP")
                    {
                        state = SessionState.TRANSFERRING;
                    }
                    // The type is also passed to the file stats, where it decides the file's
                    // state.
                    this.updateTempActiveFileStats(key, value);
                    break;
                case "User":
                    this.User = value;
                    break;
                // UserStr supplies the id only when none was set, so an id given at construction
                // is kept.
                case "UserStr":
                    if (this.id == null || this.id.Length == 0)
                    {
                        this.id = value;
                    }
                    break;
                case "Written":
                    updateTempActiveFileStats(key, value);
                    break;
                // Guid.Parse and Int32.Parse are not guarded here, so a malformed XferId or
                // XferRetry throws out of message processing.
                case "XferId":
                    Guid newXferId = Guid.Parse(value);
                    // For a session started locally, the reported transfer id and retry count must
                    // match the ones it was launched with, or an exception is thrown. Sessions
                    // initiated by the other side accept any value.
                    if (!this.IsOtherInitiated)
                    {
                        if ( ! newXferId.Equals(this.xferId))
                        {
                            throw new FaspManagerException("Something is wrong: XferId received: " + newXferId + " is different from xferId of this session: " + xferId);
                        }
                    }
                    break;
                case "XferRetry":
                    Int32 newXferRetry = Int32.Parse(value);
                    if (!this.IsOtherInitiated)
                    {
                        if (newXferRetry != this.xferRetry)
                        {
                            throw new FaspManagerException("Something is wrong: XferRetry received: " + newXferRetry + " is different from xferRetry of this session: " + xferRetry);
                        }
                    }
                    break;
                // Invalid JSON in Tags is replaced by an empty object, so Tags never stays
                // unparsed.
                case "Tags":
                    try
                    {
                        tags = JObject.Parse(value);
                    }
                    catch (Exception)
                    {
                        tags = JObject.Parse("{}");
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a JSON.");
                    }
                    break;
                case "RetryTimeout":
                    try
                    {
                        retryTimeout = Int32.Parse(value);
                    }
                    catch (Exception)
                    {
                        retryTimeout = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "TCPPort":
                    try
                    {
                        tcpPort = Convert.ToUInt32(value);
                    }
                    catch (Exception)
                    {
                        tcpPort = 0;
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "ServerNodeId":
                    this.serverNodeId = value;
                    break;
                case "ServerClusterId":
                    this.serverClusterId = value;
                    break;
                case "ClientNodeId":
                    this.clientNodeId = value;
                    break;
                case "ClientClusterId":
                    this.clientClusterId = value;
                    break;
                case "FileChecksumType":
                    updateTempActiveFileStats(key, value);
                    break;
                case "FileChecksum":
                    updateTempActiveFileStats(key, value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills the scratch FileStats for the current message. Parse failures are only logged, so
        /// the field keeps its default, and the nonzero checks in the commit then treat it as
        /// absent.
        /// </summary>
        private void updateTempActiveFileStats(string key, string value)
        {
            switch (key)
            {
                // to check if we need to update file stats
                case "Bytescont":
                    try
                    {
                        tempActiveFileStats.contiguousBytes = Convert.ToInt64(value);
                    }
                    catch (Exception)
                    {
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "Code":
                    try
                    {
                        tempActiveFileStats.errCode = Convert.ToInt32(value);
                    }
                    catch (Exception)
                    {
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "Description":
                    tempActiveFileStats.errDescription = value;
                    break;
                case "File":
                    tempActiveFileStats.name = value;
                    break;
                case "Size":
                    try
                    {
                        tempActiveFileStats.sizeBytes = Convert.ToInt64(value);
                    }
                    catch (Exception)
                    {
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "StartByte":
                    try
                    {
                        tempActiveFileStats.startByte = Convert.ToInt64(value);
                    }
                    catch (Exception)
                    {
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "EndByte":
                    try
                    {
                        tempActiveFileStats.endByte = Convert.ToInt64(value);
                    }
                    catch (Exception)
                    {
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                // STOP and ARGSTOP both mark the file FINISHED. Other types leave the state at its
                // FileStats default.
                case "Type":
                    if (value == "STOP")
                    {
                        tempActiveFileStats.state = FileState.FINISHED;
                    }
                    else if (value == "STATS")
                    {
                        tempActiveFileStats.state = FileState.TRANSFERRING;
                    }
                    else if (value == "FILEERROR")
                    {
                        tempActiveFileStats.state = FileState.FAILED;
                    }
                    else if (value == "SKIP")
                    {
                        tempActiveFileStats.state = FileState.SKIPPED;
                    }
                    else if (value == "ARGSTOP")
                    {
                        tempActiveFileStats.state = FileState.FINISHED;
                    }
                    break;
                case "Written":
                    try
                    {
                        tempActiveFileStats.writtenBytes = Convert.ToInt64(value);
                    }
                    catch (Exception)
                    {
                        Logger.Log(TraceEventType.Error, "Cannot convert received value " + value + " for " + key + " to a number.");
                    }
                    break;
                case "FileChecksumType":
                    tempActiveFileStats.fileChecksumType = value;
                    break;
                case "FileChecksum":
                    tempActiveFileStats.fileChecksum = value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Merges the scratch stats into the table. Messages that carry no file name, such as
        /// session-level messages, change nothing here, and currentFileStats keeps pointing at the
        /// last file.
        /// </summary>
        private void commitTempActiveFileStats()
        {
            FileStats newFileStats = tempActiveFileStats;
            if (newFileStats.name == null || newFileStats.name.Length == 0)
            {
                return;
            }
            // For a file already known, the existing object is updated in place, so clones taken
            // earlier do not change but the stored entry does.
            if (this._fileStatsList.ContainsKey(newFileStats.name))
            {
                FileStats fileStats = (FileStats)this._fileStatsList[newFileStats.name];

                fileStats.name = newFileStats.name;
                // The name, error code, state and checksum fields are always overwritten, even
                // when this message did not include them.
                fileStats.errCode = newFileStats.errCode;

                fileStats.state = newFileStats.state;
                fileStats.fileChecksumType = newFileStats.fileChecksumType;
                fileStats.fileChecksum = newFileStats.fileChecksum;
                // Byte counters are copied only when nonzero, so a message that omits one keeps
                // the earlier value. For example, after a STATS message with Written 4096 and a
                // STOP message without Written, writtenBytes stays 4096. A real 0 therefore cannot
                // replace an earlier nonzero value.
                if (newFileStats.contiguousBytes != 0)
                {
                    fileStats.contiguousBytes = newFileStats.contiguousBytes;
                }
                if (newFileStats.sizeBytes != 0)
                {
                    fileStats.sizeBytes = newFileStats.sizeBytes;
                }
                if (newFileStats.startByte != 0)
                {
                    fileStats.startByte = newFileStats.startByte;
                }
                if (newFileStats.endByte != 0)
                {
                    fileStats.endByte = newFileStats.endByte;
                }
                if (newFileStats.writtenBytes != 0)
                {
                    fileStats.writtenBytes = newFileStats.writtenBytes;
                }
                this.currentFileStats = fileStats;
            }
            else
            {
                // The scratch object itself becomes the stored entry. processMgmtMessage creates a
                // new scratch object for the next message, so the two are never shared.
                this._fileStatsList.Add(newFileStats.name, newFileStats);
                this._newFileObserved = true;
                this.currentFileStats = newFileStats;
            }
        }

        public string getSourcePath()
        {
            return this.Source;
        }

        public string getDestinationPath()
        {
            return this.Destination;
        }

        /// <summary>
        /// Builds a new snapshot of the session fields on every call. Changes to it do not affect
        /// the session.
        /// </summary>
        public SessionStats getSessionStats()
        {
            SessionStats sessionStats = new SessionStats();
            sessionStats.BandwidthCapKbps = this.bandwidthCapKbps;
            sessionStats.Cookie = this.Cookie;
            sessionStats.DelayMs = this.Delay;
            sessionStats.DestPath = this.Destination;
            sessionStats.SourcePaths = this.Source;
            sessionStats.Direction = this.Direction;
            sessionStats.Encryption = this.Encryption;
            sessionStats.ErrorCode = this.errNum;
            sessionStats.ErrorDescription = this.errDescription;
            sessionStats.FilesComplete = this.filesComplete;
            sessionStats.FilesSkipped = this.filesSkipped;
            sessionStats.FilesFailed = this.filesFailed;
            sessionStats.Host = this.Host;
            sessionStats.Id = this.id;
            sessionStats.SessionId = this.SessionId;
            sessionStats.XferId = this.xferId;
            sessionStats.XferRetry = this.xferRetry;
            sessionStats.MeasuredLinkRateKbps = this.BWMeasurement;
            sessionStats.MinRateKbps = this.minimumRateKbps;
            sessionStats.Policy = this.Adaptive;
            // A priority of 1 overrides the policy parsed from Adaptive and reports HIGH instead.
            if (this.priority == 1)
            {
                sessionStats.Policy = Policy.HIGH;
            }
            sessionStats.PreCalcTotalBytes = this.preTransferBytes;
            sessionStats.PreCalcTotalFiles = this.preTransferFiles;
            sessionStats.Remote = this.IsRemote;
            sessionStats.StartTime = this.startTime;
            sessionStats.State = this.state;
            sessionStats.TargetRateKbps = this.targetRateKbps;
            sessionStats.Token = this.Token;
            // FileBytes is reported as total written bytes, TransferBytes as total transferred
            // bytes, and Loss as total lost bytes.
            sessionStats.TotalWrittenBytes = this.FileBytes;
            sessionStats.TotalLostBytes = this.totalLostBytes;
            sessionStats.TotalTransferredBytes = this.TransferBytes;
            sessionStats.UdpPort = this.udpPort;
            sessionStats.User = this.User;
            sessionStats.ElapsedUSec = this.ElapsedUsec;
            sessionStats.ManifestFilePath = this.manifestFilePath;
            sessionStats.OtherInitiated = this.IsOtherInitiated;
            sessionStats.TransfersAttempted = this.transfersAttempted;
            sessionStats.TransfersFailed = this.transfersFailed;
            sessionStats.TransfersPassed = this.transfersPassed;
            sessionStats.TransfersSkipped = this.transfersSkipped;
            sessionStats.SourcePathsScanAttempted = this.sourcePathsScanAttempted;
            sessionStats.SourcePathsScanExcluded = this.sourcePathsScanExcluded;
            sessionStats.SourcePathsScanFailed = this.sourcePathsScanFailed;
            sessionStats.SourcePathsScanIrregular = this.sourcePathsScanIrregular;
            sessionStats.Tags = this.tags;
            sessionStats.Pmtu = this.pmtu;
            sessionStats.TcpPort = this.tcpPort;
            sessionStats.ServerNodeId = this.serverNodeId;
            sessionStats.ServerClusterId = this.serverClusterId;
            sessionStats.ClientNodeId = this.clientNodeId;
            sessionStats.ClientClusterId = this.clientClusterId;
            sessionStats.RetryTimeout = this.retryTimeout;
            return sessionStats;
        }
    }

}
