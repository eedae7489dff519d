/*
 * A PST wrangling contract layered on the shared job operations. Folder retrieval and
 * scan-and-repair are requested first, each returning a job ID. That ID is later passed to the
 * matching Get...RequestResult call, which hands back the results and status text as out values.
 * Output PSTs are produced as an asynchronous stream of file groups. Separate events carry a total
 * message count and a running count of completed messages. The file also declares enums for scan
 * tool installation and PST file status.
 */
using DiscoveryPortal.Domain.DataWrangling.Configs;
using DiscoveryPortal.Domain.DataWrangling.DataObjects;
using DiscoveryPortal.Domain.DataWrangling.Results;
using DiscoveryPortal.Domain.DataWrangling.States;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Domain.DataWrangling;

public interface IPstWranglerRepository : IJobEnabledRepositoryBase
{
    delegate void PstWranglingProgressDelegate(int messagesCompleted);

    event PstWranglingProgressDelegate PstWranglingProgress;

    delegate void PstWranglingStartedDelegate(int totalMessages);

    event PstWranglingStartedDelegate PstWranglingStarted;

    IAsyncEnumerable<FileGroup> CreateOutputPsts(IEnumerable<PstGroup> psts);

    /// <summary>
    /// Returns a bool along with folders and status text as out parameters, for the job ID that
    /// RequestRetrievePstFolders returned.
    /// </summary>
    bool GetPstFoldersRequestResult(JobDefinitionId jobId, out IEnumerable<WranglerPstFolder> folders,
        out string statusText);

    bool GetScanAndRepairRequestResult(JobDefinitionId jobId,
        out WranglerScanAndRepairPstsResult results, out string statusText);

    PstState GetPstState(string pstFilePath);

    ScanPstInstallationState GetScanPstInstallationState();

    JobDefinitionId RequestRetrievePstFolders(RetrievePstFoldersConfiguration retrievePstFoldersConfig);

    JobDefinitionId RequestScanAndRepairPsts(ScanAndRepairPstsConfiguration scanAndRepairConfig);

    WranglerPstsValidationResult ValidateRequestedPsts(IList<string> pstFilePaths);
}

/// <summary>
/// Values follow declaration order from zero, so inserting or reordering members changes the later
/// numbers.
/// </summary>
public enum ScanPstInstallationStatus
{
    NotInstalled,
    OlderVersion,
    Installed
}

public enum PstStatus
{
    Normal,
    NoFileName,
    NotFound,
    InUse,
    Corrupted,
    Encrypted,
    Unknown
}
