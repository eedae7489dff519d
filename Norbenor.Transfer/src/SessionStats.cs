using System;
using Newtonsoft.Json.Linq;


namespace Norbenor.Transfer
{
    /// <summary>
    /// This structure contains the progress and statistics information about a file transfer session. This structure is passed at defined intervals to the callback function that you register for progress events, and can be polled for valmenix as well.
    /// </summary>
    public class SessionStats
    {
        /// <summary>
        /// Value not used by SDK; this is specified in the XferParams.token.
        /// </summary>
        public string Token;

        /// <summary>
        /// A unique ID string of this session with the format SESSION_ID - XFER_RETRY
        /// </summary>
        public string Id;

        /// <summary>
        /// Session ID provided by the user.
        /// </summary>
        public string SessionId;

        /// <summary>
        /// A unique UUID ID assigned to the top level transfer.
        /// </summary>
        public System.Guid XferId;

        /// <summary>
        /// Which number retry is this for this particular session
        /// </summary>
        public int XferRetry;

        /// <summary>
        /// State of transfer session.
        /// </summary>
        public SessionState State;

        /// <summary>
        /// Path to the source file(s) or directory(ies).
        /// </summary>
        public string SourcePaths;

        /// <summary>
        /// Path to the destination file or directory.
        /// </summary>
        public string DestPath;

        /// <summary>
        /// Remote port ascp asks you to use for bidirectional UDP traffic. This is the port used in faspmgr or ftp command to move files.
        /// </summary>
        public uint UdpPort;

        /// <summary>
        /// Target rate for the transfer in kilobits per second.
        /// </summary>
        public ulong TargetRateKbps;

        /// <summary>
        /// Minimum rate for the transfer in kilobits per second.
        /// </summary>
        public ulong MinRateKbps;

        /// <summary>
        /// Encryption state of this session.
        /// </summary>
        public bool Encryption;

        /// <summary>
        /// Transfer Priorities that is handled in this session.
        /// </summary>
        public Policy Policy;

        /// <summary>
        /// Total bytes written on destination during this transfer.
        /// </summary>
        public ulong TotalWrittenBytes;

        /// <summary>
        /// Value not used by SDK; this is specified in the XferParams.cookie.
        /// </summary>
        public string Cookie;

        /// <summary>
        /// The total number of files to be transferred, if a pre calculation of that number was carried out.
        /// </summary>
        public ulong PreCalcTotalFiles;

        /// <summary>
        /// Number of completed files in this session.
        /// </summary>
        public ulong FilesComplete;

        /// <summary>
        /// Number of skipped files in this session.
        /// </summary>
        public ulong FilesSkipped;

        /// <summary>
        /// Number of failed files in this session.
        /// </summary>
        public ulong FilesFailed;

        /// <summary>
        /// The error number of this session.
        /// </summary>
        public int ErrorCode;

        /// <summary>
        /// An error description of the error number of this session.
        /// </summary>
        public string ErrorDescription;

        /// <summary>
        /// The bandwidth cap for this session.
        /// </summary>
        public ulong BandwidthCapKbps;

        /// <summary>
        /// The destination for this session.
        /// </summary>
        public string Host;

        /// <summary>
        /// The time at which this session started.
        /// </summary>
        public DateTime StartTime;

        /// <summary>
        /// The total bytes lost from this session.
        /// </summary>
        public ulong TotalLostBytes;

        /// <summary>
        /// The total bytes transferred during this session.
        /// </summary>
        public ulong TotalTransferredBytes;

        /// <summary>
        /// The unix user specified for this session.
        /// </summary>
        public string User;

        /// <summary>
        /// The network bandwidth measurement made by the SDK for this session.
        /// </summary>
        public ulong MeasuredLinkRateKbps;

        /// <summary>
        /// The total number of bytes to be transferred, if a pre calculation of that number was carried out. Pre calculation is performed only if the option to do so is explicitly set by the user.
        /// </summary>
        public ulong PreCalcTotalBytes;

        /// <summary>
        /// The direction of the transfer in this session.
        /// </summary>
        public string Direction;

        /// <summary>
        /// Set to true if remote ascp server was also started by SDK in this session.
        /// </summary>
        public bool Remote;

        /// <summary>
        /// provides convenient info if a session is initiated by other processes
        /// </summary>
        public bool OtherInitiated;

        /// <summary>
        /// The number of milliseconds the SDK waited before launching ascp (used internally for rate measurement).
        /// </summary>
        public uint DelayMs;

        /// <summary>
        /// The time that the transfer has been running.
        /// </summary>
        public ulong ElapsedUSec;

        /// <summary>
        /// Path of manifest file, this implies Manifest is enabled via XferParams
        /// </summary>
        public string ManifestFilePath;

        /// <summary>
        /// When scanning directories, the numbers of source paths that are attempted to be transferred.
        /// </summary>
        public int TransfersAttempted;

        /// <summary>
        /// When scanning directories, the number of failed transfer attempts.
        /// </summary>
        public int TransfersFailed;

        /// <summary>
        /// When scanning directories, the number of passed transfer attempts.
        /// </summary>
        public int TransfersPassed;

        /// <summary>
        /// When scanning directories, the number of skipped transfer attempts.
        /// </summary>
        public int TransfersSkipped;

        /// <summary>
        /// When scanning directories, the number of source paths that are attempted to be scanned.
        /// </summary>
        public int SourcePathsScanAttempted;

        /// <summary>
        /// When scanning directories, the number of source paths that are failed to be scanned.
        /// </summary>
        public int SourcePathsScanFailed;

        /// <summary>
        /// When scanning directories, the number of irregular source paths (special files) that are encountered when scanning.
        /// </summary>
        public int SourcePathsScanIrregular;

        /// <summary>
        /// When scanning directories, the number of excluded source paths that are encountered such as by exclude patterns or other options.
        /// </summary>
        public int SourcePathsScanExcluded;

        /// <summary>
        /// Tags passed with this session
        /// </summary>
        public JObject Tags;

        /// <summary>
        /// Path the transfer MTU (pmtu) determined via ascp if pmtu detection is enabled in XferParams.
        /// </summary>
        public int Pmtu;

        /// <summary>
        /// The fasp_server port used for transfer.
        /// </summary>
        public uint TcpPort;

        /// <summary>
        /// In a Shares Server to Shares Server transfer, the Node UUID of the destination server. Null otherwise.
        /// </summary>
        public string ServerNodeId;

        /// <summary>
        /// In a Shares Server to Shares Server transfer, the Node UUID of the source server. Null otherwise.
        /// </summary>
        public string ClientNodeId;

        /// <summary>
        /// In a Shares Server to Shares Server transfer, the Cluster UUID of the destination server. Null otherwise.
        /// </summary>
        public string ServerClusterId;

        /// <summary>
        /// In a Shares Server to Shares Server transfer, the Cluster UUID of the source server. Null otherwise.
        /// </summary>
        public string ClientClusterId;

        /// <summary>
        /// Time in seconds allocated to continue to retry a transfer
        /// </summary>
        public int RetryTimeout;

        /// <summary>
        /// Make a copy of this SessionStats instance.
        /// </summary>
        /// <returns></returns>
        public SessionStats Clone()
        {
            // MemberwiseClone is a shallow copy: value fields are copied, but Tags refers to the
            // same JObject as the original, so changing its contents shows in both.
            SessionStats copy = this.MemberwiseClone() as SessionStats;
            return copy;
        }

        public SessionStats()
        { }


    }
}
