/*
 * A snapshot of a job's upload progress. Its counters and status are nullable so any of them can
 * be left unset. State and ProgressAccumulated can be changed after creation, while the other
 * fields are init-only.
 */
using ProgressHandler = VELMELIA.RelativityOneApi.ProgressHandler;

namespace DiscoveryPortal.Jobs;

public sealed record JobUploadProgress
{
    public long? BytesUploaded { get; init; }
    public int? DocumentCount { get; init; }
    public int? DocumentsExported { get; init; }
    public int? DocumentsUploaded { get; init; }
    public double? PercentComplete { get; init; }
    public string? Status { get; init; }
    public long? TotalSizeBytes { get; init; }
    public bool UploadingImages { get; init; }
    public ProgressHandler.JobState State { get; set; }
    public bool ProgressAccumulated { get; set; }
    public int CompletedBatchesUploadedDocumentsCount {  get; init; }
    public int DocumentsUploadedInCurrentBatch { get; init; }
}
