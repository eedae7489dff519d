/*
 * Base class for an agent process. StartProcess calls InitializeSession, which registers an agent
 * instance to get AgentInstanceId, points logging at a per-agent file, optionally logs startup
 * details, takes the activity lock file and registers the running agent. Only when the lock was
 * acquired does the derived ExecuteProcess run. Processors from GetAgentProcessor call back into
 * IsCancelled, SendEmailNotifications and UpdateProcess. UpdateProcess saves agent progress at
 * most once per update interval and turns external or environmental stop conditions into
 * Cancelled. Dispose(true) runs CloseProcess, which releases the lock, clears the activity state
 * and stops the agent.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.CaseRepos;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Util;
namespace IXVARO.Eda.Processes
{
    public abstract class ProcessBase : IDisposable
    {
        /// <summary>
        /// When false, InitializeSession skips LogCommonStartupInfo entirely, including its
        /// VerifyCaseDirectories call on the case home directory.
        /// </summary>
        private readonly bool _logCommonStartupInfo;

        /// <summary>
        /// InitializeProcess sets only one of these two lock fields, chosen by whether the activity
        /// is single-agent; CloseProcess releases whichever one is set.
        /// </summary>
        private MultiLockFile _multiAgentActivityLock;
        private ExclusiveLockFile _singleAgentActivityLock;
        /// <summary>
        /// Gates ExecuteProcess in StartProcess and lock release in CloseProcess; CloseProcess
        /// resets it so the lock is not released twice.
        /// </summary>
        private bool _activityLockAcquired;

        protected ProcessBase(IEdaCase edaCase, ProcessConfig config) : this(edaCase, config, true)
        {
        }

        protected ProcessBase(IEdaCase edaCase, ProcessConfig config, bool logCommonStartupInfo)
        {
            _logCommonStartupInfo = logCommonStartupInfo;
            IsInitialized = false;
            Config = config;
            EdaCase = edaCase;
        }

        /// <summary>
        /// Stays zero until InitializeSession stores the id returned by AddAgentInstance; it
        /// appears in the log file name and is copied into every processor.
        /// </summary>
        protected int       AgentInstanceId  { get; private set; }
        /// <summary>
        /// When a subclass returns true, the log file name drops the instance id, so every run of
        /// that agent on the same day writes to one file in the dated folder.
        /// </summary>
        protected virtual bool WriteToSingleLogFile => false;
        protected ProcessConfig Config           { get; set; }
        /// <summary>
        /// Set true at the end of InitializeProcess and false in CloseProcess; Dispose closes only
        /// when it is true.
        /// </summary>
        protected bool      IsInitialized    { get; private set; }
        protected abstract Activities Activity { get; }
        /// <summary>
        /// Null until InitializeProcess registers the agent; UpdateProcess and CloseProcess read
        /// it, so callbacks need a completed InitializeSession.
        /// </summary>
        protected EdaAgent  ProcessAgent     { get; private set; }

        /// <summary>
        /// The process should not change the value of Cancelled internally.  Any cancellation should happen in the UpdateProcess call.  This should be abstracted away
        /// and no meaning should be attached to the setter for Cancelled.
        /// </summary>
        internal virtual bool Cancelled { get; set; }
        /// <summary>
        /// Method form of Cancelled, so it can be handed to processors as an IsCancelledDelegate.
        /// </summary>
        internal bool IsCancelled() {
            return Cancelled;
        }
        internal IEdaCase      EdaCase { get; }

        /// <summary>
        /// Runs only after the activity lock was acquired; an exception it throws is logged, raised
        /// through ProcessingExceptionOccurred and rethrown.
        /// </summary>
        protected abstract void ExecuteProcess();

        /// <summary>
        /// Dispose(false) returns at once, so the finalizer does no cleanup; the lock and agent are
        /// released only by an explicit Dispose.
        /// </summary>
        ~ProcessBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void StartProcess()
        {
            InitializeSession();

            // Initialization has already run and IsInitialized is true here, so a later Dispose
            // still calls CloseProcess and stops the registered agent.
            if (!_activityLockAcquired)
            {
                Log.Info("Could not acquire activity file lock. The process will now exit. Work may have been picked up by another agent.");
                return;
            }

            try
            {
                ExecuteProcess();
            }
            catch (Exception ex)
            {
                Log.Error("Agent process ended unexpectedly: " + ex.ToLogMessage());
                // The event fires before the rethrow, so subscribers see the exception even if the
                // caller handles it.
                OnProcessingExceptionOccurred(ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a new T and copies this session's agent id, agent record, case and activity into
        /// it. It must therefore be called after InitializeSession. With enableCallbacks false, all
        /// three callbacks are null, so the processor can neither see cancellation nor push
        /// progress or notifications.
        /// </summary>
        public T GetAgentProcessor<T>(int procSessId = 0, bool enableCallbacks = true) where T : IAgentProcessor, new()
        {
            var x = new T();

            x.AgentInstanceId     = AgentInstanceId;
            x.AgentProgress       = ProcessAgent;
            x.AgentUid            = Config.AgentUid;
            x.EdaCase             = EdaCase;
            x.ProcessType         = Activity.MyProcessType();
            x.ProcessingSessionId = procSessId;
            x.IsCancelledCallback = enableCallbacks ? IsCancelled : (IsCancelledDelegate) null;
            x.SendNotificationsCallback = enableCallbacks ? SendEmailNotifications : (SendNotificationsDelegate)null;
            x.UpdateProgressCallback    = enableCallbacks ? UpdateProcess : (UpdateProgressDelegate)null;
            
            return x;
        }

        protected virtual void CloseProcess()
        {
            if (_activityLockAcquired)
            {
                if (_multiAgentActivityLock != null)
                {
                    Log.Info("Clearing multi-agent lock file");
                    _multiAgentActivityLock.Release();

                    // Only when QueryLockFile returns true after this agent's release is the
                    // activity marked inactive; otherwise the activity state is left as it was.
                    if (_multiAgentActivityLock.QueryLockFile())
                    {
                        EdaCase.ActivityModel.SetActivityState(ProcessAgent.Activity, false);
                    }
                }
                else if (_singleAgentActivityLock != null)
                {
                    Log.Info("Clearing single-agent lock file");
                    _singleAgentActivityLock.Release();

                    if (_singleAgentActivityLock.QueryLockFile())
                    {
                        EdaCase.ActivityModel.SetActivityState(ProcessAgent.Activity, false);
                    }
                }

                _activityLockAcquired = false;
            }

            // These steps run whether or not a lock was acquired, so an agent that failed to get
            // the lock is still stopped.
            if (EdaCase != null && 
                EdaCase.EdaEnvironment != null)
            {
                EdaCase.EdaEnvironment.CaseListings.RefreshWorkPendingState(EdaCase);
                if (ProcessAgent != null)
                {
                    EdaCase.EdaEnvironment.EdaAgents.StopAgent(ProcessAgent.Uid);
                }
            }

            IsInitialized = false;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;

            // The IsInitialized check makes repeated Dispose calls harmless, because CloseProcess
            // clears the flag.
            if (IsInitialized) CloseProcess();
        }

        protected void LogCommonStartupInfo()
        {
            Log.Info($"{Activity.ToString()} agent started. Id: {AgentInstanceId}");

            Log.Info($"Agent Version: {Assembly.GetExecutingAssembly().GetName().Version}");
            Log.Info($"Service Uid: {Config.ServiceUid}");
            Log.Info($"Agent Uid: {Config.AgentUid}");
            Log.Info($"Service Mode: {Config.ServiceMode}");
            Log.Info($"Agent Max Attempts: {EdaCase.Properties.MaxAgentAttempts}");

            // The update interval is logged only in service mode.
            Log.InfoIf(Config.ServiceMode, $"Agent Update Interval: {EdaCase.Properties.AgentUpdateIntervalSeconds} seconds.");

            // Case directory verification happens here, so it is skipped when startup info logging
            // is turned off.
            EdaCaseInfo.VerifyCaseDirectories(EdaCase.HomeDir);

            Log.InfoIf(EdaCase.Connector != null, $"Connected to case: {EdaCase.Connector.ToLogString()}");
            Log.InfoIf(EdaCase.HomeDir != null, $"Home Directory: {EdaCase.HomeDir}.");
        }

        protected virtual void OnProcessingExceptionOccurred(Exception e)
        {
            ProcessingExceptionOccurred?.Invoke(this, e);
        }

        /// <summary>
        /// Builds a short summary and sends it to the recipients configured for the activity. For
        /// example, DocCount 0 and ErrorCount 3 give two lines: the "complete" line and
        /// "Errors/warnings: 3."
        /// </summary>
        protected virtual void SendEmailNotifications(NotificationData notification)
        {
            var activityName = notification.Activity.GetDescription();
            var notificationMessageBuilder = new System.Text.StringBuilder();
            notificationMessageBuilder.AppendLine($"{activityName} complete.");
            if (notification.DocCount > 0)
            {
                notificationMessageBuilder.AppendLine($"Total {notification.DocTypeLabel} processed: {notification.DocCount}.");
            }
            if (notification.ErrorCount > 0)
            {
                notificationMessageBuilder.AppendLine($"Errors/warnings: {notification.ErrorCount}.");
            }

            var results = EdaCase.EdaEnvironment.EmailNotifications.SendNotifications(
              notification.Activity,
              EdaCase,
              notificationMessageBuilder.ToString());

            // An empty result set means no recipients were configured; otherwise each result is
            // logged as success or as a warning with the reply message.
            if (!results.Any())
            {
                Log.Info("No email notifications were configured for this activity.");
                return;
            }

            foreach (var result in results)
            {
                if (result.Success)
                {
                    Log.Info($"Email notification successfully sent for email addresses: {result.EmailAddresses}");
                }
                else
                {
                    Log.Warning($"Email notification could not be sent for email addresses: {result.EmailAddresses}");
                    Log.Warning($"Error message returned: {result.ReplyMessage}");
                }
            }
        }

        public event EventHandler<Exception> ProcessingExceptionOccurred;
        /// <summary>
        /// The order matters: the agent instance id is needed for the log file name, and logging is
        /// set up before the startup lines so they land in the new file. The lock and agent
        /// registration come last.
        /// </summary>
        public void InitializeSession()
        {

            var agentInstanceRepo = new AgentInstanceRepository(EdaCase.Connector);
            AgentInstanceId = agentInstanceRepo.AddAgentInstance(Config.AgentUid, Activity.ToString());

            InitializeLogging();

            if (_logCommonStartupInfo) LogCommonStartupInfo();

            InitializeProcess();
            Log.Info("Agent initialized.");
        }

        private void InitializeLogging()
        {
            // When another component owns the default log target, this method also skips the level
            // override file and the Query retry logger hookup.
            if (Log.DefaultLogTargetAssignmentBlocked)
            {
                Log.Debug($"ProcessBase: LogTarget assignment is blocked.  It is set to {Log.Logger.Default.LogTargetName}.  Not initializing LogTarget here.");
                return;
            }

            try
            {
                string dir     = EdaCaseInfo.GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.Logs, true);
                // Logs go in a subfolder named for the local date in MM-dd-yyyy form under the
                // case Logs directory, created on demand.
                string logPath = Path.Combine(dir, DateTime.Now.ToString("MM-dd-yyyy"));

                if (!Directory.Exists(logPath)) Directory.CreateDirectory(logPath);

                string filename = Config.AgentUid.ToSafeWindowsFileName("_");
                // For example, activity FinalJobSessionInit with instance id 42 gives
                // "FinalJobSessionInit-[42]-[Agent <uid>].log", where <uid> is the agent uid after
                // ToSafeWindowsFileName("_").
                string fname    = $"{Activity.ToString()}-[{AgentInstanceId.ToString()}]-[Agent {filename}].log";
                if (WriteToSingleLogFile)
                {
                    // Just a single log file per agent: no other agents will write to this.
                    fname = $"{Activity.ToString()}-[Agent {filename}].log";
                }

                var defaultLog = new NLogLogTarget();
                defaultLog.SetConfigurationVariable("logDirectory", logPath);
                defaultLog.SetConfigurationVariable("logFileName", fname);
                defaultLog.LoggingLevel = Config.LoggingLevel;

                Log.Logger.Default = defaultLog;
                // The same target is registered as the default and under the name "DefaultNLog".
                Log.Logger["DefaultNLog"] = defaultLog;

                // The override runs after the configured level is applied, so a level in the
                // override file takes precedence.
                OverrideLogLevel(dir);

                // Query retry errors are routed to warning-level log entries.
                Query.DefaultRetryErrorLogger = Log.Warning;
            }
            catch
            {
                // Not great, but still better than having an agent fail before it even gets started. 
            }
        }

        /// <summary>
        /// Reads only the first line of "&lt;Activity&gt;.LogLevel.txt" in the logs directory, and
        /// an unrecognised value falls back to Info. An empty file makes the [0] index throw, which
        /// is caught and logged as an error.
        /// </summary>
        private void OverrideLogLevel(string overrideFileDirectory)
        {
            if (string.IsNullOrWhiteSpace(overrideFileDirectory)) return;

            string overrideFileName = $"{Activity.ToString()}.LogLevel.txt";
            string overrideFilePath = Path.Combine(overrideFileDirectory, overrideFileName);

            try
            {
                if (File.Exists(overrideFilePath))
                {
                    var logLevel = Log.ConvertToLogLevel(File.ReadAllLines(overrideFilePath)[0], LogLevel.Info);
                    Log.Logger.Default.LoggingLevel = logLevel;

                    Log.Info($"LogLevel overridden to be: {logLevel}. Overridden in file: {overrideFilePath}.");
                }
            }
            catch (Exception e)
            {
                Log.Error($"Issue overriding LoggingLevel.  Override file attempted to be read: {overrideFilePath}. Error: {e.ToLogMessage()}");
            }
        }

        /// <summary>
        /// File name, size and retry count are copied to ProcessAgent on every call, before the
        /// throttle check. The agent is then saved and checked for stop conditions only when
        /// ignoreInterval is set or the update interval has passed. For example, with a 30 second
        /// interval and a save 10 seconds ago, the call returns before UpdateAgent.
        /// </summary>
        internal virtual void UpdateProcess(bool ignoreInterval = false, bool checkMaxAgents = false, string fileName = null, long? fileSize = null, int? retryCount = null)
        {
            if (fileName != null)
            {
                ProcessAgent.CurrentFile      = fileName;
                ProcessAgent.CurrentFileStart = DateTime.UtcNow;
            }

            if (fileSize.HasValue)
            {
                ProcessAgent.CurrentFileSize = fileSize.Value;
            }
            
            if (retryCount.HasValue)
            {
                ProcessAgent.RetryCount = retryCount.Value;
            }
            
            if (!ignoreInterval)
            {
                // Within the interval, no cancellation checks run either, so a cancel request is
                // noticed only on a non-throttled call.
                if ((DateTime.UtcNow - ProcessAgent.LastUpdated).TotalSeconds < EdaCase.Properties.AgentUpdateIntervalSeconds) return;
            }

            var agents = EdaCase.EdaEnvironment.EdaAgents;
            agents.UpdateAgent(ProcessAgent);
            ProcessAgent.LastUpdated = DateTime.UtcNow;

            // The checks run in order and each is skipped once Cancel is true, so the first
            // matching reason is the only one logged. Only the external case skips CancelAgent,
            // because the store already shows the agent as cancelled.
            if ((ProcessAgent.Cancel == false) && agents.IsCancelled(ProcessAgent.Uid))
            {
                ProcessAgent.Cancel = true;
                Log.Info("Cancellation Request Received. Reason: External cancellation request");
            }

            if ((ProcessAgent.Cancel == false) && Config.ServiceMode)
            {
                if (!EdaCase.EdaEnvironment.ServiceClients.ServiceIsRunning(ProcessAgent.ServiceUid))
                {
                    ProcessAgent.Cancel = true;
                    agents.CancelAgent(ProcessAgent.Uid);

                    Log.Info("Cancellation issued. Reason: Could not contact parent service");
                }
            }

            if ((ProcessAgent.Cancel == false) && EdaCase.EdaEnvironment.CaseListings.IsCaseSuspended(EdaCase.Properties.Uuid))
            {
                ProcessAgent.Cancel = true;
                agents.CancelAgent(ProcessAgent.Uid);

                Log.Info("Cancellation issued. Reason: Case was suspended");
            }

            // The max-agents check runs only when the caller passes checkMaxAgents.
            if ((ProcessAgent.Cancel == false) && checkMaxAgents && EdaCase.Admin.IsAgentMaxExceededForActivity(Activity))
            {
                ProcessAgent.Cancel = true;
                agents.CancelAgent(ProcessAgent.Uid);

                Log.Info("Cancellation issued. Reason: Max agents exceeded for activity " + Activity.ToString());
            }

            // Cancelled is only ever set to true here; it is reset to false only in
            // InitializeProcess.
            if (ProcessAgent.Cancel)
            {
                Cancelled = ProcessAgent.Cancel;
            }
        }

        private void InitializeProcess()
        {
            // Resetting Cancelled first lets a reused instance start a fresh session uncancelled.
            Cancelled = false;
            EdaCase.ActivityModel.VerifyTable();

            // The lock file path is the case Locks directory joined with the activity's lock file
            // name.
            string lockFile = Path.Combine(EdaCaseInfo.GetCaseDirectory(EdaCase.HomeDir, CaseDirectories.Locks), IXVARO.EdaData.Activity.LockFilename(Activity));
            if (!string.IsNullOrWhiteSpace(lockFile))
            {
                // Single-agent activities take an ExclusiveLockFile; all others share a
                // MultiLockFile on the same path.
                if (Activity.IsSingleAgentActivity())
                {
                    _singleAgentActivityLock = new ExclusiveLockFile(lockFile);
                    if (_singleAgentActivityLock.Acquire())
                    {
                        _activityLockAcquired = true;
                        Log.Info("Single Agent - lock file acquired");
                    }
                    else
                    {
                        _activityLockAcquired = false;
                        Log.Info("Single Agent - unable to acquire lock file");
                    }
                }
                else
                {
                    _multiAgentActivityLock = new MultiLockFile(lockFile);
                    if (_multiAgentActivityLock.Acquire())
                    {
                        _activityLockAcquired = true;
                        Log.Info("Multiple Agent - lock file acquired");
                    }
                    else
                    {
                        _activityLockAcquired = false;
                        Log.Info("Multiple Agent - unable to acquire lock file");
                    }
                }

                // The activity is marked active only when the lock was acquired, which matches
                // CloseProcess clearing it only in that case.
                if (_activityLockAcquired)
                {
                    EdaCase.ActivityModel.SetActivityState(Activity, true);
                }
            }

            // The agent is registered with the current OS process id even when the lock was not
            // acquired; CloseProcess later stops it.
            ProcessAgent = EdaCase.EdaEnvironment.EdaAgents.InitializeAgent(Config.AgentUid, Config.ServiceUid, EdaCase.Properties.Uuid, Activity, true, Process.GetCurrentProcess().Id);

            IsInitialized = true;
        }
    }
}
