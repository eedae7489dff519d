/*
 * Turns download, upload and case-creation events from a reader and a writer into
 * JobUploadProgress messages for one job on the message bus. The Register overloads subscribe its
 * handlers, and the matching UnRegister overloads detach them from the same objects. Each event
 * overwrites the shared counters with the totals it carries, then publishes a fresh snapshot with
 * a percentage and a status text.
 */
using System.Collections.Generic;
using System.Linq;
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Messages;
using DiscoveryPortal.Jobs.Ixvaro.DataDestination;
using DiscoveryPortal.Jobs.Relativity.Source;

namespace DiscoveryPortal.Jobs.RelativityToIxvaro;

internal sealed class ProgressTracker
{
    /// <summary>
    /// The expected number of documents, used as the divisor for both halves of the percentage.
    /// </summary>
    private readonly int fileCount;
    private readonly JobDefinitionId jobDefinitionId;
    private readonly IMessageBus messageBus;
    private long bytesUploaded;
    private int filesUploaded;
    private int filesDownloaded;
    /// <summary>
    /// Set only by a download progress event; until then every published status reads
    /// "Initializing".
    /// </summary>
    private bool started;

    public ProgressTracker(JobDefinitionId jobDefinitionId, IMessageBus messageBus, int fileCount)
    {
        this.jobDefinitionId = jobDefinitionId;
        this.messageBus = messageBus;
        this.fileCount = fileCount;
        started = false;
    }

    public long BytesUploaded => bytesUploaded;

    public int FilesDownloaded => filesDownloaded;

    public int FilesUploaded => filesUploaded;

    public void Register(IIxvaroWriter ixvaroWriter)
    {
        ixvaroWriter.UploadComplete += HandleUploadComplete;
        ixvaroWriter.UploadProgress += HandleUploadProgress;
        ixvaroWriter.CaseCreationProgress += HandleCaseCreationProgress;
    }

    public void Register(IRelativityReader relativityReader)
    {
        relativityReader.DownloadComplete += HandleDownloadComplete;
        relativityReader.DownloadProgress += HandleDownloadProgress;
    }

    public void Register(IRelativityOneReader relativityReader)
    {
        relativityReader.DownloadComplete += HandleDownloadComplete;
        relativityReader.DownloadProgress += HandleDownloadProgress;
    }

    public void UnRegister(IIxvaroWriter ixvaroWriter)
    {
        ixvaroWriter.UploadComplete -= HandleUploadComplete;
        ixvaroWriter.UploadProgress -= HandleUploadProgress;
        ixvaroWriter.CaseCreationProgress -= HandleCaseCreationProgress;
    }

    public void UnRegister(IRelativityReader relativityReader)
    {
        relativityReader.DownloadComplete -= HandleDownloadComplete;
        relativityReader.DownloadProgress -= HandleDownloadProgress;
    }

    public void UnRegister(IRelativityOneReader relativityReader)
    {
        relativityReader.DownloadComplete -= HandleDownloadComplete;
        relativityReader.DownloadProgress -= HandleDownloadProgress;
    }

    private void HandleCaseCreationProgress(bool caseCreationInProgress)
    {
        // Case creation is reported with no download or upload flag, so when the flag is false the
        // status falls back to "Job in progress".
        UpdateProgress(false, caseCreationInProgress, false);
    }

    private void HandleDownloadComplete(int newDownloadCount)
    {
        // The count replaces the stored value rather than adding to it, so the tracker keeps
        // whatever total the reader last reported.
        filesDownloaded = newDownloadCount;

        UpdateProgress(false, false, false);
    }

    private void HandleDownloadProgress(int newDownloadCount)
    {
        filesDownloaded = newDownloadCount;
        started = true;

        UpdateProgress(true, false, false);
    }

    private void HandleUploadComplete(int newUploadCount, long newUploadSize)
    {
        filesUploaded = newUploadCount;
        bytesUploaded = newUploadSize;

        // Only this path passes finished, which gives "Finished" once downloads have started.
        UpdateProgress(false, false, false, true);
    }

    private void HandleUploadProgress(int newUploadCount, long newUploadSize)
    {
        filesUploaded = newUploadCount;
        bytesUploaded = newUploadSize;

        UpdateProgress(false, false, true);
    }

    private double GetPercentComplete()
    {
        // Averages the download and upload fractions, so each half is worth 50%. For example, with
        // fileCount 200, 200 downloaded and 100 uploaded gives (1.0 + 0.5) / 2 = 0.75. The
        // division is floating-point, so a fileCount of 0 yields NaN or infinity rather than an
        // exception.
        return ((double)filesDownloaded / fileCount + (double)filesUploaded / fileCount) / 2;
    }

    private string GetStatusMessage(bool downloading, bool creatingCase, bool addingToIxvaro, bool finished)
    {
        // The not-started check comes first, so even a completed upload reports "Initializing" if
        // no download progress has arrived.
        if (!started)
        {
            return "Initializing";
        }

        if (finished)
        {
            return "Finished";
        }
        
        var statusMessages = new List<string>();

        if (downloading)
        {
            statusMessages.Add("Downloading");
        }

        if (creatingCase)
        {
            statusMessages.Add("Creating IXVARO case");
        }

        if (addingToIxvaro)
        {
            statusMessages.Add("Adding to IXVARO");
        }

        // The flags that are set are joined with " & "; when none is set, the generic text is
        // used.
        return statusMessages.Any() ? string.Join(" & ", statusMessages) : "Job in progress";
    }

    private void UpdateProgress(bool downloading, bool creatingCase, bool addingToIxvaro, bool finished = false)
    {
        // TotalSizeBytes and BytesUploaded both take the uploaded byte count.
        MessageBusExceptions.JobProgress(messageBus, jobDefinitionId, new JobUploadProgress
        {
            BytesUploaded = bytesUploaded,
            DocumentCount = fileCount,
            DocumentsExported = filesDownloaded,
            PercentComplete = GetPercentComplete(),
            DocumentsUploaded = filesUploaded,
            Status = GetStatusMessage(downloading, creatingCase, addingToIxvaro, finished),
            TotalSizeBytes = bytesUploaded
        });
    }
}
