/*
 * Runs a native OILink.exe worker process and drives it with protobuf messages: ToNative messages
 * go out and ToClient messages come back. The messages travel either over redirected stdin/stdout,
 * framed by a 5-byte header, or through a named memory-mapped file whose ownership passes back and
 * forth under a named mutex. The static init finds the executable, starts a probe instance to read
 * and check the native version and protocol, and then ends it. Each public API call builds one
 * request, sends it, and blocks in waitForMessage. That loop serves the native side's callbacks
 * against IO objects registered in m_fileslist under integer ioIds until the expected reply type
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices ;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Google.Protobuf;
using Newtonsoft.Json;
using oilinkmessages;
using Relativity.Logging;
using OILink.API;
using OutsideIn;
using OutsideIn.Annotations;
using OutsideIn.Common;
using OutsideIn.Common.Interface;
using OutsideIn.Options;
using static System.BitConverter;

namespace OILink
{
    /// <summary>
    /// Each instance owns one native process, one transport channel and one ioId table. Every
    /// exchange is one request followed by its reply, because waitForMessage blocks until the
    /// awaited type comes back. In shared-memory mode the data mutex is thread-affine, so the
    /// thread that created or last acquired it must be the one that later releases it.
    /// </summary>
    public class OILink : API.IOILink, IProcessOwner
    {
        // Optional way to use Shared Memory between the native oilink and .Net OILink
        // Performance is degraded due to the need to block shared memory access between handle Open and Close
        public static bool UseSharedMemory = true;
        /// <summary>
        /// Read-through view of the static switch, used by the message read and write paths. The
        /// value must stay the same between startExe and endProcess, because startExe sets up only
        /// the channel for the value it saw at that moment.
        /// </summary>
        private static bool _UseSharedMemory => UseSharedMemory;
        /// <summary>
        /// Null means there is no live process. isAlive, startProcess, endProcess and
        /// handleErrorMessage set it to null once the process is seen to have exited or reported a
        /// fatal error, and readSMMessage then returns null instead of waiting.
        /// </summary>
        private System.Diagnostics.Process m_nativeProcess;
        /// <summary>
        /// Holds the process id reported by the native side in its Imhere reply during
        /// startProcess, not the id of the .NET Process object. ToString uses the latter.
        /// </summary>
        private int m_nativeProcessId;
        /// <summary>
        /// These static flags are set once by init from environment variables and shared by every
        /// instance. startExe turns them into command-line switches for each new native process.
        /// </summary>
        private static bool m_printDebug = false;
        private static bool m_printDebugIo = false;
        private static bool m_noSourceCache = false;
        private static bool m_noSinkCache = false;
        private static bool m_redirectStdErr = false;
        /// <summary>
        /// Flattened name/value pairs: each even index holds a variable name and the next odd index
        /// holds its value. startExe loops Length / 2 times, so a trailing unpaired element is
        /// ignored.
        /// </summary>
        private static string[] m_additionalEnv = null;
        /// <summary>
        /// Process-wide status cached by the first init call. Later init calls return it unchanged,
        /// whether that first probe succeeded or failed.
        /// </summary>
        private static OILinkStatus _Status = null;
        /// <summary>
        /// Callback fired once, when the first Root-association new-file notification arrives;
        /// handleNewFileInfo then clears it so it cannot fire again.
        /// </summary>
        private API.RootFileCreated _rootFileCreationNotifier;

        /// <summary>
        /// Stamped on every OILogMessage and OILinkLogMessage built here, so log lines from one
        /// conversion can be correlated.
        /// </summary>
        private string m_ConversionId;
        public int NativeProcessId { get { return m_nativeProcessId; } }
        public string ConversionId
        {
            get
            {
                return m_ConversionId; }
            set { m_ConversionId = value; }
        }

        /// <summary>
        /// Set only in stdio mode, after Process.Start; shared-memory mode leaves both null.
        /// closeNativeIO closes them and nulls them.
        /// </summary>
        private StreamWriter m_nativeCin = null;
        private StreamReader m_nativeCout = null;

        /// <summary>
        /// Maps the ioIds the native side uses in its IO callbacks to the local IO objects that
        /// serve them. Entries are added by open, export, save, option, callback and stamp paths.
        /// IODataEof handling removes one entry; FIGetFileId and DACloseDocument clear the whole
        /// table.
        /// </summary>
        private Dictionary<int, IBasicIO> m_fileslist = new Dictionary<int, IBasicIO>();
        /// <summary>
        /// Next ioId to hand out. It is post-incremented, so starting from 1 the first registration
        /// gets id 1 and the counter becomes 2. Only FIGetFileId touches it otherwise, raising 0 to
        /// 1; DACloseDocument does not reset it, so ids keep growing across documents.
        /// </summary>
        private int m_MaxFileID = 0;

        /// <summary>
        /// Refreshed by DAOpenNextDocument through an extra DAGetFileId round trip after the native
        /// side answers Ok.
        /// </summary>
        private IOILinkFileIdResult m_inputFileId;

        /// <summary>
        /// The callback used for file-creation, open-file, page and new-file notifications.
        /// EXOpenExport and SetCallback set it, falling back to m_defaultcallback when given null.
        /// </summary>
        private API.IOILinkCallback m_callback;
        /// <summary>
        /// Built in the constructor and bound to this instance, so a null callback argument always
        /// has something to fall back to.
        /// </summary>
        private API.IOILinkCallback m_defaultcallback;

        /// <summary>
        /// The input, output and template directories are derived from the underlying files of the
        /// sources, sinks and template option. DACloseDocument resets all three to null;
        /// EXCloseExport resets only the output directory.
        /// </summary>
        private DirectoryInfo m_outputDirectory;
        private DirectoryInfo m_inputDirectory;

        private DirectoryInfo m_templateDirectory;

        /// <summary>
        /// Usage counter grown by increaseAge and reported as the ProcessAge metric by
        /// SetMetricsDict.
        /// </summary>
        private int m_age = 0;

        /// <summary>
        /// Null until SetMetricsDict runs. Every byte, file and hash update in the IO handlers is
        /// guarded by a null check, so metrics are optional.
        /// </summary>
        private OILinkMetricsData _oiLinkMetricsData;

        /// <summary>
        /// In shared-memory mode the data mutex marks which side owns the mapped buffer. This side
        /// creates it owned, releases it after each write and reacquires it to read. m_PSem is a
        /// named semaphore with maximum count 1, taken by ReleaseLocalMutex and given back by
        /// LockLocalMutex.
        /// </summary>
        private Mutex m_SMMutex;
        private Semaphore m_PSem;
        private MemoryMappedFile m_MemMapFile;
        private MemoryMappedViewStream m_MemMapFileStream;

        /// <summary>
        /// Stays -1 unless startExe runs in shared-memory mode, which records the configured limit;
        /// SetMetricsDict reports it as ProcessMemLimit.
        /// </summary>
        private int _CurrentProcessMemoryLimit = -1;

        /// <summary>
        /// The stdio frame header is one code byte followed by a 4-byte size. PBMessageHeader is
        /// reused for every read and write, so its position is reset to 0 before each use.
        /// </summary>
        private const int HEADER_SIZE = 5;
        private const byte PB_CODE_BYTE = 191;
        private OILinkByteBuffer PBMessageHeader = new OILinkByteBuffer(HEADER_SIZE);

        /// <summary>
        /// Counts how often each log message key has arrived since the last OutputLogMessages call.
        /// HandleLogMessage uses the counts to cap warnings and worse; OutputLogMessages reports
        /// the capped totals and clears the table.
        /// </summary>
        private Dictionary<OILinkLogMessage, int> _LoggedMessagesHistogram = new Dictionary<OILinkLogMessage, int>();

        private OutsideIn.MetricsCollector _Metrics { get; set; }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetProcessMemoryLimit(int MemoryLimit)
        {
        }

        /// <summary>
        /// Stores the collector and seeds the static metrics. It reads _Status.VersionInfo, so a
        /// successful init must have run first whenever MetricsHandler is non-null. ThreadId
        /// records the thread calling this method.
        /// </summary>
        public void SetMetricsDict(OutsideIn.MetricsCollector MetricsHandler, bool GenerateHash)
        {
            _Metrics = MetricsHandler;
            _oiLinkMetricsData = new OILinkMetricsData(MetricsHandler, GenerateHash);
            if (_Metrics != null)
            {
                _Metrics.SetMetric(OutsideIn.MetricKeysData.OIMetricElements.ServiceVersion, _Status.VersionInfo.ToShortVersionString());
                _Metrics.SetMetric(OutsideIn.MetricKeysData.OIMetricElements.OIVersion, _Status.VersionInfo.ToShortVersionString());
                _Metrics.SetMetric(OutsideIn.MetricKeysData.OIMetricElements.ProcessPID, m_nativeProcessId);
                _Metrics.SetMetric(OutsideIn.MetricKeysData.OIMetricElements.ProcessAge, m_age);
                _Metrics.SetMetric(OutsideIn.MetricKeysData.OIMetricElements.ThreadId, System.Threading.Thread.CurrentThread.ManagedThreadId);
                _Metrics.SetMetric(OutsideIn.MetricKeysData.OIMetricElements.ProcessMemLimit, _CurrentProcessMemoryLimit);
            }
        }

        /// <summary>
        /// Flushes the per-conversion metrics, then emits summaries for capped log messages, which
        /// also clears the log histogram.
        /// </summary>
        public void UpdateOILinkMetricsData()
        {
            _oiLinkMetricsData?.UpdateMetrics();
            OutputLogMessages();
        }

        /// <summary>
        /// The caller-info attributes let the compiler fill in the line, file path and member, and
        /// only the file name part of the path is kept. It logs at verbose level whenever a logger
        /// exists; m_printDebug is not consulted.
        /// </summary>
        private void DebugPrint(string strMsg, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string callingFilePath = "" , [CallerMemberName] string caller = null)
        {
            OILogMessage Message = new OILogMessage(m_ConversionId,strMsg, lineNumber, Path.GetFileName(callingFilePath), caller) ;

            OutsideInGlobals.Logger?.LogVerbose("{@oilmsg}",
               new object[]
              {
                   Message
              }) ;

        }

        /// <summary>
        /// Same as the overload above, but attaches the exception to the verbose log entry.
        /// </summary>
        private void DebugPrint(System.Exception ex, string strMsg, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string callingFilePath = "", [CallerMemberName] string caller = null)
        {
            OILogMessage Message = new OILogMessage(m_ConversionId, strMsg, lineNumber, Path.GetFileName(callingFilePath), caller);

            OutsideInGlobals.Logger?.LogVerbose(ex, "{@oilmsg}",
              new object[]
             {
                   Message
             });
        }


        /// <summary>
        /// Starts the native process at once, so any failure in startProcess propagates out of the
        /// constructor. The default callback is created and bound before startProcess; m_callback
        /// itself stays unset until SetCallback or EXOpenExport runs.
        /// </summary>
        public OILink(IOILinkConfiguration Config)
        {
            m_nativeProcess = null;
            OILinkCallback defaultCallback = new OILinkCallback();
            defaultCallback.setOILink(this);
            m_defaultcallback = defaultCallback;

            startProcess(Config);

            DebugPrint("Process: " + m_nativeProcessId);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static IOILinkStatus init(DirectoryInfo OILinkDir, IOILinkConfiguration Config)
        {
            return init(OILinkDir, OILinkMonitor.DEFAULT_IDLE_PROCESSTIMEOUT, Config);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static IOILinkStatus init(DirectoryInfo OILinkDir, uint WorkerProcessTimeOut, IOILinkConfiguration Config)
        {
            StringBuilder builder = new StringBuilder();
            // Returns the cached status even if the earlier attempt failed; it does not retry.
            if (_Status != null) return _Status;
            _Status = new OILinkStatus();

            // Get Enviromnent Variables
            m_redirectStdErr = Environment.GetEnvironmentVariable("OILinkRedirectStderr") != null;
            m_printDebugIo = Environment.GetEnvironmentVariable("OILinkPrintDebugIo") != null;
            m_printDebug = Environment.GetEnvironmentVariable("OILinkPrintDebug") != null;

            // Print Debug and Print Debug IO requires Redirecting standarderr as well
            // this redirection causes all error lines with .Data to be printed to the console.
            if (m_printDebug || m_printDebugIo)
            {
                // Debug output from the native side goes to stderr, so either debug flag forces
                // the redirect that routes stderr lines to the console through OnErrorDataHandler.
                m_redirectStdErr = true;
            }

            m_noSourceCache = Environment.GetEnvironmentVariable("OILinkNoSourceCache") != null;
            m_noSinkCache = Environment.GetEnvironmentVariable("OILinkNoSinkCache") != null;

            // validOILinkDir stays null until a candidate directory holds OILink.exe, and each
            // later search step runs only while it is still null.
            string validOILinkDir = null;
            string pathToOILink = null;
            if (OILinkDir != null)
            {
                pathToOILink = OILinkDir.FullName;
                if (DirectoryContainsOILinkExe(pathToOILink))
                {
                    validOILinkDir = pathToOILink;
                }
                builder.AppendLine(string.Format("Attempted to use directory provided {0} - Success : {1}", OILinkDir.FullName,
                    validOILinkDir != null));
            }

            if (validOILinkDir == null)
            {
                pathToOILink = Environment.GetEnvironmentVariable("OILinkLocation");
                if (DirectoryContainsOILinkExe(pathToOILink))
                {
                    validOILinkDir = pathToOILink;
                }
            }
            if (validOILinkDir == null)
            {
                pathToOILink = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "oi");
                if (DirectoryContainsOILinkExe(pathToOILink))
                {
                    validOILinkDir = pathToOILink;
                }
                builder.AppendLine(string.Format("Attempted to use oi subdirectory relative to location where the application is located {0} - Success : {1}", pathToOILink,
                    validOILinkDir != null));
            }
            if (validOILinkDir == null)
            {
                pathToOILink = Path.Combine(System.IO.Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location).FullName, "oi");
                if (DirectoryContainsOILinkExe(pathToOILink))
                {
                    validOILinkDir = pathToOILink;
                }
                builder.AppendLine(string.Format("Attempted to use oi subdirectory relative to location where oi.dll (or oilink.dll) is located {0} - Success : {1}",
                    pathToOILink,
                    validOILinkDir != null));
            }
            // No candidate held the executable: the load failure is logged and the status is
            // marked unavailable with the collected search trace. Because this return comes before
            // the try, WorkerProcessTimeout is not set on this path.
            if (validOILinkDir == null)
            {

                OutsideInGlobals.Logger?.LogInformation("OILink Load failed - information {@loadstatus}",
                    new object[]
                        {
                            builder.ToString()
                        });

                _Status.setProblem("The Outside In executable could not be located" + Environment.NewLine + builder.ToString());
                _Status.setAvailable(false);
                return _Status;
            }
            // Recorded in the shared status before the probe is built, because startExe reads the
            // executable path from _Status.
            FileInfo executable = new FileInfo(Path.Combine(validOILinkDir, "OILink.exe"));
            _Status.setExecutable(executable);
            OILink oilink = null;
            try
            {
                // The probe instance starts a real native process, reads its version information,
                // and is ended in the finally block.
                oilink = new OILink(Config);
                if (oilink.m_nativeProcess != null)
                {
                    // GetVersionInfo throws OILinkException on a version or protocol mismatch.
                    // Only IOException is caught below, so other exceptions leave init after the
                    // finally block has run.
                    _Status.VersionInfo = oilink.GetVersionInfo();
                    _Status.setAvailable(true);
                    OutsideInGlobals.Logger?.LogInformation("OILink executable to use: {@path}", new object[] {executable.FullName});
                }
                else
                {
                    // The problem text notes whether credentials were supplied, because startExe
                    // passes them to Process.Start.
                    if (Config.Authenticate != null)
                        builder.AppendLine("OILink was attempted to be used with User Authentication");
                    else
                        builder.AppendLine("OILink was attempted to be used without User Authentication");
                    _Status.setProblem("Failed to start OILink executable" + Environment.NewLine + builder.ToString());
                }
            }
            catch (IOException ioex)
            {
                _Status.setProblem(ioex.Message + Environment.NewLine + builder.ToString());
            }
            finally
            {
                // Runs on every path after the executable was found. The timeout is applied, and a
                // probe that was built is shut down; oilink stays null if the constructor threw.
                OILinkMonitor.WorkerProcessTimeout = WorkerProcessTimeOut;
                oilink?.endProcess();
            }
        return _Status;
        }

        /// <summary>
        /// A null directory, such as an unset environment variable, counts as not found.
        /// </summary>
        private static bool DirectoryContainsOILinkExe(string DirName)
        {
            if (DirName == null) return false;
            return File.Exists(Path.Combine(DirName, "OILink.exe"));
        }

        public void increaseAge(int count)
        {
            m_age += count;
        }

        public int getAge()
        {
            return m_age;
        }

        /// <summary>
        /// Reading Process.ExitCode throws InvalidOperationException while the process is still
        /// running, so that is the liveness probe. If the read succeeds the process has exited, and
        /// its state is cleared. An interrupt during the probe counts as alive only when the caller
        /// says one may be expected; otherwise it is rethrown.
        /// </summary>
        public bool isAlive(bool PossibleInterruptError)
        {
            if (m_nativeProcess == null)
                return false;
            try
            {
                m_nativeProcess.ExitCode.ToString();
                m_nativeProcess = null;
                closeNativeIO();
                return false;
            }
            catch (ThreadInterruptedException )
            {
                if (PossibleInterruptError)
                {
                    OutsideInGlobals.Logger?.LogWarning(string.Format("Thread Id {0} captured thread interrupt exception",System.Threading.Thread.CurrentThread.ManagedThreadId));
                    return true;
                }
                else
                {
                    throw;
                }
            }
            catch (System.InvalidOperationException)
            {
                return true;
            }
        }

        /// <summary>
        /// Makes sure a usable native process exists. An existing process that has exited is
        /// dropped. One still running is reused if it answers a Ready handshake, and killed if that
        /// handshake throws IOException. Otherwise a new executable is started, checked for an
        /// early exit, sent Starting with this process's id, expected to answer Imhere, and finally
        /// given a Ready handshake.
        /// </summary>
        private void startProcess(IOILinkConfiguration Config)
        {
            DebugPrint("startProcess begin");
            if (m_nativeProcess != null)
            {
                try
                {
                    // A successful ExitCode read means the old process is gone; the
                    // InvalidOperationException below means it is still running and may be reused.
                    m_nativeProcess.ExitCode.ToString();
                    m_nativeProcess = null;
                    closeNativeIO();
                }
                catch (System.InvalidOperationException)
                {
                    // Process is still running
                    DebugPrint("OILink process still running, ok");
                }
            }
            if (m_nativeProcess != null)
            {
                try
                {
                    if (checkReady())
                        return;
                }catch(System.IO.IOException )
                {
                    // kill it...
                    DebugPrint("Killing OILink");
                    endProcess();
                }
            }

            if (m_nativeProcess == null)
            {
                // startExe sets m_nativeProcess, and the channel in stdio mode, before the checks
                // below use them.
                startExe(Config);
                try
                {
                    // The short pause lets a native process that fails at startup exit, so the
                    // ExitCode check below can catch it.
                    Thread.Sleep(250);
                }
                catch (System.Exception )
                {
                    // Re-raises the interrupt on the current thread so the interruption is not
                    // lost.
                    System.Threading.Thread.CurrentThread.Interrupt();
                }
                try
                {
                    // Throws InvalidOperationException while the process is still running, which
                    // the empty catch below turns into the normal path. A return here means the
                    // process has already exited.
                    int exitCode = m_nativeProcess.ExitCode;
                    if (exitCode != 0)
                    {
                        // A nonzero exit may have left an error message in the channel. It is read
                        // on a worker task so a silent process cannot block startup for more than
                        // 10 seconds. An exception thrown inside the task surfaces from Wait
                        // wrapped in an AggregateException.
                        var task = Task.Run(() =>
                        {
                            oilinkmessages.ToClient message = readPBMessage();
                            if (message == null || message.Type == ToClient.Types.Type.Errorresponse)
                            {
                                closeNativeIO();
                                OutsideInGlobals.Logger?.LogInformation("Error received from oilink.exe trying to start process.");
                                handleErrorMessage(message.ErrorResponse, "startProcess");
                            }
                        });
                        var timeOutTime = TimeSpan.FromSeconds(10);
                        if(!task.Wait(timeOutTime))
                        {
                            OutsideInGlobals.Logger?.LogInformation("Did not recieve response from oilink.exe trying to start process.");
                            throw new OILinkException("Incorrect installation of unmanaged modules (check for possible incompatible OILink.exe version)");
                        }

                    }
                    // Reached when the exit code was 0, or when the error task finished without
                    // throwing. In both cases the process is gone, so the state is cleared before
                    // the generic failure is thrown.
                    m_nativeProcess = null;
                    closeNativeIO();

                    // Backup
                    throw new System.Exception("Failed to start the OILink native process "+ _Status.getExecutable().FullName + " returned " + exitCode);
                }
                catch (System.InvalidOperationException ) { }

                try
                {
                    // The Starting message carries this process's id. The Imhere reply gives the
                    // id the native side reports for itself.
                    oilinkmessages.ToNative message = new ToNative();
                    message.Type = ToNative.Types.Type.Starting;
                    OIStart start = new OIStart();
                    start.ProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;
                    message.OiStartData = start;
                    this.sendPBMessage(message);
                    oilinkmessages.ToClient resp = this.readPBMessage();

                    if (resp == null || resp.Type != ToClient.Types.Type.Imhere)
                    {
                        if (resp == null)
                            OutsideInGlobals.Logger?.LogInformation("Message from oilink.exe is null");
                        else
                            OutsideInGlobals.Logger?.LogInformation("Message from oilink.exe was of type {@type} while expecting Imhere", new object[] {resp.Type});
                        // Thrown from inside the try, but the OILinkException catch below rethrows
                        // it, so only other exception types are swallowed.
                        throw new OILinkException($"Incompatible OILink.exe version possibly used - Expected message {ToClient.Types.Type.Imhere} but received {resp} from OILink native process");
                    }
                    m_nativeProcessId = resp.ImHere.ProcessId;
                }
                catch(OILinkException ) { throw; }
                catch(Exception ) {}

                // Still non-null here unless a message read inside the handshake reached
                // handleErrorMessage for the fatal code.
                if (m_nativeProcess == null)
                {
                    throw new OILinkException("Failed to start the OILink native process");
                }
                // A final Ready handshake. It throws OILinkException if the reply is anything but
                // Ready, so startProcess never returns with an unresponsive process.
                checkReady();
            }
        }

        /// <summary>
        /// In shared-memory mode it only drops the stream and mapping references. readSMMessage and
        /// sendSMMessage test the stream for null, so afterwards reads return null and sends throw
        /// InvalidOperationException. In stdio mode it closes both pipes, printing close errors to
        /// the console, and nulls them.
        /// </summary>
        private void closeNativeIO()
        {
            if (UseSharedMemory)
            {
                m_MemMapFileStream = null;
                m_MemMapFile = null;
            }
            else
            {
                if (m_nativeCin != null)
                {
                    try { m_nativeCin.Close(); } catch (Exception ex) { Console.WriteLine(ex.Message); }
                    m_nativeCin = null;
                }
                if (m_nativeCout != null)
                {
                    try { m_nativeCout.Close(); } catch (Exception ex) { Console.WriteLine(ex.Message); }
                    m_nativeCout = null;
                }
            }
        }

        /// <summary>
        /// One Ready round trip. It returns true only on a Ready reply and throws otherwise, so a
        /// false result never reaches callers.
        /// </summary>
        private bool checkReady()
        {
            oilinkmessages.ToNative message = new ToNative();
            message.Type = ToNative.Types.Type.Ready;
            sendPBMessage(message);
            oilinkmessages.ToClient resp = readPBMessage();
            if (resp == null || resp.Type != ToClient.Types.Type.Ready)
            {
                DebugPrint("OILink not ready");
                throw new OILinkException(
                   "Ready message did not produce Ready response from native process, instead received " + resp);
            }

            DebugPrint("OILink ready");
            return true;
        }

        /// <summary>
        /// Two round trips read the very next message directly, without the waitForMessage
        /// dispatch, so the native side must answer each request with nothing in between. It
        /// rejects any native major version below 2020, and any protocol version other than 3 or
        /// differing message-type maxima.
        /// </summary>
        private OITVersion GetVersionInfo()
        {
            OITVersion version = null;
            oilinkmessages.ToNative message = new ToNative();
            message.Type = ToNative.Types.Type.Coreversioninfo;
            sendPBMessage(message);
            oilinkmessages.ToClient resp = readPBMessage();
            if (resp == null || resp.Type != ToClient.Types.Type.Coreversionresponse)
            {
                throw new OILinkException(
                   "Get Core Version message did not produce CoreVersionResponse from native process, instead received " + resp);
            }
            version = new OITVersion(resp.VersionInformation.StrVersion, resp.VersionInformation.BuildDate, resp.VersionInformation.BuildTime);
            Version assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            if (version.MajorVersion < 2020)
            {
                throw new OILinkException(string.Format("Incompatible oilink version. oi.dll version = {0} and oilink.exe version = {1}",
                    assemblyVersion, version.ToShortVersionString()));
            }

            message = new ToNative();
            message.Type = ToNative.Types.Type.Protofileversioninfo;
            sendPBMessage(message);
            resp = readPBMessage();
            if (resp == null || resp.Type != ToClient.Types.Type.Protofileversionresponse)
            {
                throw new OILinkException(
                   "Get Protofileversioninfo message did not produce Protofileversionresponse from native process, instead received " + resp);
            }

            // Compares the highest numeric value of each message-type enum with the maxima the
            // native side reports. For example, if the local ToClient enum tops out at 40 and the
            // native side reports 40 they agree; adding a message type on only one side makes the
            // maxima differ.
            int maxToClientMsgs = Enum.GetValues(typeof(ToClient.Types.Type)).Cast<int>().Max();
            int maxToNativeMsgs = Enum.GetValues(typeof(ToNative.Types.Type)).Cast<int>().Max();
            var protoInfo = resp.ProtoFileVersionInformation;
            if (protoInfo.ProtoFileVersion != 3 ||
                protoInfo.MaxToClientMsgs != maxToClientMsgs ||
                protoInfo.MaxToNativeMsgs != maxToNativeMsgs)
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine("Incompatible oilink.exe version");
                builder.AppendLine(string.Format("OI.DLL      Version = {0}  ProtoVersion = {1}   ToNativeMsg Count = {2} ToClientMsg Count = {3}",
                    assemblyVersion, 3, maxToNativeMsgs, maxToClientMsgs));
                builder.AppendLine(string.Format("OiLink.exe  Version = {0}  ProtoVersion = {1}   ToNativeMsg Count = {2} ToClientMsg Count = {3}",
                    version.ToShortVersionString(), protoInfo.ProtoFileVersion, protoInfo.MaxToNativeMsgs, protoInfo.MaxToClientMsgs));
                throw new OILinkException(builder.ToString());
            }
            return version;
        }

        /// <summary>
        /// Ends the native process. An already-exited process is just cleared. A running one is
        /// sent Exit, given 100 ms, and killed if still running; Kill failures are ignored. Both
        /// those paths end with the process reference nulled and the channel closed. Send errors of
        /// type IOException or ApplicationException are only logged, so shutdown continues.
        /// </summary>
        public void endProcess()
        {
            DebugPrint("endProcess begin");
            if (m_nativeProcess == null)
            {
                DebugPrint("endProcess nativeProcess == null");
                return;
            }
            try
            {
                m_nativeProcess.ExitCode.ToString();
                m_nativeProcess = null;
                closeNativeIO();
                DebugPrint("endProcess nativeProcess has exited");
                return;
            }
            catch (System.InvalidOperationException)
            {
                // Process is still running
            }

            DebugPrint("endProcess sending Exit message");
            try
            {
                oilinkmessages.ToNative message = new ToNative();
                message.Type = ToNative.Types.Type.Exit;
                // In shared-memory mode the send releases the data mutex, which throws
                // ApplicationException if the calling thread does not own it. That is why
                // ApplicationException is caught below.
                sendPBMessage(message);
            }
            catch (IOException ex)
            {
                DebugPrint("endProcess Exit send got exception " + ex);
            }
            catch (ApplicationException ex)
            {
                DebugPrint("ApplicationException occurred " + ex.Message);
            }

            try
            {
                Thread.Sleep(100);
            }
            catch (System.InvalidOperationException)
            {
                System.Threading.Thread.CurrentThread.Interrupt();
            }

            try
            {
                DebugPrint("endProcess checking exit value");
                // Throws InvalidOperationException if the process ignored Exit and is still
                // running, which leads to Kill.
                m_nativeProcess.ExitCode.ToString();
                DebugPrint("endProcess nativeProcess has exited");
            }
            catch (System.InvalidOperationException)
            {
                try { m_nativeProcess.Kill(); } catch (Exception) { }
                DebugPrint("endProcess nativeProcess was destroyed");
            }
            m_nativeProcess = null;
            closeNativeIO();
        }

        /// <summary>
        /// Echoes each native stderr line to the console. When the stream closes, Data is null and
        /// a blank line is printed.
        /// </summary>
        private static void OnErrorDataHandler(object sendingProcess, DataReceivedEventArgs errLine)
        {
            Console.WriteLine(errLine.Data);
        }

        /// <summary>
        /// Both names are generated per process by startExe from the same GUID and passed to the
        /// native side. LockLocalMutex reopens the data mutex by this name.
        /// </summary>
        private string DataMutexName { get; set; }

        private string ProcessSemaphoreName { get; set; }

        public API.RootFileCreated RootFileCreationNotifier
        {
            get { return _rootFileCreationNotifier; }
            set { _rootFileCreationNotifier = value; }
        }

        /// <summary>
        /// Hands the shared buffer back. It waits for the semaphore, stamps the ASCII bytes WAIT
        /// over the first four bytes of the buffer (the marker and the first half of the size
        /// field), releases the data mutex and drops the reference. LockLocalMutex must run before
        /// any further message exchange, because the read and send paths use m_SMMutex without a
        /// null check.
        /// </summary>
        public void ReleaseLocalMutex()
        {
            if (UseSharedMemory)
            {
                m_PSem.WaitOne();
                m_MemMapFileStream.Seek(0, SeekOrigin.Begin);
                byte[] waitMarker = Encoding.ASCII.GetBytes("WAIT");
                m_MemMapFileStream.Write(waitMarker, 0, waitMarker.Length);
                m_SMMutex.ReleaseMutex();
                m_SMMutex = null;
            }
        }

        /// <summary>
        /// Counterpart of ReleaseLocalMutex. It reopens the data mutex by name, blocks until this
        /// thread owns it, and then returns the semaphore count taken by ReleaseLocalMutex. Both
        /// methods do nothing in stdio mode.
        /// </summary>
        public void LockLocalMutex()
        {
            if (UseSharedMemory)
            {
                m_SMMutex = Mutex.OpenExisting(DataMutexName);
                m_SMMutex.WaitOne();
                m_PSem.Release();
            }
        }

        /// <summary>
        /// Synchronized on the instance. It builds the command line and the transport resources for
        /// one native process and then starts it. Every failure is rethrown wrapped: credential
        /// problems become InvalidDataException and everything else becomes a general Exception
        /// with the original as inner exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void startExe(IOILinkConfiguration Config)
        {
            m_nativeCin = null;
            m_nativeCout = null;
            try
            {
                DebugPrint("starting OILink");
                ProcessStartInfo startInfo = new ProcessStartInfo(_Status.getExecutable().FullName);
                if (UseSharedMemory)
                {
                    // A fresh GUID keeps the mapping, mutex and semaphore names unique per started
                    // process, so several instances can run side by side.
                    string guid = Guid.NewGuid().ToString();
                    string memMapFileName = "SharedMemFile_" + guid;
                    DataMutexName = "Global_OIMutex_" + guid;
                    ProcessSemaphoreName = "Global_OISemaphore_p_" + guid;
                    m_MemMapFile = MemoryMappedFile.CreateNew(memMapFileName, MMFILESIZE);
                    // Offset 0 with size 0 maps a view over the whole mapping.
                    m_MemMapFileStream = m_MemMapFile.CreateViewStream(0, 0);
                    m_PSem = new Semaphore(0, 1, ProcessSemaphoreName);
                    // The semaphore is created with count 0 and maximum 1, and this Release makes
                    // one slot available for ReleaseLocalMutex to take.
                    m_PSem.Release(1);
                    // Created already owned by this thread, so this side holds the buffer first.
                    // The first sendSMMessage can write its request and then release the mutex to
                    // hand it over.
                    m_SMMutex = new Mutex(true, DataMutexName);
                    startInfo.Arguments = string.Format("-MEMLIMIT {0} -PPID {1} -SHMEMHDL {2} {3} {4}",
                        Config.ProcessMemoryLimit, System.Diagnostics.Process.GetCurrentProcess().Id,
                        memMapFileName, DataMutexName, ProcessSemaphoreName);
                    // In shared-memory mode messages never use the pipes, so stdin and stdout are
                    // not redirected.
                    startInfo.RedirectStandardInput = false;
                    startInfo.RedirectStandardOutput = false;
                    _CurrentProcessMemoryLimit = Config.ProcessMemoryLimit;
                }
                else
                {
                    startInfo.RedirectStandardInput = true;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.Arguments = string.Format("-MEMLIMIT {0} -PPID {1}", Config.ProcessMemoryLimit,
                        System.Diagnostics.Process.GetCurrentProcess().Id);
                }
                if (m_printDebug)
                    startInfo.Arguments += " -DEBUG";
                if (m_printDebugIo)
                    startInfo.Arguments += " -DEBUGIO";
                if (m_noSourceCache)
                    startInfo.Arguments += " -NOSOURCECACHE";
                if (m_noSinkCache)
                    startInfo.Arguments += " -NOSINKCACHE";

                startInfo.UseShellExecute = false;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;

                // Other AuthenticationMethod values set the user name but leave the password
                // unset.
                if (Config.Authenticate == null)
                {
                    startInfo.UserName = null;
                    startInfo.Password = null;
                }
                else
                {
                    startInfo.UserName = Config.Authenticate.UserName;
                    switch (Config.Authenticate.AuthenticationMethod)
                    {
                        case AuthenticationMethod.UsernameSecureStringPassword:
                            startInfo.Password = Config.Authenticate.SecureStringPassword;
                            break;
                        case AuthenticationMethod.UsernameClearTextPassword:
                            startInfo.PasswordInClearText = Config.Authenticate.ClearTextPassword;
                            break;
                    }
                }

                if (m_additionalEnv != null)
                {
                    // Walks the flattened pairs. With four elements, for example, it adds element
                    // 0 as the name for element 1 and element 2 as the name for element 3.
                    for (int i = 0; i < m_additionalEnv.Length / 2; i++)
                    {
                        string name = m_additionalEnv[i * 2];
                        string value = m_additionalEnv[i * 2 + 1];
                        DebugPrint("Adding to OILink environment " + name + "=" + value);
                        startInfo.EnvironmentVariables.Add(name, value);
                    }
                }

                if (m_redirectStdErr)
                {
                    startInfo.RedirectStandardError = true;
                }

                // Both console encodings are forced to ASCII; failures, such as when no console is
                // attached, are ignored.
                try { Console.InputEncoding = new ASCIIEncoding(); } catch (Exception) { }
                try { Console.OutputEncoding = new ASCIIEncoding(); } catch (Exception) { }

                // Stdio mode takes the pipes from the started process. Stderr reading starts only
                // when the redirect was requested.
                m_nativeProcess = System.Diagnostics.Process.Start(startInfo);
                if (!UseSharedMemory)
                {
                    m_nativeCin = m_nativeProcess.StandardInput;
                    m_nativeCout = m_nativeProcess.StandardOutput;
                }
                if (m_redirectStdErr)
                {
                    m_nativeProcess.ErrorDataReceived += new DataReceivedEventHandler(OnErrorDataHandler);
                    m_nativeProcess.BeginErrorReadLine();
                }
            }
            catch (Exception ex)
            {
                // A credential failure surfaces as this message text and is turned into
                // InvalidDataException.
                if (ex.Message.Contains("The stub received bad data"))
                    throw new InvalidDataException("Could not start OILink with given credentials", ex);
                throw new Exception("Cannot start the OILink process - " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Checks that the file exists before wrapping it. The FileToBasicIO is built with false,
        /// unlike the sinks elsewhere, which pass true.
        /// </summary>
        public int FIGetFileId(FileInfo finfo, int FIFlags)
        {
            if (finfo == null)
            {
                throw new OILinkException("Source file may not be null");
            }
            if (!finfo.Exists)
            {
                throw new OILinkException("Source file does not exist");
            }
            return FIGetFileId(new FileToBasicIO(finfo, false), FIFlags);
        }

        /// <summary>
        /// Clears every registered IO and reuses id 0, keeping m_MaxFileID above it. Any document
        /// opened earlier loses its IO mappings.
        /// </summary>
        public int FIGetFileId(IBasicIO source, int FIFlags)
        {
            DebugPrint("FIGetFileId BEGIN");
            if (source == null)
            {
                throw new OILinkException("Source parameter may not be null");
            }
            if (!source.CanRead())
            {
                throw new OILinkException("Source must be readable");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Figetfileid;
            oilinkmessages.FIGetFileId getFileId = new oilinkmessages.FIGetFileId();
            m_fileslist.Clear();
            m_fileslist.Add(0, source);
            if (m_MaxFileID == 0) m_MaxFileID = 1;
            getFileId.IoId = 0;
            getFileId.FIFlags = FIFlags;
            mes.FiGetFileId = getFileId;
            sendPBMessage(mes);

            // While waiting, the native side reads the source through IO callbacks against ioId 0
            // registered above.
            ToClient resp = waitForMessage(ToClient.Types.Type.Figetfileidresponse, "FIGetFileId");
            DebugPrint("FIGetFileId END");
            return resp.FiGetFileIdResponse.FileId;
        }

        /// <summary>
        /// Sends only the path: no IO object is registered, so the native side must reach the file
        /// itself.
        /// </summary>
        public int FIGetFileId(string path, int FIFlags)
        {
            DebugPrint("FIGetFileId BEGIN");
            if (path == null)
            {
                throw new OILinkException("Path parameter may not be null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Figetfileidviapath;
            oilinkmessages.FIGetFileIdViaPath getFileId = new oilinkmessages.FIGetFileIdViaPath();
            getFileId.Path = path;
            getFileId.FIFlags = FIFlags;
            mes.FiGetFileIdViaPath = getFileId;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Figetfileidresponse, "FIGetFileId");
            DebugPrint("FIGetFileId END");
            return resp.FiGetFileIdResponse.FileId;
        }

        /// <summary>
        /// The FileInfo and memory-map overloads register their sources as InputFile or InputMemMap
        /// and use fiId 0 unless one is given.
        /// </summary>
        public IOIHandle DAOpenDocument(FileInfo finfo)
        {
            return DAOpenDocument(new FileToBasicIO(finfo, false), 0, InputType.InputFile);
        }

        public IOIHandle DAOpenDocument(FileInfo finfo, int fiId)
        {
            return DAOpenDocument(new FileToBasicIO(finfo, false), fiId, InputType.InputFile);
        }

        public IOIHandle DAOpenDocument(IOIMemMapFile MemMapFileInfo)
        {
            return DAOpenDocument(new MemMapFileToBasicIO(MemMapFileInfo), 0, InputType.InputMemMap);
        }

        public IOIHandle DAOpenDocument(IOIMemMapFile MemMapFileInfo, int fiId)
        {
            return DAOpenDocument(new MemMapFileToBasicIO(MemMapFileInfo), fiId, InputType.InputMemMap);
        }

        /// <summary>
        /// Records the source's directory if it has one, registers the source under the next ioId,
        /// and sends the open request with that id and the chosen IO type. For example, with
        /// m_MaxFileID at 1 after FIGetFileId, the source gets id 1 and the counter becomes 2.
        /// During the wait the native side reads the source through that id. The handle in the
        /// reply identifies the document in later calls.
        /// </summary>
        public IOIHandle DAOpenDocument(IBasicIO source, int fiId, InputType inputType)
        {
            DebugPrint("DAOpenDocument BEGIN");
            if (source == null)
            {
                throw new OILinkException("source parameter may not be null");
            }
            if (!source.CanRead())
            {
                throw new OILinkException("source must be readable");
            }
            FileInfo sourceFile = source.getUnderlyingFile();
            if (sourceFile != null)
            {
                m_inputDirectory = new DirectoryInfo(Path.GetDirectoryName(sourceFile.FullName));
            }
            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, source);

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Daopendocument;
            oilinkmessages.DAOpenDocument openDocument = new oilinkmessages.DAOpenDocument();
            openDocument.IoId = ioId;
            openDocument.FiId = fiId;
            // An InputType not listed here leaves IoType at its protobuf default.
            switch (inputType)
            {
                case InputType.InputFile:
                    openDocument.IoType = IOType.Iofile;
                    break;
                case InputType.InputStream:
                    openDocument.IoType = IOType.Iostream;
                    break;
                case InputType.InputMemMap:
                    openDocument.IoType = IOType.IomemMap;
                    break;
            }
            mes.DaOpenDocument = openDocument;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Daopendocumentresponse, "DAOpenDocument");
            DebugPrint("DAOpenDocument END");
            return new OIHandle(resp.JustHandle.Handle);
        }

        public void DAOpenNextDocument(IOIHandle hexp, FileInfo source)
        {
            DAOpenNextDocument(hexp, new FileToBasicIO(source, false), 0, InputType.InputFile);
        }

        public void DAOpenNextDocument(IOIHandle hexp, FileInfo source, int fiId)
        {
            DAOpenNextDocument(hexp, new FileToBasicIO(source, false), fiId, InputType.InputFile);
        }

        public void DAOpenNextDocument(IOIHandle hexp, IOIMemMapFile MemMapFileInfo)
        {
            DAOpenNextDocument(hexp, new MemMapFileToBasicIO(MemMapFileInfo), 0, InputType.InputMemMap);
        }

        public void DAOpenNextDocument(IOIHandle hexp, IOIMemMapFile MemMapFileInfo, int fiId)
        {
            DAOpenNextDocument(hexp, new MemMapFileToBasicIO(MemMapFileInfo), fiId, InputType.InputMemMap);
        }

        /// <summary>
        /// Registers another source against an already open document under a new ioId; earlier
        /// entries stay registered. After the Ok reply it refreshes m_inputFileId with a second
        /// round trip.
        /// </summary>
        public void DAOpenNextDocument(IOIHandle hdoc, IBasicIO source, int fiId, InputType inputType)
        {
            DebugPrint("DAOpenNextDocument BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("hdoc parameter may not be null");
            }
            if (source == null)
            {
                throw new OILinkException("source parameter may not be null");
            }
            if (!source.CanRead())
            {
                throw new OILinkException("source must be readable");
            }
            FileInfo sourceFile = source.getUnderlyingFile();
            if (sourceFile != null)
            {
                m_inputDirectory = new DirectoryInfo(Path.GetDirectoryName(sourceFile.FullName));
            }
            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, source);
            DebugPrint("Process: " + m_nativeProcessId + " File: " + source);

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Daopennextdocument;
            mes.DaOpenNextDocument = new oilinkmessages.DAOpenNextDocument();
            mes.DaOpenNextDocument.Handle = hdoc.handle;
            mes.DaOpenNextDocument.IoId = ioId;
            mes.DaOpenNextDocument.FiId = fiId;
            switch (inputType)
            {
                case InputType.InputFile:
                    mes.DaOpenNextDocument.IoType = IOType.Iofile;
                    break;
                case InputType.InputStream:
                    mes.DaOpenNextDocument.IoType = IOType.Iostream;
                    break;
                case InputType.InputMemMap:
                    mes.DaOpenNextDocument.IoType = IOType.IomemMap;
                    break;
            }
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DAOpenNextDocument");
            DebugPrint("DAOpenNextDocument END");
            m_inputFileId = DAGetFileId(hdoc);
        }

        /// <summary>
        /// The directories are cleared before the close request is sent. After Ok, by default every
        /// registered IO is closed and the table emptied: inputs, sinks, option files and stamp
        /// files alike. m_MaxFileID is not reset. Passing false leaves all of them registered and
        /// open.
        /// </summary>
        public void DACloseDocument(IOIHandle hdoc, bool bCloseAllOpenSrcDocs = true)
        {
            DebugPrint("DACloseDocument BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DACloseDocument called with hdoc == null");
            }
            m_outputDirectory = null;
            m_inputDirectory = m_templateDirectory = null;

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Daclosedocument;
            mes.JustHandle = new JustHandle();
            mes.JustHandle.Handle = hdoc.handle;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DACloseDocument");
            DebugPrint("DACloseDocument END");

            if (bCloseAllOpenSrcDocs)
            {
                DebugPrint("Closing " + m_fileslist.Count + " items in the files list");
                foreach (IBasicIO io in m_fileslist.Values)
                {
                    io.close();
                }
                m_fileslist.Clear();
            }
        }

        /// <summary>
        /// Returns both the raw and the plain file id from one round trip; DAOpenNextDocument
        /// stores the result in m_inputFileId.
        /// </summary>
        public IOILinkFileIdResult DAGetFileId(IOIHandle hdoc)
        {
            if (hdoc == null)
            {
                throw new OILinkException("DAGetFileId called with hdoc == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dagetfileid;
            mes.JustHandle = new JustHandle();
            mes.JustHandle.Handle = hdoc.handle;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Dagetfileidresponse, "DAGetFileId");
            DebugPrint("File Id: " + resp.DaGetFileIdResponse.FileId);
            return new OILinkFileIdResult(resp.DaGetFileIdResponse.RawFileId, resp.DaGetFileIdResponse.FileId);
        }

        /// <summary>
        /// Pairs whose value is null are left out of the message rather than sent empty.
        /// </summary>
        public void EXAddKeyValuePairs(IOIHandle hexport, Dictionary<string, string> stringPairs)
        {
            DebugPrint("EXAddKeyValuePairs BEGIN");
            if (stringPairs == null)
            {
                throw new OILinkException("EXAddKeyValuePairs called with stringPairs == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Exaddkeyvaluepairs;
            mes.ExAddKeyValuePairs = new oilinkmessages.EXAddKeyValuePairs();
            mes.ExAddKeyValuePairs.Handle = hexport.handle;
            foreach (string key in stringPairs.Keys)
            {
                if (key != null)
                {
                    StringKeyValuePair pair = new StringKeyValuePair();
                    pair.Key = key;
                    pair.Value = stringPairs[key];
                    if (pair.Value != null)
                    {
                        mes.ExAddKeyValuePairs.StringPairs.Add(pair);
                    }
                }
            }
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "EXAddKeyValuePairs");
        }


        /// <summary>
        /// Central receive loop. Log, pulse and metrics messages are handled and acknowledged. IO
        /// and callback requests are served against m_fileslist, and most are answered with their
        /// own response message or an acknowledgement. An ErrorResponse throws through
        /// handleErrorMessage, and an unknown type throws OILinkException. The loop returns the
        /// first message of the awaited type. A null read means the channel or process is gone and
        /// is turned into OILinkException.
        /// </summary>
        private oilinkmessages.ToClient waitForMessage(oilinkmessages.ToClient.Types.Type type, string callingMethod,[CallerLineNumber] int lineNumber = 0, [CallerFilePath] string callingFilePath = "", [CallerMemberName] string caller = null)
        {
            DebugPrint("waitForMessage BEGINS, waiting for " + type);
            bool messageReceived = false;
            oilinkmessages.ToClient resp = null;
            while (messageReceived == false)
            {
                resp = readPBMessage();
                DebugPrint("waitForMessage receives " + resp?.Type);

                if (resp == null)
                {
                    throw new OILinkException("Read from oilink returned null indicating the process died");
                }

                // Every message other than log, pulse and metrics counts as activity for the
                // monitor and is logged at verbose level, tagged with the awaited type and the
                // caller details.
                if (resp.Type != ToClient.Types.Type.Logmessage && resp.Type != ToClient.Types.Type.Pulsemessage && resp.Type != ToClient.Types.Type.Metricsmessage)
                {
                    OILinkMonitor.Pulse(null);
                    OILogMessage Message = new OILogMessage(m_ConversionId, string.Format("{0} - waiting for {1}", resp.Type.ToString(), type),
                       lineNumber, callingFilePath, caller);

                    OutsideInGlobals.Logger?.LogVerbose("GPB Message",
                    new object[]
                     {
                        Message
                    });

                }

                
                    // The awaited type ends the loop before any dispatch below, so waiting for Ok
                    // returns at the first Ok without treating it as a request.
                    if (resp.Type == type)
                {
                    messageReceived = true;
                }
                else if (resp.Type == ToClient.Types.Type.Pulsemessage)
                {
                    // Pulse messages keep the monitor informed while the native side is busy. They
                    // are logged with the collected pulse count and acknowledged with their own
                    // type number.
                    OILinkMonitor.Pulse(null);
                    OILogMessage Message = new OILogMessage(m_ConversionId, string.Format("Pulse - NumPulsesCollected {0}", resp.PulseMessageInfo.NumPulsesCollected));

                    OutsideInGlobals.Logger?.LogInformation( string.Format("Pulse - NumPulsesCollected {0}", resp.PulseMessageInfo.NumPulsesCollected),
                   new object[]
                    {
                        Message
                    });
                    SendAcknowledgementMessage((int)ToClient.Types.Type.Pulsemessage);
                }
                else if (resp.Type == ToClient.Types.Type.Logmessage)
                {
                    HandleLogMessage(resp.LogMessageInfo);
                    SendAcknowledgementMessage((int)ToClient.Types.Type.Logmessage);
                }
                else if (resp.Type == ToClient.Types.Type.Metricsmessage)
                {
                    HandleMetricsMessage(resp.MetricsMessageInfo);
                    SendAcknowledgementMessage((int)ToClient.Types.Type.Metricsmessage);
                }
                else if (resp.Type == ToClient.Types.Type.Iodata)
                {
                    // Iodata carries Count raw bytes after the message. They are written at offset
                    // 0 of the target IO and no acknowledgement is sent.
                    if (m_fileslist.Count != 0)
                    {
                        DebugPrint("   received " + resp.IoData.Count + " bytes from ioId " + resp.IoData.IoId);
                        var ioQuery = resp.IoData;
                        IOILinkByteBuffer buffer = ReadBytes(ioQuery.Count);
                        m_fileslist[ioQuery.IoId].writeAt(0, buffer);
                        if (_oiLinkMetricsData != null)
                        {
                            _oiLinkMetricsData.OutputBytesWritten += resp.IoData.Count;
                        }
                    }
                }
                else if (resp.Type == ToClient.Types.Type.Ioopen)
                {
                    // Opening an unknown ioId throws before any acknowledgement goes out.
                    var query = resp.JustIoId;
                    if (m_fileslist.ContainsKey(query.IoId))
                    {
                        m_fileslist[query.IoId].Open();
                    }
                    else
                    {

                        throw new Exception("IO id of " + query.IoId + " is invalid");
                    }
                    SendAcknowledgementMessage((int)ToClient.Types.Type.Ioopen);
                }
                else if (resp.Type == ToClient.Types.Type.Iodataeof)
                {
                    // End of data for one ioId. For writable IOs the created-file counter goes up,
                    // and the zero-byte counter too if the result is empty. The IO is then closed
                    // and its id removed, so any later message for that id fails the ContainsKey
                    // checks.
                    if (m_fileslist.Count != 0)
                    {
                        var query = resp.IoDataEof;
                        if (_oiLinkMetricsData != null && m_fileslist[query.IoId].canWrite())
                        {
                            if (m_fileslist[query.IoId].getSize() == 0)
                            {
                                _oiLinkMetricsData.NumZeroByteFilesCreated++;
                            }
                            _oiLinkMetricsData.NumFilesCreated++;
                        }
                        m_fileslist[query.IoId].close();
                        m_fileslist.Remove(query.IoId);
                        SendAcknowledgementMessage((int)ToClient.Types.Type.Iodataeof);
                    }
                }
                else if (resp.Type == ToClient.Types.Type.Iowritebytes)
                {
                    // The payload is read from the channel before it is hashed, so the hash and
                    // byte metrics cover exactly Count bytes. It is then written at the requested
                    // position and acknowledged. An unknown id throws without reading the payload.
                    if (m_fileslist.Count != 0 &&
                        m_fileslist.ContainsKey(resp.IoWriteBytes.IoId))
                    {
                        var query = resp.IoWriteBytes;
                        DebugPrint("   received " + query.Count + " bytes for position " + query.Position + " to ioId " + query.IoId);
                        IOILinkByteBuffer data = ReadBytes(query.Count);
                        if (_oiLinkMetricsData != null)
                        {
                            _oiLinkMetricsData.OutputBytesWritten += query.Count;
                            _oiLinkMetricsData.UpdateHashBlock(data.Buffer, query.Count);
                        }
                        m_fileslist[query.IoId].writeAt(query.Position, data);
                        SendAcknowledgementMessage((int)ToClient.Types.Type.Iowritebytes);
                    }
                    else
                    {
                        throw new System.Exception("IO id of " + resp.IoWriteBytes.IoId + " is invalid");
                    }
                }
                else if (resp.Type == ToClient.Types.Type.Ioreadbytes)
                {
                    // Reads, size, memory-map and file-info requests are each answered with a
                    // dedicated response message rather than an acknowledgement.
                    respondToRead(resp.IoReadBytes);
                }
                else if (resp.Type == ToClient.Types.Type.Iogetfilesize)
                {
                    respondToGetFileSize(resp.JustIoId);
                }
                else if (resp.Type == ToClient.Types.Type.Iogetmemmapfileinfo)
                {
                    respondToGetMemMapInfo(resp.JustIoId);
                }
                else if (resp.Type == ToClient.Types.Type.Iogetfileinfo)
                {
                    respondToGetFileInfo(resp.JustIoId);
                }
                else if (resp.Type == ToClient.Types.Type.Newfileinfocallback)
                {
                    handleNewFileInfo(resp.NewFileInfoCallback);
                }
                else if (resp.Type == ToClient.Types.Type.Createnewfilecallback)
                {
                    respondToCreateNewFile(resp.CreateNewFileCallback);
                }
                else if (resp.Type == ToClient.Types.Type.Createnewtempfilecallback)
                {
                    respondToCreateTempFile();
                }
                else if (resp.Type == ToClient.Types.Type.Openfilecallback)
                {
                    respondToOpenFile(resp.OpenFileCallback);
                }
                else if (resp.Type == ToClient.Types.Type.Errorresponse)
                {
                    // Always throws, ending the wait with OILinkErrorCodeException.
                    handleErrorMessage(resp.ErrorResponse, callingMethod);
                }
                else if (resp.Type == ToClient.Types.Type.Newpagecallback)
                {
                    respondToNewPage(resp.NewPageCallback);
                }
                else if (resp.Type == ToClient.Types.Type.Pageinfocallback)
                {
                    respondToPageInfo(resp.PageInfoCallback);
                }
                else
                {
                    throw new OILinkException("waitForMessage received unexpected message -" + resp.Type);
                }

            }
            DebugPrint("waitForMessage ENDS");
            return resp;
        }


        /// <summary>
        /// Forwards one native metric to the collector by key. It is ignored when no collector is
        /// set, Long values are taken from IntData, and data types not listed are dropped.
        /// </summary>
        private void HandleMetricsMessage(MetricsMessageInfo metricsMessageInfo)
        {
            if (_Metrics == null)
                return;
            switch (metricsMessageInfo.Datatype)
            {
                case MetricsMessageInfo.Types.DataType.String:
                    _Metrics.SetMetric(metricsMessageInfo.Keyname,
                        metricsMessageInfo.StringData);
                    break;
                case MetricsMessageInfo.Types.DataType.Bool:
                    _Metrics.SetMetric(metricsMessageInfo.Keyname,
                        metricsMessageInfo.BoolData);
                    break;
                case MetricsMessageInfo.Types.DataType.Float:
                    _Metrics.SetMetric(metricsMessageInfo.Keyname,
                        metricsMessageInfo.FloatData);
                    break;
                case MetricsMessageInfo.Types.DataType.Long:
                    _Metrics.SetMetric(metricsMessageInfo.Keyname,
                        metricsMessageInfo.IntData);
                    break;
            }
        }

        /// <summary>
        /// Routes a native log message to the logger method matching its level. Metrics-level
        /// messages go to the custom metrics instead of the log, and unknown levels are dropped.
        /// </summary>
        private void OutputLogMessage(OILinkLogMessage logmsg)
        {
            switch (logmsg.GetMessageLevel())
            {
                case LogMessageInfo.Types.LogLevel.LlVerbose:
                    OutsideInGlobals.Logger?.LogVerbose(" {@OILogMsg}  ",
                         new object[]
                         {
                         logmsg
                         });
                    break;
                case LogMessageInfo.Types.LogLevel.LlDebug:
                    OutsideInGlobals.Logger?.LogDebug(" {@OILogMsg}  ",
                        new object[]
                        {
                        logmsg
                        });
                    break;
                case LogMessageInfo.Types.LogLevel.LlInfo:
                    OutsideInGlobals.Logger?.LogInformation(" {@OILogMsg}  ",
                        new object[]
                        {
                        logmsg
                        });
                    break;
                case LogMessageInfo.Types.LogLevel.LlWarning:
                    OutsideInGlobals.Logger?.LogWarning(" {@OILogMsg}  ",
                        new object[]
                        {
                        logmsg
                        });
                    break;

                case LogMessageInfo.Types.LogLevel.LlError:
                    OutsideInGlobals.Logger?.LogError(" {@OILogMsg}  ",
                        new object[]
                        {
                        logmsg
                        });
                    break;


                case LogMessageInfo.Types.LogLevel.LlFatal:
                    OutsideInGlobals.Logger?.LogFatal(" {@OILogMsg}  ",
                        new object[]
                        {
                        logmsg
                        });
                    break;

                case LogMessageInfo.Types.LogLevel.LlMetrics:
                    _oiLinkMetricsData?.AddCustomMetric(logmsg.Message);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Counts each message key before deciding whether to log it. Verbose, debug and info
        /// messages are always logged. A warning, error or fatal message is skipped once its count
        /// passes LOG_MESSAGE_CAP; for example, the 11th identical error in a conversion has count
        /// 11 and is not logged, while the first 10 are.
        /// </summary>
        private void HandleLogMessage(LogMessageInfo logMessageInfo)
        {
            OILinkLogMessage ologmsg = new OILinkLogMessage(m_ConversionId,logMessageInfo);

            bool skipMessage = false;
            if (!_LoggedMessagesHistogram.ContainsKey(ologmsg))
                _LoggedMessagesHistogram[ologmsg] = 0;
            ologmsg.Count = ++_LoggedMessagesHistogram[ologmsg];
            switch (ologmsg.GetMessageLevel())
            {
                case LogMessageInfo.Types.LogLevel.LlVerbose:
                case LogMessageInfo.Types.LogLevel.LlDebug:
                case LogMessageInfo.Types.LogLevel.LlInfo:
                    break;
                case LogMessageInfo.Types.LogLevel.LlWarning:
                case LogMessageInfo.Types.LogLevel.LlError:
                case LogMessageInfo.Types.LogLevel.LlFatal:
                    skipMessage = ologmsg.Count > LOG_MESSAGE_CAP;
                    break;
                case LogMessageInfo.Types.LogLevel.LlMetrics:
                    break;
            }
            if (!skipMessage)
                OutputLogMessage(ologmsg);
        }

        /// <summary>
        /// The per-key limit shared by HandleLogMessage, which suppresses warnings and worse beyond
        /// it, and OutputLogMessages, which reports the totals of those keys.
        /// </summary>
        private const int LOG_MESSAGE_CAP = 10;
        /// <summary>
        /// Every key whose count passed the cap is logged once more with its total. For warnings
        /// and worse, a string metric oi.capped_log_N is also set with the text message(count); for
        /// example, two error keys with counts 15 and 11 become oi.capped_log_1 and
        /// oi.capped_log_2, numbered in dictionary enumeration order. The histogram is then cleared
        /// so counting starts again.
        /// </summary>
        private void OutputLogMessages()
        {
            MetricsMessageInfo metricsMessageInfo = new MetricsMessageInfo();
            int cappedLogNumber = 0;
            foreach (var logmsg in _LoggedMessagesHistogram.Keys)
            {
                var count = _LoggedMessagesHistogram[logmsg];
                if (count > LOG_MESSAGE_CAP)
                {
                    logmsg.Count = count;
                    OutputLogMessage(logmsg);
                    switch (logmsg.GetMessageLevel())
                    {
                        case LogMessageInfo.Types.LogLevel.LlVerbose:
                        case LogMessageInfo.Types.LogLevel.LlDebug:
                        case LogMessageInfo.Types.LogLevel.LlInfo:
                            break;
                        case LogMessageInfo.Types.LogLevel.LlWarning:
                        case LogMessageInfo.Types.LogLevel.LlError:
                        case LogMessageInfo.Types.LogLevel.LlFatal:
                            cappedLogNumber += 1;
                            metricsMessageInfo.Keyname = string.Format("oi.capped_log_{0}", cappedLogNumber);
                            metricsMessageInfo.Datatype = MetricsMessageInfo.Types.DataType.String;
                            metricsMessageInfo.StringData = string.Format("{0}({1})", logmsg.Message, logmsg.Count);
                            HandleMetricsMessage(metricsMessageInfo);
                            break;
                        case LogMessageInfo.Types.LogLevel.LlMetrics:
                            break;
                    }
                }
            }
            _LoggedMessagesHistogram.Clear();
        }

        /// <summary>
        /// The id is the numeric ToClient type being acknowledged, cast from the enum by each
        /// caller.
        /// </summary>
        private void SendAcknowledgementMessage(int id)
        {
            oilinkmessages.ToNative message = new ToNative();
            message.Type = ToNative.Types.Type.Acknowledge;
            message.AcknowledgeData = new AcknowledgeData();
            message.AcknowledgeData.MessageId = id;
            sendPBMessage(message);
        }

        /// <summary>
        /// One specific code makes it null the process reference, so later liveness and shutdown
        /// checks treat the native side as gone. The code and its description are recorded as
        /// metrics when a collector exists, and the method always ends by throwing
        /// OILinkErrorCodeException with the message, description and code.
        /// </summary>
        private void handleErrorMessage(oilinkmessages.ErrorResponse err, string callingMethod)
        {
            if (err.Code == 0x00010001)
            {
                DebugPrint("Uncaught exception in OILINK, OILINK is exiting");
                m_nativeProcess = null;
            }

            var SccErr = OILinkSccErr.forId(err.Code);

            if (_Metrics != null)
            {
                _Metrics.SetMetric(OutsideIn.MetricKeysData.OIMetricElements.ProcessExitCode, err.Code);
                _Metrics.SetMetric(OutsideIn.MetricKeysData.OIMetricElements.Message, SccErr.getDescription());
            }

            throw new OILinkErrorCodeException("OI " + err.Message + " - " + SccErr +
                                               " [" + err.Code.ToString() +
                                               "]", SccErr);
        }

        /// <summary>
        /// The FileInfo overload wraps the sink with true as its second argument and sends it as a
        /// file rather than a stream.
        /// </summary>
        public IOIHandle EXOpenExport(IOIHandle hdoc, IFileFormat outputFormat, FileInfo sink, API.IOILinkCallback callback)
        {
            return EXOpenExport(hdoc, outputFormat, new FileToBasicIO(sink, true), callback, false);
        }

        /// <summary>
        /// Records the sink's directory, picks the callback used by the file-creation callbacks
        /// during this export, and registers the sink under the next ioId before sending.
        /// IsUsingStreams selects the stream IO type instead of the file type. The handle in the
        /// reply identifies the export in EXRunExport and EXCloseExport.
        /// </summary>
        public IOIHandle EXOpenExport(IOIHandle hdoc, IFileFormat outputFormat, IBasicIO sink, API.IOILinkCallback callback, bool IsUsingStreams)
        {
            DebugPrint("EXOpenExport BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("EXOpenExport called with hdoc == null");
            }
            FileInfo sinkFile = sink.getUnderlyingFile();
            if (sinkFile != null)
            {
                m_outputDirectory = new DirectoryInfo(Path.GetDirectoryName(sinkFile.FullName));
            }
            m_callback = callback == null ? m_defaultcallback : callback;

            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, sink);

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Exopenexport;
            mes.ExOpenExport = new oilinkmessages.EXOpenExport();
            mes.ExOpenExport.Handle = hdoc.handle;
            mes.ExOpenExport.Format = outputFormat.GetId();
            mes.ExOpenExport.IoId = ioId;
            mes.ExOpenExport.IoType = IsUsingStreams ? IOType.Iostream : IOType.Iofile;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Exopenexportresponse, "EXOpenExport");
            DebugPrint("EXOpenExport END");
            return new OIHandle(resp.JustHandle.Handle);
        }

        public IExportStatus EXRunExport(IOIHandle hexport)
        {
            return EXRunExport(hexport, false);
        }

        /// <summary>
        /// With runToCompletionAndClose set, no reply is read here and null is returned. Otherwise
        /// it waits for the run response, serving all write and file callbacks on the way, and
        /// wraps that response as the status.
        /// </summary>
        public IExportStatus EXRunExport(IOIHandle hexport, bool runToCompletionAndClose)
        {
            DebugPrint("EXRunExport BEGIN");
            if (hexport == null)
            {
                throw new OILinkException("EXRunExport called with hexport == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Exrunexport;
            mes.ExRunExport = new oilinkmessages.EXRunExport();
            mes.ExRunExport.Handle = hexport.handle;
            mes.ExRunExport.RunAndClose = runToCompletionAndClose;
            sendPBMessage(mes);

            ToClient resp = null;
            if (!runToCompletionAndClose)
            {
                resp = waitForMessage(ToClient.Types.Type.Exrunexportresponse, "EXRunExport");
            }
            DebugPrint("EXRunExport END");
            if (resp == null)
                return null;
            return new ExportStatusResponse(resp.ExRunExportResponse);
        }

        public Task EXCloseExportAsync(IOIHandle hexport)
        {
            throw new System.NotSupportedException("Async methods are not supported in Local Exporter");
        }

        /// <summary>
        /// After Ok it clears the output directory and finalizes the output hash built from the
        /// written blocks, if metrics are on.
        /// </summary>
        public void EXCloseExport(IOIHandle hexport)
        {
            DebugPrint("EXCloseExport BEGIN");
            if (hexport == null)
            {
                throw new OILinkException("EXCloseExport called with hexport == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Excloseexport;
            mes.JustHandle = new JustHandle();
            mes.JustHandle.Handle = hexport.handle;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "EXCloseExport");
            m_outputDirectory = null;
            _oiLinkMetricsData?.SetOutputHash();
            DebugPrint("EXCloseExport END");
        }

        /// <summary>
        /// Debug tracing here uses console output gated by m_printDebug instead of DebugPrint.
        /// </summary>
        public IOIHandle DAOpenSubdocumentById(IOIHandle hdoc, int id, int flags)
        {
            if (m_printDebug)
                Console.WriteLine("DAOpenSubdocumentById BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DAOpenSubdocumentById called with hdoc == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Daopensubdocumentbyid;
            mes.DaOpenSubdocumentById = new oilinkmessages.DAOpenSubdocumentById();
            mes.DaOpenSubdocumentById.Handle = hdoc.handle;
            mes.DaOpenSubdocumentById.Id = id;
            mes.DaOpenSubdocumentById.Flags = flags;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Daopensubdocumentbyidresponse, "DAOpenSubdocumentById");
            if (m_printDebug)
                Console.WriteLine("DAOpenSubdocumentById END");
            return new OIHandle(resp.JustHandle.Handle);
        }

        public void DASaveInputObject(IOIHandle hdoc, FileInfo sink)
        {
            DASaveInputObject(hdoc, new FileToBasicIO(sink, true));
        }

        /// <summary>
        /// Registers the sink under a new ioId so the native side can write the input object into
        /// it through write callbacks before it answers Ok.
        /// </summary>
        public void DASaveInputObject(IOIHandle hdoc, IBasicIO sink)
        {
            DebugPrint("DASaveInputObject BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASaveInputObject called with hdoc == null");
            }
            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, sink);

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasaveinputobject;
            mes.DaSaveInputObject = new oilinkmessages.DASaveInputObject();
            mes.DaSaveInputObject.Handle = hdoc.handle;
            mes.DaSaveInputObject.IoId = ioId;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASaveInputObject");
        }

        public IGetTreeResponse DAGetTree(IOIHandle hdoc)
        {
            DebugPrint("DAGetTree BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DAGetTree called with hdoc == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dagettree;
            mes.JustHandle = new JustHandle();
            mes.JustHandle.Handle = hdoc.handle;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Dagettreeresponse, "DAGetTree");
            DebugPrint("DAGetTree END");
            return new GetTreeResponse(resp.DaGetTreeResponse);
        }

        public ITreeNode DASaveTreeRecord(IOIHandle hdoc, int index, FileInfo sink)
        {
            return DASaveTreeRecord(hdoc, index, new FileToBasicIO(sink, true));
        }

        public ITreeNode DASaveTreeRecord(IOIHandle hdoc, int flags, int data1, int data2, FileInfo sink)
        {
            return DASaveTreeRecord(hdoc, flags, data1, data2, new FileToBasicIO(sink, true));
        }

        /// <summary>
        /// Setting IsRandom to false selects the record by index. The flags-and-data overload sets
        /// IsRandom to true and sends Flags, Data1 and Data2 instead. Both expect an Ok reply
        /// carrying the tree node, and both write through a sink registered under a new ioId.
        /// </summary>
        public ITreeNode DASaveTreeRecord(IOIHandle hdoc, int index, IBasicIO sink)
        {
            DebugPrint("DASaveTreeRecord BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASaveTreeRecord called with hdoc == null");
            }
            if (sink == null)
            {
                throw new OILinkException("DASaveTreeRecord called with sink == null");
            }
            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, sink);

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasavetreerecord;
            mes.DaSaveTreeRecord = new oilinkmessages.DASaveTreeRecord();
            mes.DaSaveTreeRecord.Handle = hdoc.handle;
            mes.DaSaveTreeRecord.IsRandom = false;
            mes.DaSaveTreeRecord.Record = index;
            mes.DaSaveTreeRecord.IoId = ioId;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Ok, "DASaveTreeRecord");
            DebugPrint("DASaveTreeRecord END");
            return new TreeNode(resp.DaTreeNode);
        }

        public ITreeNode DASaveTreeRecord(IOIHandle hdoc, int flags, int data1, int data2, IBasicIO sink)
        {
            DebugPrint("DASaveTreeRecord BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASaveTreeRecord called with hdoc == null");
            }
            if (sink == null)
            {
                throw new OILinkException("DASaveTreeRecord called with sink == null");
            }
            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, sink);

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasavetreerecord;
            mes.DaSaveTreeRecord = new oilinkmessages.DASaveTreeRecord();
            mes.DaSaveTreeRecord.Handle = hdoc.handle;
            mes.DaSaveTreeRecord.IsRandom = true;
            mes.DaSaveTreeRecord.Flags = flags;
            mes.DaSaveTreeRecord.Data1 = data1;
            mes.DaSaveTreeRecord.Data2 = data2;
            mes.DaSaveTreeRecord.IoId = ioId;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Ok, "DASaveTreeRecord");
            DebugPrint("DASaveTreeRecord END");
            return new TreeNode(resp.DaTreeNode);
        }

        /// <summary>
        /// Negative indexes are rejected before sending. The flags-and-data overload below has no
        /// such check.
        /// </summary>
        public IOIHandle DAOpenTreeRecord(IOIHandle hdoc, int index)
        {
            DebugPrint("DAOpenTreeRecord BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASaveTreeRecord called with hdoc == null");
            }
            if (index < 0)
            {
                throw new OILinkException("DASaveTreeRecord called with index < 0");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Daopentreerecord;
            mes.DaOpenTreeRecord = new oilinkmessages.DAOpenTreeRecord();
            mes.DaOpenTreeRecord.Handle = hdoc.handle;
            mes.DaOpenTreeRecord.IsRandom = false;
            mes.DaOpenTreeRecord.Record = index;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Daopentreerecordresponse, "DAOpenTreeRecord");
            DebugPrint("DAOpenTreeRecord END");
            return new OIHandle(resp.JustHandle.Handle);
        }

        public IOIHandle DAOpenTreeRecord(IOIHandle hdoc, int flags, int data1, int data2)
        {
            DebugPrint("DAOpenTreeRecord BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASaveTreeRecord called with hdoc == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Daopentreerecord;
            mes.DaOpenTreeRecord = new oilinkmessages.DAOpenTreeRecord();
            mes.DaOpenTreeRecord.Handle = hdoc.handle;
            mes.DaOpenTreeRecord.IsRandom = true;
            mes.DaOpenTreeRecord.Flags = flags;
            mes.DaOpenTreeRecord.Data1 = data1;
            mes.DaOpenTreeRecord.Data2 = data2;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Daopentreerecordresponse, "DAOpenTreeRecord");
            DebugPrint("DAOpenTreeRecord END");
            return new OIHandle(resp.JustHandle.Handle);
        }

        public void DACloseTreeRecord(IOIHandle handle)
        {
            DebugPrint("DACloseTreeRecord BEGIN");
            if (handle == null)
            {
                throw new OILinkException("DACloseTreeRecord called with handle == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Daclosetreerecord;
            mes.JustHandle = new JustHandle();
            mes.JustHandle.Handle = handle.handle;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DACloseTreeRecord");
            DebugPrint("DACloseTreeRecord END");
        }

        public IObjectInfo DAGetObjectInfo(IOIHandle objecthandle)
        {
            DebugPrint("DAGetObjectInfo BEGIN");
            if (objecthandle == null)
            {
                throw new OILinkException("object parameter may not be null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dagetobjectinfo;
            mes.JustHandle = new JustHandle();
            mes.JustHandle.Handle = objecthandle.handle;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Dagetobjectinforesponse, "DAGetObjectInfo");
            DebugPrint("DAGetObjectInfo END");
            return new GetObjectInfoResponse(resp.DaGetObjectInfoResponse);
        }

        /// <summary>
        /// The reply uses the same response type as DAOpenDocument and yields a handle to the
        /// opened object.
        /// </summary>
        public IOIHandle DAOpenDocumentObject(IOIHandle parent, long type, long data1, long data2, long data3, long data4)
        {
            DebugPrint("DAOpenDocumentObject BEGIN");
            if (parent == null)
            {
                throw new OILinkException("parent parameter may not be null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Daopendocumentobject;
            mes.DaOpenDocumentObject = new oilinkmessages.DAOpenDocumentObject();
            mes.DaOpenDocumentObject.Parent = parent.handle;
            mes.DaOpenDocumentObject.Type = type;
            mes.DaOpenDocumentObject.Data1 = data1;
            mes.DaOpenDocumentObject.Data2 = data2;
            mes.DaOpenDocumentObject.Data3 = data3;
            mes.DaOpenDocumentObject.Data4 = data4;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Daopendocumentresponse, "DAOpenDocumentObject");
            DebugPrint("DAOpenDocumentObject END");
            return new OIHandle(resp.JustHandle.Handle);
        }

        /// <summary>
        /// Stdio framing: a 5-byte header whose code byte must equal PB_CODE_BYTE and whose int
        /// gives the body size, followed by exactly that many bytes parsed as one ToClient. Any
        /// short read or wrong code byte throws OILinkException.
        /// </summary>
        private oilinkmessages.ToClient readPBMessage()
        {
            /*  Shared memory vs stream reading */
            if (_UseSharedMemory)
                return readSMMessage();

            PBMessageHeader.Position = 0;
            int filled = PBMessageHeader.FillBuffer(m_nativeCout, HEADER_SIZE);
            if (filled != HEADER_SIZE)
                throw new OILinkException("OILink Error : Not enough data read.");
            byte code = PBMessageHeader.GetByte();
            int size = PBMessageHeader.GetInt();
            if (code != PB_CODE_BYTE)
                throw new OILinkException("OILink Error : Unexpected data encountered.");
            OILinkByteBuffer buffer = new OILinkByteBuffer(size);
            if (buffer.FillBuffer(m_nativeCout, size) != size)
                throw new OILinkException("Read of message did not return expected number of bytes");

            oilinkmessages.ToClient message = new ToClient();
            try
            {
                message.MergeFrom(buffer.Buffer);
            }
            catch (Exception)
            {
                throw;
            }

            return message;
        }
        /// <summary>
        /// Shared-buffer header: a two-byte ASCII marker, then a 4-byte size read with BitConverter
        /// in platform byte order.
        /// </summary>
        private byte[] SMMessageHeader = new byte[6];
        /// <summary>
        /// Used both as the size of the mapping created by startExe and as the upper bound on
        /// message sizes read or written.
        /// </summary>
        private const int MMFILESIZE = 0x10100;
        /// <summary>
        /// Offset just past the last message body read from shared memory, where any raw payload
        /// begins; ReadBytes reads from here. For example, a 120-byte message puts payload at 6 +
        /// 120 = 126.
        /// </summary>
        int _DataOffset;
        /// <summary>
        /// Waits for the data mutex and then checks the marker. TC means a complete message from
        /// the native side: it is parsed, the marker is overwritten with XX so it cannot be read
        /// twice, and the mutex stays held until the next send. Any other marker releases the mutex
        /// and loops while the process is still running. It returns null if the stream is gone or
        /// the process has exited.
        /// </summary>
        private oilinkmessages.ToClient readSMMessage()
        {
            if (m_MemMapFileStream == null) // Stream for SM no longer exists
                return null;
            bool msgReceived = false;
            while (!msgReceived)
            {
                try
                {
                    Thread.Sleep(0); // IMPORTANT. Without this there is no way to tell if the native oilink stopped running suddenly.
                    m_SMMutex.WaitOne();
                }
                catch (System.Threading.AbandonedMutexException)
                {
                    throw new OILinkTerminatedException();
                }
                catch (System.Threading.ThreadInterruptedException)
                {
                    // An interrupt during the wait comes from the monitor. GetStatus reports
                    // whether the pulse or the whole process timed out and for how long; without a
                    // status a zero-length process timeout is thrown.
                    TMIStatus state = TMIStatus.TimedOut;
                    TimeSpan time = new TimeSpan(0);
                    if (OILinkMonitor.GetStatus(ref state, ref time))
                    {
                        if (state == TMIStatus.PulseTimedOut)
                            throw new OILinkPulseTimeOutException(time);
                        else
                            throw new OILinkProcessTimeOutException(time);
                    }
                    else
                    {
                        throw new OILinkProcessTimeOutException(new TimeSpan(0));
                    }
                }
                catch(System.Exception )
                {
                    throw;
                }
                m_MemMapFileStream.Seek(0, SeekOrigin.Begin);
                m_MemMapFileStream.Read(SMMessageHeader, 0, 6);
                if (SMMessageHeader[0] == 'T' && SMMessageHeader[1] == 'C')
                {
                    int size = ToInt32(SMMessageHeader, 2);
                    if (size > MMFILESIZE)
                        throw new OILinkException("Read size exceeded buffer size");
                    OILinkByteBuffer bfr = new OILinkByteBuffer(size);
                    // Copies from the current stream position, which is 6 after the header read
                    // above.
                    bfr.CopyToBuffer(m_MemMapFileStream, size);
                    _DataOffset = 6+size;
                    oilinkmessages.ToClient message = new ToClient();
                    try
                    {
                        message.MergeFrom(bfr.Buffer);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    // The XX marker consumes the message, so the next poll will not parse it
                    // again.
                    m_MemMapFileStream.Seek(0, SeekOrigin.Begin);
                    m_MemMapFileStream.WriteByte((byte)'X');
                    m_MemMapFileStream.WriteByte((byte)'X');
                    return message;
                }
                else
                {
                    // Releasing here lets the native side take the buffer and write its reply.
                    m_SMMutex.ReleaseMutex();
                    if (m_nativeProcess == null)
                        return null;
                    try
                    {
                        // If the ExitCode read succeeds the process has exited and null is
                        // returned. InvalidOperationException means it is still running, so the
                        // loop polls again.
                        int exitCode = m_nativeProcess.ExitCode;
                        return null;
                    }
                    catch (InvalidOperationException ) { continue; }// still running
                    catch (Exception) { return null; }
                }

            }

            return null;

        }

        /// <summary>
        /// The optional buffer is a raw payload sent right after the message, as respondToRead does
        /// with file data. In stdio mode the frame mirrors readPBMessage: a code byte and size
        /// header, then the protobuf body written to the underlying stream, with flushes so the
        /// native side sees complete frames.
        /// </summary>
        private void sendPBMessage(oilinkmessages.ToNative mes, IOILinkByteBuffer buf = null)
        {
            /* Shared memory vs stream writing */
            if (_UseSharedMemory)
            {
                sendSMMessage(mes, buf);
                return;
            }

            int size = mes.CalculateSize();
            PBMessageHeader.Position = 0;
            PBMessageHeader.PutByte(PB_CODE_BYTE);
            PBMessageHeader.PutInt(size);
            PBMessageHeader.WriteBuffer(m_nativeCin);
            mes.WriteTo(m_nativeCin.BaseStream);
            m_nativeCin.Flush();
            if (buf != null)
                sendBytes(buf);
        }

        /// <summary>
        /// The layout is built in order: the size at offset 2, the body from offset 6, then any
        /// payload directly after the body. The TS marker at offset 0 is written last, so the
        /// native side never sees a marker before the content is complete. Releasing the mutex then
        /// hands the buffer over; the mutex is thread-affine, and release throws
        /// ApplicationException when this thread does not own it.
        /// </summary>
        private void sendSMMessage(oilinkmessages.ToNative mes, IOILinkByteBuffer buf)
        {
            if(m_MemMapFileStream ==null)
                throw new InvalidOperationException("Cannot write to shared memory buffer after handle is closed");
             m_MemMapFileStream.Seek(2, SeekOrigin.Begin);
            int size = mes.CalculateSize();
            m_MemMapFileStream.Write(GetBytes(size), 0, 4);
            if (size > MMFILESIZE)
                throw new OILinkException("Write size exceeded buffer size");
            mes.WriteTo(m_MemMapFileStream);
            if (buf != null)
                buf.WriteRemainingBytes(m_MemMapFileStream);

            m_MemMapFileStream.Seek(0, SeekOrigin.Begin);
            m_MemMapFileStream.WriteByte((byte)'T');
            m_MemMapFileStream.WriteByte((byte)'S');
            try
            {
                m_SMMutex.ReleaseMutex();
            }
            catch (Exception)
            {
                throw;
            }
            return;
        }

        /// <summary>
        /// Stdio only: appends the buffer's remaining bytes after a framed message and flushes.
        /// </summary>
        private void sendBytes(OutsideIn.Common.Interface.IOILinkByteBuffer bytes)
        {
            bytes.WriteRemainingBytes(m_nativeCin);
            m_nativeCin.Flush();
        }

        /// <summary>
        /// In shared-memory mode the bytes come from _DataOffset, set by the message just read, so
        /// this must run before the next readSMMessage. In stdio mode they are the next count bytes
        /// on the native stdout.
        /// </summary>
        private OutsideIn.Common.Interface.IOILinkByteBuffer ReadBytes(int count)
        {
            var data = new OILinkByteBuffer(count);
            if (_UseSharedMemory)
            {
                data.FillBuffer(m_MemMapFileStream, _DataOffset, count);
            }
            else
            {
                data.FillBuffer(m_nativeCout, count);
            }
            return data;
        }

        /* Process IO messages from oilink.exe		 */
        private void respondToRead(oilinkmessages.IOReadBytes ioRead)
        {
            if (m_printDebugIo)
            {
                Console.WriteLine("Received Read message position:" + ioRead.Position + " count:" + ioRead.Count);
            }
            int ioId = ioRead.IoId;
            if (!m_fileslist.ContainsKey(ioId))
            {
                throw new IOException("ioId of " + ioId + " is out of range");
            }
            IBasicIO io = m_fileslist[ioId];

            OILinkByteBuffer fileData = new OILinkByteBuffer(ioRead.Count);
            int readCount = 0, offset = 0, amountToRead = ioRead.Count;
            int bytesread = 0;

            try
            {
                bool eof = false;
                int fileReadTries = 0;
                while (!eof)
                {
                    fileReadTries += 1;
                    // Each call reads at the original position plus the bytes already gathered, so
                    // short reads resume where the last one stopped.
                    bytesread = io.readAt(ioRead.Position + offset, fileData);
                    
                    offset += bytesread;
                    amountToRead -= bytesread;
                    if (bytesread == 0 || amountToRead == 0)
                    {
                        eof = true;
                    }
                }
                if (_oiLinkMetricsData != null)
                {
                    // Counts a partial read when more than one call was needed to fill the
                    // request. For example, 100 requested with 60 then 40 returned gives two tries
                    // and a nonzero last read, so it counts. 60 then 0 (end of file) gives two
                    // tries with a zero last read, so it does not.
                    if ((fileReadTries == 2 && bytesread != 0) || fileReadTries > 2)
                        _oiLinkMetricsData.NumPartialReads++;
                }
            }
            catch (Exception )
            {
                offset = 0;
            }

            // Position 0 and Limit set to the bytes obtained make only those bytes go out as the
            // payload.
            fileData.Position = 0;
            fileData.Limit = offset;

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Iodata;
            mes.IoData = new IOData();
            mes.IoData.Count = offset;
            mes.IoData.IoId = ioRead.IoId;
            if (_oiLinkMetricsData != null)
            {
                _oiLinkMetricsData.InputBytesRead += offset;
            }
            sendPBMessage(mes, fileData);
        }

        private void respondToGetFileSize(oilinkmessages.JustIoId justIoId)
        {
            int ioId = justIoId.IoId;
            if (!m_fileslist.ContainsKey(ioId))
            {
                throw new IOException("ioId of " + ioId + " is out of range");
            }
            IBasicIO io = m_fileslist[ioId];

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Iogetfilesizeresponse;
            mes.IoGetFileSizeResponse = new IOGetFileSizeResponse();
            mes.IoGetFileSizeResponse.Size = io.getSize();

            sendPBMessage(mes);
        }

        /// <summary>
        /// Only an IO of exact type MemMapFileToBasicIO is accepted, and anything else throws. A
        /// size of 0 is reported as absent, and so is a null map name.
        /// </summary>
        private void respondToGetMemMapInfo(oilinkmessages.JustIoId justIoId)
        {
            int ioId = justIoId.IoId;
            if (!m_fileslist.ContainsKey(ioId))
            {
                throw new IOException("ioId of " + ioId + " is out of range");
            }
            IBasicIO io = m_fileslist[ioId];

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Iogetmemmapfileresponse;
            mes.IoGetMemMapFileResponse = new IOGetMemMapFileResponse();

            if (io.GetType() == typeof(MemMapFileToBasicIO))
            {
                mes.IoGetMemMapFileResponse.Size = io.getSize();
                mes.IoGetMemMapFileResponse.ContainsSize = mes.IoGetMemMapFileResponse.Size != 0;
                mes.IoGetMemMapFileResponse.MapFileName = ((MemMapFileToBasicIO)io).getMemoryMapFileName();
                mes.IoGetMemMapFileResponse.ContainsMapFileName = mes.IoGetMemMapFileResponse.MapFileName != null;
            }
            else
            {
                throw new Exception("Expected a Memory mapped file in respondToGetMemMapInfo - but did not get one");
            }
            sendPBMessage(mes);
        }

        /// <summary>
        /// When the IO has no underlying file, both flags are false and no path or name is sent.
        /// </summary>
        private void respondToGetFileInfo(oilinkmessages.JustIoId justIoId)
        {
            int ioId = justIoId.IoId;
            if (!m_fileslist.ContainsKey(ioId))
            {
                throw new IOException("ioId of " + ioId + " is out of range");
            }
            IBasicIO io = m_fileslist[ioId];

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Iogetfileinforesponse;
            mes.IoGetFileInfoResponse = new IOGetFileInfoResponse();
            System.IO.FileInfo file = io.getUnderlyingFile();
            if (file != null)
            {
                mes.IoGetFileInfoResponse.ContainsPath = true;
                mes.IoGetFileInfoResponse.Path = file.FullName;
                mes.IoGetFileInfoResponse.ContainsName = true;
                mes.IoGetFileInfoResponse.Name = file.Name;
            }
            else
            {


                mes.IoGetFileInfoResponse.ContainsPath = false;
                mes.IoGetFileInfoResponse.ContainsName = false;
            }
            sendPBMessage(mes);
        }

        /// <summary>
        /// Asks the callback for a sink for a new output file; an empty path is passed as null. A
        /// sink is registered under a new ioId, and its id and URL are returned. A null response or
        /// an IOException tells the native side to use its defaults. Other exceptions propagate out
        /// of waitForMessage without a reply.
        /// </summary>
        private void respondToCreateNewFile(oilinkmessages.CreateNewFileCallback createNewFileCallback)
        {
            DebugPrint(createNewFileCallback.ToString());
            NewFileAssociation associationResult;
            ICreateNewFileResponse response;
            try
            {
                associationResult = MapAssociation(createNewFileCallback.Association);
                response = m_callback.createNewFile(createNewFileCallback.ParentOutputId, createNewFileCallback.OutputId, associationResult,
                    createNewFileCallback.Path.Length > 0 ? createNewFileCallback.Path : null);
            }
            catch(System.IO.IOException ex)
            {
                DebugPrint(ex.StackTrace);
                response = null;
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Createnewfileresponse;
            mes.CreateNewFileResponse = new oilinkmessages.CreateNewFileResponse();
            if (response != null)
            {
                int ioId = m_MaxFileID++;
                m_fileslist.Add(ioId, response.getSink());
                mes.CreateNewFileResponse.UseDefaults = false;
                mes.CreateNewFileResponse.IoId = ioId;
                mes.CreateNewFileResponse.Url = response.getUrl();
            }
            else
            {
                mes.CreateNewFileResponse.UseDefaults = true  ;
            }
            sendPBMessage(mes);
        }

        /// <summary>
        /// Any exception from the callback is logged and reported as not handled. A handled file is
        /// registered so the native side can read it by the returned ioId.
        /// </summary>
        private void respondToOpenFile(oilinkmessages.OpenFileCallback openFileCallback)
        {
            IOpenFileResponse response;
            try
            {
                response = m_callback.OpenFile((OpenFileType)openFileCallback.FileType,
                                               openFileCallback.FileName);
            }
            catch (Exception ex)
            {
                response = null;
                DebugPrint(ex, string.Format("Error Opening secondary file (Type = {0})", openFileCallback.FileType));
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Openfileresponse;
            mes.OpenFileResponse = new OpenFileResponse();
            if (response != null)
            {
                int ioId = m_MaxFileID++;
                m_fileslist.Add(ioId, response.getSink());
                DebugPrint("OPENFILECALLBACK returning ioId " + ioId);
                mes.OpenFileResponse.WasHandled = true;
                mes.OpenFileResponse.IoId = ioId;
            }
            else
            {
                mes.OpenFileResponse.WasHandled = false;
            }
            sendPBMessage(mes);
        }

        /// <summary>
        /// Passes the new file's ids, association, path and URL to the callback, with empty strings
        /// turned into null. The first Root file also fires the one-shot notifier. An IOException
        /// from the callback is logged and the acknowledgement is then not sent.
        /// </summary>
        private void handleNewFileInfo(oilinkmessages.NewFileInfoCallback newFileInfoCallback)
        {
            DebugPrint(newFileInfoCallback.ToString());
            try
            {
                NewFileAssociation association = MapAssociation(newFileInfoCallback.Association);
                m_callback.newFileInfo(newFileInfoCallback.ParentOutputId, newFileInfoCallback.OutputId,
                                       association, newFileInfoCallback.Path.Length > 0 ? newFileInfoCallback.Path : null,
                                       newFileInfoCallback.Url.Length > 0 ? newFileInfoCallback.Url : null);

                if (newFileInfoCallback.Association == Association.Root)
                {
                    if (_rootFileCreationNotifier != null)
                    {
                        _rootFileCreationNotifier();
                        _rootFileCreationNotifier = null;
                    }
                }

                SendAcknowledgementMessage((int)ToClient.Types.Type.Newfileinfocallback);
            }
            catch(IOException ex)
            {
                DebugPrint(ex.StackTrace);
            }
        }

        /// <summary>
        /// The callback's margin text for the page is converted to the protobuf form; a null result
        /// is answered with an empty MarginText. An IOException is logged and no response is sent.
        /// </summary>
        private void respondToNewPage(oilinkmessages.NewPageCallback newPageCallback)
        {
            DebugPrint(newPageCallback.ToString());
            try
            {
                OutsideIn.Options.MarginText text = m_callback.NewPage(newPageCallback.DwPageNumber);
                oilinkmessages.ToNative mes = new ToNative();
                mes.Type = ToNative.Types.Type.Newpagecallbackresponse;
                if (text != null)
                {
                    mes.NewPageCallbackResponse = GetMarginTextPBData(text);
                }

                else
                {
                    mes.NewPageCallbackResponse = new oilinkmessages.MarginText();
                }

                sendPBMessage(mes);
            }
            catch (IOException ex)
            {
                DebugPrint(ex.StackTrace);
            }
        }

        private void respondToPageInfo(oilinkmessages.PageInfoCallback pageInfoCallback)
        {
            DebugPrint(pageInfoCallback.ToString());

            // Splitting on both CR and LF with no options keeps empty entries, so the notes a CRLF
            // b arrive as a, an empty string, and b.
            if (pageInfoCallback.Slidenotes.Length > 0)
            {
                char[] splitter = new char[] { '\r', '\n' };
                m_callback.PageInfoSlideNotes(pageInfoCallback.DwPageNumber,
                                              pageInfoCallback.Slidenotes.Split(splitter));
            }

            // The visibility callback is made only for hidden pages, and always with false.
            if (pageInfoCallback.BHidden)
            {
                m_callback.PageInfoVisibility(pageInfoCallback.DwPageNumber, !pageInfoCallback.BHidden);
            }

            SendAcknowledgementMessage((int)ToClient.Types.Type.Pageinfocallback);
        }

        /// <summary>
        /// A temp file sink from the callback is registered and its ioId returned; an IOException
        /// or a null response is reported as not handled.
        /// </summary>
        private void respondToCreateTempFile()
        {
            ICreateTempFileResponse response;
            try
            {
                response = m_callback.createTempFile();
            }
            catch (IOException ex)
            {
                DebugPrint(ex.StackTrace);
                response = null;
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Createnewtempfileresponse;
            mes.CreateNewTempFileResponse = new CreateNewTempFileResponse();
            if (response != null)
            {
                int ioId = m_MaxFileID++;
                m_fileslist.Add(ioId, response.getSink());
                mes.CreateNewTempFileResponse.IoId = ioId;
                mes.CreateNewTempFileResponse.WasHandled = true;
            }
            else
            {
                mes.CreateNewTempFileResponse.WasHandled = false;
            }
            sendPBMessage(mes);
        }

        /// <summary>
        /// Values not listed map to InvalidA, the starting value.
        /// </summary>
        private API.NewFileAssociation MapAssociation(Association oilinkassociation)
        {
            API.NewFileAssociation association = API.NewFileAssociation.InvalidA;
            switch (oilinkassociation)
            {
                case Association.Invalida:
                    association = API.NewFileAssociation.InvalidA;
                    break;
                case Association.Root:
                    association = API.NewFileAssociation.Root;
                    break;
                case Association.Sibling:
                    association = API.NewFileAssociation.Sibling;
                    break;
                case Association.Child:
                    association = API.NewFileAssociation.Child;
                    break;
                case Association.Copy:
                    association = API.NewFileAssociation.Copy;
                    break;
                case Association.Requiredname:
                    association = API.NewFileAssociation.RequiredName;
                    break;
            }
            return association;
        }

        public bool CanHandleCumulativeSet { get { return false; } }

        public void SetCumulativeOptions(string jsonOptions)
        {
            throw new System.NotSupportedException("Local OILink does not support setting cumulative options");
        }


        /* Options Methods								 */
        public void DASetOption(IOIHandle hdoc, int optionId, IBasicIO basicIO)
        {
            DebugPrint("DASetOption BEGIN");

            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (basicIO == null)
            {
                throw new OILinkException("DASetOption called with basicIO == null");
            }
            if (optionId == 3)
            {
                FileInfo templatefile = basicIO.getUnderlyingFile();
                if (templatefile != null)
                {
                    m_templateDirectory = templatefile.Directory;
                }
            }

            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, basicIO);

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.File;
            mes.DaSetOption.IoId = ioId;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
            DebugPrint("DASetOption END");
        }

        /// <summary>
        /// The scalar overloads below send handle 0 when hdoc is null and differ only in the option
        /// type and the data field they fill. A null string leaves StringData unset.
        /// </summary>
        public void DASetOption(IOIHandle hdoc, int optionId, string strValue)
        {
            if (m_printDebug)
                Console.WriteLine("DASetOption - string BEGIN");

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.String;
            if (strValue != null) mes.DaSetOption.StringData = strValue;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
            if (m_printDebug)
                Console.WriteLine("DASetOption - string END");
        }

        public void DASetOption(IOIHandle hdoc, int optionId, bool bData)
        {
            if (m_printDebug)
                Console.WriteLine("DASetOption - bool BEGIN");
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Bool;
            mes.DaSetOption.BoolData = bData;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
            if (m_printDebug)
                Console.WriteLine("DASetOption - bool END");
        }

        public void DASetOption(IOIHandle hdoc, int optionId, short wData)
        {
            if (m_printDebug)
                Console.WriteLine("DASetOption - word BEGIN");
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Word;
            mes.DaSetOption.WordData = wData;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
            if (m_printDebug)
                Console.WriteLine("DASetOption - word END");
        }

        public void DASetOption(IOIHandle hdoc, int optionId, float fData)
        {
            if (m_printDebug)
                Console.WriteLine("DASetOption - float BEGIN");
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Float;
            mes.DaSetOption.FloatData = fData;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
            if (m_printDebug)
                Console.WriteLine("DASetOption - float END");
        }

        public void DASetOption(IOIHandle hdoc, int optionId, int longData)
        {
            if (m_printDebug)
                Console.WriteLine("DASetOption - dword BEGIN");
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Dword;
            mes.DaSetOption.DwordData = longData;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
            if (m_printDebug)
                Console.WriteLine("DASetOption - dword END");
        }

        /// <summary>
        /// MultiPage becomes flag value 1, and 0 otherwise; the other TIFF fields are copied as
        /// they are.
        /// </summary>
        public void DASetOption(IOIHandle hdoc, int optionId, ITiffOptions tiffOptions)
        {
            DebugPrint("DASetOption BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (tiffOptions == null)
            {
                throw new OILinkException("DASetOption called with data == null");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Tiffoptions;

            mes.DaSetOption.TiffOptions = new DASetOption.Types.TiffOptions();
            mes.DaSetOption.TiffOptions.DwColorSpace = tiffOptions.ColorSpace;
            mes.DaSetOption.TiffOptions.DwCompression = tiffOptions.Compression;
            mes.DaSetOption.TiffOptions.DwFillOrder = tiffOptions.FillOrder;
            mes.DaSetOption.TiffOptions.DwByteOrder = tiffOptions.ByteOrder;
            mes.DaSetOption.TiffOptions.DwTIFFFlags = (tiffOptions.MultiPage) ? 1 : 0;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        public void DASetOption(IOIHandle hdoc, int optionId, PageInfo data)
        {
            DebugPrint("DASetOption BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (data == null)
            {
                throw new OILinkException("DASetOption called with data == null");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Defaultpagesize;

            mes.DaSetOption.DefaultPageSize = new DASetOption.Types.DefaultPageSize();
            mes.DaSetOption.DefaultPageSize.WUnits = (int)data.Units;
            mes.DaSetOption.DefaultPageSize.FHeight = data.Height;
            mes.DaSetOption.DefaultPageSize.FWidth = data.Width;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        public void DASetOption(IOIHandle hdoc, int optionId, IMargins margins)
        {
            DebugPrint("DASetOption BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (margins == null)
            {
                throw new OILinkException("DASetOption called with margins == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Defaultprintmargins;
            mes.DaSetOption.DefaultPrintMargins = new DASetOption.Types.DefaultPrintMargins();
            mes.DaSetOption.DefaultPrintMargins.DwBottom = margins.Bottom;
            mes.DaSetOption.DefaultPrintMargins.DwLeft = margins.Left;
            mes.DaSetOption.DefaultPrintMargins.DwRight = margins.Right;
            mes.DaSetOption.DefaultPrintMargins.DwTop = margins.Top;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        /// <summary>
        /// Sends the baseline and then one separate option round trip per header. Standard headers
        /// use their enum value as the header id. Custom headers get sequential ids starting at 0
        /// that run on from the visible list into the hidden list; for example, two visible custom
        /// headers take 0 and 1, and the first hidden one takes 2.
        /// </summary>
        public void DASetOption(IOIHandle hdoc, MailHeaders mailhdrs)
        {
            DASetOption(hdoc, 337892, (int)mailhdrs.Baseline);

            if (mailhdrs.VisibleStandardHeadersList != null)
            {
                foreach (MailHeaders.MailTypeValue mailType in mailhdrs.VisibleStandardHeadersList.Keys)
                {
                    foreach (MailHeaders.MailHeaderValue hdr in mailhdrs.VisibleStandardHeadersList[mailType])
                    {
                        DASetOption.Types.MailHeaderInfo data = new DASetOption.Types.MailHeaderInfo();
                        data.DwHeaderID = (int)hdr;
                        data.DwSubtypeID = (int)mailType;
                        data.WsMimeHeaderLabel = "";
                        data.WsMimeHeaderName = "";

                        DASetOption(hdoc, 337893, data);
                    }
                }
            }

            if (mailhdrs.HiddenStandardHeadersList != null)
            {
                foreach (MailHeaders.MailTypeValue mailType in mailhdrs.HiddenStandardHeadersList.Keys)
                {
                    foreach (MailHeaders.MailHeaderValue hdr in mailhdrs.HiddenStandardHeadersList[mailType])
                    {
                        DASetOption.Types.MailHeaderInfo data = new DASetOption.Types.MailHeaderInfo();
                        data.DwHeaderID = (int)hdr;
                        data.DwSubtypeID = (int)mailType;
                        data.WsMimeHeaderLabel = "";
                        data.WsMimeHeaderName = "";

                        DASetOption(hdoc, 337894, data);
                    }
                }
            }

            // Shared counter across both custom-header loops, so visible and hidden custom headers
            // never reuse an id.
            long dwHeaderID = 0;

            if (mailhdrs.VisibleCustomHeadersList != null)
            {
                foreach (MailHeaders.MailTypeValue mailType in mailhdrs.VisibleCustomHeadersList.Keys)
                {
                    Dictionary<string, string> nameToLabelMap = mailhdrs.VisibleCustomHeadersList[mailType];
                    foreach (string hdrName in nameToLabelMap.Keys)
                    {
                        DASetOption.Types.MailHeaderInfo data = new DASetOption.Types.MailHeaderInfo();
                        data.DwHeaderID = dwHeaderID;
                        data.DwSubtypeID = (int)mailType;

                        data.WsMimeHeaderName = hdrName;
                        data.WsMimeHeaderLabel = nameToLabelMap[hdrName];

                        DASetOption(hdoc, 337893, data);
                        dwHeaderID += 1;
                    }
                }
            }

            if (mailhdrs.HiddenCustomHeadersList != null)
            {
                foreach (MailHeaders.MailTypeValue mailType in mailhdrs.HiddenCustomHeadersList.Keys)
                {
                    List<string> headerNames = mailhdrs.HiddenCustomHeadersList[mailType];
                    foreach (string hdrName in headerNames)
                    {
                        DASetOption.Types.MailHeaderInfo data = new DASetOption.Types.MailHeaderInfo();
                        data.DwHeaderID = dwHeaderID;
                        data.DwSubtypeID = (int)mailType;

                        data.WsMimeHeaderName = hdrName;
                        data.WsMimeHeaderLabel = "";

                        DASetOption(hdoc, 337894, data);
                        dwHeaderID += 1;
                    }
                }
            }
        }

        private void DASetOption(IOIHandle hdoc, int optionId, DASetOption.Types.MailHeaderInfo data)
        {
            DebugPrint("DASetOption BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (data == null)
            {
                throw new OILinkException("DASetOption called with data == null");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Mailheaderinfo;
            mes.DaSetOption.MailHeaderInfo = data;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        public void DASetOption(IOIHandle hdoc, int optionId, IFontInfo data)
        {
            DebugPrint("DASetOption BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (data == null)
            {
                throw new OILinkException("DASetOption called with font data == null");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Defaultprintfont;
            mes.DaSetOption.DefaultPrintFont = new DASetOption.Types.DefaultPrintFont();
            mes.DaSetOption.DefaultPrintFont.SzFace = data.ShortFontFace;
            mes.DaSetOption.DefaultPrintFont.WAttr =(int)data.FontAttrs;
            mes.DaSetOption.DefaultPrintFont.WHeight = data.Height;
            // WType is always sent as 0; only face, attributes and height come from the font info.
            mes.DaSetOption.DefaultPrintFont.WType = 0;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        public void DASetOption(IOIHandle hdoc, int optionId, IFontAliases fontaliases)
        {
            DebugPrint("DASetOption BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (fontaliases == null)
            {
                throw new OILinkException("DASetOption called with fontaliases == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Printfontalias;
            mes.DaSetOption.PrintFontAlias = new DASetOption.Types.PrintFontAlias();
            // IncludeDefaults is always false; each original-to-alias pair from the list goes in
            // as one entry.
            mes.DaSetOption.PrintFontAlias.IncludeDefaults = false;
            if (fontaliases.AliasList != null)
            {
                foreach (string aliasOriginal in fontaliases.AliasList.Keys)
                {
                    DASetOption.Types.FontAlias fontAlias = new DASetOption.Types.FontAlias();
                    fontAlias.Original = aliasOriginal;
                    fontAlias.Alias = fontaliases.AliasList[aliasOriginal];
                    mes.DaSetOption.PrintFontAlias.FontAliasPairs.Add(fontAlias);
                }
            }
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");

        }

        public void DASetOption(IOIHandle hdoc, int optionId, IFontList fontlist)
        {
            DebugPrint("DASetOption BEGIN");
            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (fontlist == null)
            {
                throw new OILinkException("DASetOption called with fontlist == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Fontfilter;
            mes.DaSetOption.FontFilter = new DASetOption.Types.FontFilter();
            // Sets whether the names form an exclude or an include list; a null list sends no
            // names.
            mes.DaSetOption.FontFilter.BExclude = fontlist.IsExcludeList;
            if (fontlist.FontsList != null)
            {
                foreach (string fontName in fontlist.FontsList)
                {
                    mes.DaSetOption.FontFilter.FontNameList.Add(fontName);
                }
            }
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        /// <summary>
        /// Unlike the public overloads it accepts a null handle and sends 0.
        /// </summary>
        private void DASetOption(IOIHandle hdoc, int optionId, DASetOption.Types.StringList data)
        {
            DebugPrint("DASetOption BEGIN");
            if (data == null)
            {
                throw new OILinkException("DASetOption called with data == null");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Stringlist;
            mes.DaSetOption.StringList = data;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        /// <summary>
        /// Splits the strings into batches whose total length stays within
        /// MAX_STRLEN_PER_ITERATION. The first batch goes with the plain option id and later ones
        /// with the append flag OR-ed in. For example, if the limit were 10 and the lengths 6, 6
        /// and 3, the first batch holds the 6, and the second holds 6 and 3 and carries the append
        /// flag. A single string longer than the limit still travels alone, and a null or empty
        /// list sends one empty batch.
        /// </summary>
        public void DASetOption(IOIHandle hdoc, int optionId, List<string> stringslist)
        {
            if (stringslist == null)
            {
                DASetOption(hdoc, optionId, new DASetOption.Types.StringList());
                return;
            }
            int options = optionId;
            int size = 0;
            DASetOption.Types.StringList data = new DASetOption.Types.StringList();
            foreach (string str in stringslist)
            {
                if (str.Length + size > OILinkConstants.MAX_STRLEN_PER_ITERATION && size > 0)
                {
                    DASetOption(hdoc, options, data);
                    options |= OILinkConstants.OILINK_OPTIONDATA_APPEND_FLAG;
                    size = 0;
                    data = new DASetOption.Types.StringList();
                }
                data.Strings.Add(str);
                size += str.Length;
            }
            DASetOption(hdoc, options, data);
        }

        public void DASetOption(IOIHandle hdoc, int optionId, OutsideIn.Options.MarginText margindata)
        {
            DebugPrint("DASetOption - Margin Text BEGIN");

            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (margindata == null)
            {
                throw new OILinkException("DASetOption called with data == margindata");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Margintext;
            mes.DaSetOption.MarginText = GetMarginTextPBData(margindata);
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        private oilinkmessages.MarginText GetMarginTextPBData(OutsideIn.Options.MarginText data)
        {
            oilinkmessages.MarginText marginList = new oilinkmessages.MarginText();
            List<MarginTextItem> items = new List<MarginTextItem>();
            foreach (OutsideIn.Options.MarginText.Location loc in data.TextList.Keys)
            {
                int int_loc = (int)loc;
                MarginTextItem item = new MarginTextItem();
                item.Linenum = int_loc & 0xF;
                item.Location = (int_loc >> 8);
                item.Text = data.TextList[loc];
                items.Add(item);
            }
            marginList.Margintexts.Add(items);
            return marginList;
        }

        public void DASetOption(IOIHandle hdoc, int optionId, ShortDateFormat data)
        {
            DebugPrint("DASetOption -Date Order BEGIN");

            if (hdoc == null)
            {
                throw new OILinkException("DASetOption called with hdoc == null");
            }
            if (data == null)
            {
                throw new OILinkException("DASetOption called with data == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Dasetoption;
            mes.DaSetOption = new DASetOption();
            mes.DaSetOption.Handle = (hdoc == null) ? 0 : hdoc.handle;
            mes.DaSetOption.Id = optionId;
            mes.DaSetOption.Type = oilinkmessages.DASetOption.Types.OptionType.Dateorder;
            mes.DaSetOption.DateOrderOption = new DASetOption.Types.DateOrderOptions();
            // Order is sent as a short; the digit counts are widened to int and the separator is
            // copied as it is.
            mes.DaSetOption.DateOrderOption.SOrder = (short)data.Order;
            mes.DaSetOption.DateOrderOption.SDayDigits = (int)data.NumberDayDigits;
            mes.DaSetOption.DateOrderOption.SMonthDigits = (int)data.NumberMonthDigits;
            mes.DaSetOption.DateOrderOption.SYearDigits = (int)data.NumberYearDigits;
            mes.DaSetOption.DateOrderOption.CDateSep = data.DateSeparator;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "DASetOption");
        }

        /* Utility Methods */

        /** Show toggles available for configuration for OI.NET */
        public string UTGetTogglesList()
        {
            if (m_printDebug)
                Console.WriteLine("UTGetTogglesList BEGIN");

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Gettoggleslist;
            sendPBMessage(mes);

            oilinkmessages.ToClient resp = readPBMessage();
            if (resp == null || resp.Type != ToClient.Types.Type.Gettoggleslistresponse)
            {
                throw new OILinkException(
                  "Get Toggles List message did not produce Gettoggleslistresponse from native process, instead received " +
                  resp);
            }

            if (m_printDebug)
                Console.WriteLine("UTGetTogglesList END");

            return resp.TogglesListInfo.Toggleslist;
        }


        internal DirectoryInfo getOutputDirectory()
        {
            return m_outputDirectory;
        }

        public DirectoryInfo getInputDirectory()
        {
            return m_inputDirectory;
        }

        public DirectoryInfo getTemplateDirectory()
        {
            return m_templateDirectory;
        }

        /// <summary>
        /// URI stamps send their original URL string. File stamps are registered through
        /// GetIoIdForFile so the native side can read them by ioId, which keeps them in the table
        /// until a close clears it.
        /// </summary>
        public void SetHiliteStampImages(IOIHandle handle, List<IStampImage> stamps)
        {
            if (handle == null)
            {
                throw new OILinkException("SetHiliteStampImages called with handle == null");
            }
            if (stamps == null)
            {
                throw new OILinkException("SetHiliteStampImages called with images == null");
            }
            List<HiliteStampImage> images = new List<HiliteStampImage>();
            foreach (IStampImage stamp in stamps)
            {
                HiliteStampImage image = new HiliteStampImage();
                image.StampName = stamp.Name;
                if (stamp.SourceType == StampImageSourceType.Uri)
                {
                    image.Url = stamp.StampUri.OriginalString;
                    image.Type = HiliteStampImage.Types.HiliteStampImageType.Url;
                }
                else
                {
                    image.IoId = GetIoIdForFile(stamp.StampFileInfo);
                    image.Type = HiliteStampImage.Types.HiliteStampImageType.File;
                }
                images.Add(image);
            }
            SetHiliteStampImages(handle, images);
        }

        private void SetHiliteStampImages(IOIHandle handle, List<HiliteStampImage> images)
        {
            DebugPrint("SetHiliteStampImages BEGIN");
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Sethilitestampimages;
            mes.HiliteStampImages = new HiliteStampImages();
            mes.HiliteStampImages.Handle = handle.handle;
            mes.HiliteStampImages.ImageList.Add(images);
            sendPBMessage(mes);
            waitForMessage(ToClient.Types.Type.Ok, "SetHiliteStampImages");
            DebugPrint("SetHiliteStampImages END");
        }

        /// <summary>
        /// Converts each highlight to its protobuf form. An unlisted HighlightType leaves the type
        /// unset, and the comment and properties are copied only when present. All of them go to
        /// the native side in one round trip.
        /// </summary>
        public void SetHilites(IOIHandle handle, List<IHighlightData> hilites)
        {
            List<Hilite> gpb_hilites = new List<Hilite>();
            foreach (IHighlightData hilite in hilites)
            {
                Hilite gpb_hilite = new Hilite();
                switch (hilite.HiliteType)
                {
                    case HighlightType.Text:
                        gpb_hilite.Type = Hilite.Types.HiliteType.Text;
                        gpb_hilite.Text = GetHiliteTextGPBData(hilite.Annotation);
                        break;
                    case HighlightType.Area:
                        gpb_hilite.Type = Hilite.Types.HiliteType.Area;
                        gpb_hilite.Area = GetHiliteAreaGPBData(hilite.Annotation);
                        break;
                    case HighlightType.Stamp:
                        gpb_hilite.Type = Hilite.Types.HiliteType.Stamp;
                        gpb_hilite.Stamp = GetHiliteStampGPBData(hilite.Annotation);
                        break;
                }
                if (hilite.Comment != null)
                {
                    gpb_hilite.CommentText = hilite.Comment;
                }
                if (hilite.Properties != null)
                {
                    foreach (string key in hilite.Properties.Keys)
                    {
                        HiliteProperty hilitepropdata = new HiliteProperty();
                        hilitepropdata.Name = key;
                        hilitepropdata.Value = hilite.Properties[key];
                        gpb_hilite.Properties.Add(hilitepropdata);
                    }
                }
                gpb_hilites.Add(gpb_hilite);
            }
            SetHilites(handle, gpb_hilites);
        }

        /// <summary>
        /// The annotation must be a HighlightTextAnnotation, or the cast throws. Colors are sent
        /// only when set, and each character attribute is sent only when its mask bit is set.
        /// </summary>
        private HiliteText GetHiliteTextGPBData(Annotation annotation)
        {
            HighlightTextAnnotation text_annotation =
               (HighlightTextAnnotation)annotation;
            HiliteText hilitetext = new HiliteText();
            hilitetext.StartACC = text_annotation.StartCharCount;
            hilitetext.EndACC = text_annotation.EndCharCount;
            if (text_annotation.ForegroundColor != null)
            {
                hilitetext.ForegroundColor = GetColorGPBData(text_annotation.ForegroundColor);
            }
            if (text_annotation.BackgroundColor != null)
            {
                hilitetext.BackgroundColor = GetColorGPBData(text_annotation.BackgroundColor);
            }

            SetCharAttrWithMask(bvalue => hilitetext.CharBold = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.Bold);
            SetCharAttrWithMask(bvalue => hilitetext.CharCaps = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.Caps);
            SetCharAttrWithMask(bvalue => hilitetext.CharDotUnderline = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.DottedUnderline);
            SetCharAttrWithMask(bvalue => hilitetext.CharDoubleUnderline = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.DoubleUnderline);
            SetCharAttrWithMask(bvalue => hilitetext.CharItalic = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.Italic);
            SetCharAttrWithMask(bvalue => hilitetext.CharOutline = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.Outline);
            SetCharAttrWithMask(bvalue => hilitetext.CharShadow = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.Shadow);
            SetCharAttrWithMask(bvalue => hilitetext.CharSmallcaps = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.SmallCaps);
            SetCharAttrWithMask(bvalue => hilitetext.CharStrikeout = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.StrikeOut);
            SetCharAttrWithMask(bvalue => hilitetext.CharSubscript = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.Subscript);
            SetCharAttrWithMask(bvalue => hilitetext.CharSuperscript = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.Superscript);
            SetCharAttrWithMask(bvalue => hilitetext.CharUnderline = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.Underline);
            SetCharAttrWithMask(bvalue => hilitetext.CharWordUnderline = bvalue, text_annotation.CharAttrs, text_annotation.CharMask, CharAttributeValues.WordUnderline);
            return hilitetext;
        }

        /// <summary>
        /// Leaves the attribute unset unless the mask covers it. For example, with a mask of Bold
        /// and Italic and attributes of Bold, CharBold becomes true, CharItalic false, and every
        /// other field stays untouched.
        /// </summary>
        private void SetCharAttrWithMask(Action<bool> setMethod, CharAttributeValues CharAttrs, CharAttributeValues CharMask, CharAttributeValues oitCharAttributes)
        {
            if ((CharMask & oitCharAttributes) == oitCharAttributes)
                setMethod((CharAttrs & oitCharAttributes) == oitCharAttributes);
        }

        /// <summary>
        /// The annotation must be a StampAnnotation, or the cast throws. Position, size, section,
        /// units, opacity, sizing mode and stamp name are copied; unlisted units or sizing modes
        /// leave those fields unset.
        /// </summary>
        private HiliteStamp GetHiliteStampGPBData(Annotation annotation)
        {
            StampAnnotation stamp = (StampAnnotation)annotation;
            HiliteStamp hilitestamp = new HiliteStamp();
            hilitestamp.UserData = annotation.UserId;
            hilitestamp.Top = annotation.Top;
            hilitestamp.Left = annotation.Left;
            hilitestamp.Width = annotation.Width;
            hilitestamp.Height = annotation.Height;
            hilitestamp.Section = annotation.SectionIndex;
            switch (annotation.Units)
            {
                case Annotation.UnitTypeValue.Cells:
                    hilitestamp.Units = HiliteUnits.Cells;
                    break;
                case Annotation.UnitTypeValue.Pixels:
                    hilitestamp.Units = HiliteUnits.Pixels;
                    break;
                case Annotation.UnitTypeValue.Twips:
                    hilitestamp.Units = HiliteUnits.Twips;
                    break;
            }
            hilitestamp.Opacity = annotation.Opacity;
            switch (stamp.SizeMode)
            {
                case StampAnnotation.SizingMethodValue.Fit:
                    hilitestamp.SizeMode = HiliteStamp.Types.HiliteStampSizeMode.Fit;
                    break;
                case StampAnnotation.SizingMethodValue.Source:
                    hilitestamp.SizeMode = HiliteStamp.Types.HiliteStampSizeMode.Source;
                    break;
                case StampAnnotation.SizingMethodValue.Stretch:
                    hilitestamp.SizeMode = HiliteStamp.Types.HiliteStampSizeMode.Stretch;
                    break;
            }
            hilitestamp.StampName = stamp.StampName;

            return hilitestamp;
        }

        private Color GetColorGPBData(ColorInfo color)
        {
            Color gpbColor = new Color();
            gpbColor.Red = color.Red;
            gpbColor.Green = color.Green;
            gpbColor.Blue = color.Blue;
            return gpbColor;
        }

        /// <summary>
        /// The annotation must be a HighlightAreaAnnotation, or the cast throws. Cells units
        /// deliberately leave Units unset. The fill color and all four border colors and
        /// thicknesses are read unconditionally.
        /// </summary>
        private HiliteArea GetHiliteAreaGPBData(Annotation annotation)
        {
            HighlightAreaAnnotation area_annotation =
              (HighlightAreaAnnotation)annotation;
            HiliteArea hilitearea = new HiliteArea();
            hilitearea.UserData = annotation.UserId;
            hilitearea.Top = annotation.Top;
            hilitearea.Left = annotation.Left;
            hilitearea.Width = annotation.Width;
            hilitearea.Height = annotation.Height;
            hilitearea.Section = annotation.SectionIndex;
            switch (annotation.Units)
            {
                case Annotation.UnitTypeValue.Cells:
                    break; /* Disable cells */
                case Annotation.UnitTypeValue.Pixels:
                    hilitearea.Units = HiliteUnits.Pixels;
                    break;
                case Annotation.UnitTypeValue.Twips:
                    hilitearea.Units = HiliteUnits.Twips;
                    break;
            }
            hilitearea.FillOpacity = annotation.Opacity;
            hilitearea.FillColor = GetColorGPBData(area_annotation.FillColor);
            switch (area_annotation.BorderStyle)
            {
                case HighlightAreaAnnotation.BorderStyleValue.None:
                    hilitearea.BorderStyle = HiliteArea.Types.HiliteAreaBorderStyle.None;
                    break;
                case HighlightAreaAnnotation.BorderStyleValue.Solid:
                    hilitearea.BorderStyle = HiliteArea.Types.HiliteAreaBorderStyle.Solid;
                    break;
                case HighlightAreaAnnotation.BorderStyleValue.Dotted:
                    hilitearea.BorderStyle = HiliteArea.Types.HiliteAreaBorderStyle.Dot;
                    break;
                case HighlightAreaAnnotation.BorderStyleValue.Dashed:
                    hilitearea.BorderStyle = HiliteArea.Types.HiliteAreaBorderStyle.Dash;
                    break;
            }
            hilitearea.BorderLeftColor = GetColorGPBData(area_annotation.LeftBorder.Color);
            hilitearea.BorderLeftThickness = area_annotation.LeftBorder.Thickness;
            hilitearea.BorderRightColor = GetColorGPBData(area_annotation.RightBorder.Color);
            hilitearea.BorderRightThickness = area_annotation.RightBorder.Thickness;
            hilitearea.BorderTopColor = GetColorGPBData(area_annotation.TopBorder.Color);
            hilitearea.BorderTopThickness = area_annotation.TopBorder.Thickness;
            hilitearea.BorderBottomColor = GetColorGPBData(area_annotation.BottomBorder.Color);
            hilitearea.BorderBottomThickness = area_annotation.BottomBorder.Thickness;
            return hilitearea;
        }



        private void SetHilites(IOIHandle handle, List<Hilite> hilites)
        {
            DebugPrint("SetHilites BEGIN");
            if (handle == null)
            {
                throw new OILinkException("SetHilites called with handle == null");
            }
            if (hilites == null)
            {
                throw new OILinkException("SetHilites called with images == null");
            }
            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Sethilites;
            mes.Hilites = new Hilites();
            mes.Hilites.Handle = handle.handle;
            mes.Hilites.HiliteList.Add(hilites);
            sendPBMessage(mes);
            waitForMessage(ToClient.Types.Type.Ok, "SetHilites");
            DebugPrint("SetHilites END");
        }

        /// <summary>
        /// Registers the file without sending any message and returns its new ioId. The id stays
        /// valid until FIGetFileId, DACloseDocument or an end-of-data message for it clears the
        /// entry.
        /// </summary>
        public int GetIoIdForFile(System.IO.FileInfo fileinfo)
        {
            IBasicIO io = new FileToBasicIO(fileinfo, false);
            FileInfo underlyingFile = io.getUnderlyingFile();
            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, io);
            return ioId;
        }

        /// <summary>
        /// Same as the file overload, but wraps a stream, so the native side reads the stream's
        /// content through IO callbacks.
        /// </summary>
        public int GetIoIdForFile(System.IO.Stream strm)
        {
            IBasicIO io = new StreamToBasicIO(strm,null,false);
            int ioId = m_MaxFileID++;
            m_fileslist.Add(ioId, io);
            return ioId;
        }

        public void EXApplyHilites(IOIHandle handle, String json)
        {
            DebugPrint("EXApplyHilites BEGIN");
            if (handle == null)
            {
                throw new OILinkException("EXApplyHilites called with handle == null");
            }
            if (json == null)
            {
                throw new OILinkException("EXApplyHilites called with json == null");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Exapplyhilites;
            mes.ExApplyHilites = new oilinkmessages.EXApplyHilites();
            mes.ExApplyHilites.Handle = handle.handle;
            mes.ExApplyHilites.Json = json;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "EXApplyHilites");
            DebugPrint("EXApplyHilites END");
        }

        /// <summary>
        /// StartACC and EndACC bound the text range to redact, given as character counts; Label is
        /// passed as it is.
        /// </summary>
        public void EXRedactText(IOIHandle handle, uint StartACC, uint EndACC, String Label)
        {
            DebugPrint("EXRedactText BEGIN");
            if (handle == null)
            {
                throw new OILinkException("EXRedactText called with handle == null");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Exredacttext;
            mes.ExRedactText = new oilinkmessages.EXRedactText();
            mes.ExRedactText.Handle = handle.handle;
            mes.ExRedactText.StartACC = StartACC;
            mes.ExRedactText.EndACC = EndACC;
            mes.ExRedactText.Label = Label;
            sendPBMessage(mes);

            waitForMessage(ToClient.Types.Type.Ok, "EXRedactText");
            DebugPrint("EXRedactText END");
        }

        /// <summary>
        /// Counts pages for the given output format id; the count comes from the dedicated response
        /// type.
        /// </summary>
        public long EXCountPages(IOIHandle handle, int FormatId)
        {
            DebugPrint("EXCountPages BEGIN");
            if (handle == null)
            {
                throw new OILinkException("EXCountPages called with handle == null");
            }

            oilinkmessages.ToNative mes = new ToNative();
            mes.Type = ToNative.Types.Type.Excountpages;
            mes.ExCountPages = new oilinkmessages.EXCountPages();
            mes.ExCountPages.Handle = handle.handle;
            mes.ExCountPages.Format = FormatId;
            sendPBMessage(mes);

            ToClient resp = waitForMessage(ToClient.Types.Type.Excountpagesresponse, "EXCountPages");
            DebugPrint("EXCountPages END");
            return resp.ExCountPagesResponse.DwPageCount;
        }

        /**
         * API methods simply get forwarded onto the native process.
         */

        /* Basic Methods								 */
        public void SetCallback(API.IOILinkCallback cb)
        {
            // A null callback restores the default callback built in the constructor.
            m_callback = cb == null ? m_defaultcallback : cb;
        }

        public override string ToString()
        {
            // Shows the .NET Process id, which may differ from the id the native side reported in
            // NativeProcessId.
            return "OILink " + m_nativeProcess.Id;
        }
    }
}
