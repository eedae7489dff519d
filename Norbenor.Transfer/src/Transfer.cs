using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Norbenor.Transfer
{
    /**
     * The states a file transfer can be in.
     */
    public enum FileState { FAILED, FINISHED, TRANSFERRING, SKIPPED, Pending };

    /**
     * The possible events sent from the library while transfering. The notification can be one of
     * the followings:
     * <ul>
     * <li>FILE_ERROR - An error has occured with a file in the transfer</li>
     * <li>FILE_START - A file has started transferring</li>
     * <li>FILE_STOP - A file has stopped transfering</li>
     * <li>FILE_SKIP - A file has been skipped by the transfer</li>
     * <li>RATE_MODIFICATION - The transfer rate has been modified on a file or session</li>
     * <li>SESSION_ERROR - The session becomes irreverably unhealthy</li>
     * <li>SESSION_START - The session has just started</li>
     * <li>SESSION_STOP - The session has stopped</li>
     * <li>PROGRESS - The transfer progresses</li>
     * </ul>
     */
    public enum TransferEvent { FILE_ERROR, FILE_START, FILE_STOP, FILE_SKIP, RATE_MODIFICATION, SESSION_ERROR, SESSION_START, SESSION_STOP, PROGRESS, CONNECTING }

    /**
     * A callback to allow the caller to intercept notifications from the underlying faspmanager library.
     */
    public interface FileTransferListener : TransferListener
    {
        /// <summary>
        /// Carries one event together with its session statistics and file statistics, so one
        /// method receives both file-level and session-level notifications.
        /// </summary>
        void fileSessionEvent(TransferEvent evnt, SessionStats sessionStats, FileStats fileStats);
    }
}
