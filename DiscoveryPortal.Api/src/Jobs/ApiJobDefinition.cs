/*
 * Converts a domain job definition into a flat API record, turning the job id into a string and
 * copying progress, size, error, archive and status fields as they are.
 */
using System;
using DiscoveryPortal.Domain.Jobs;

namespace DiscoveryPortal.Api.Jobs;

public sealed record ApiJobDefinition
{
    public bool Archived { get; init; }

    public long BytesUploaded { get; init; }

    public DateTime Created { get; init; }

    public int DocumentCount { get; init; }

    public int DocumentsUploaded { get; init; }

    public int Errors { get; init; }

    public string FatalExceptionMessage { get; init; }

    public string Id { get; init; }

    public double PercentComplete { get; private set; }

    public SourceApplication SourceApplication { get; init; }

    public string SourceUploadName { get; init; }

    public JobStatusEnum Status { get; init; }

    public string StatusMessage { get; init; }

    public string SummaryLogPath { get; init; }

    public TargetApplication TargetApplication { get; init; }

    public string TargetProject { get; init; }

    public long TotalSizeBytes { get; init; }

    public string User { get; init; }

    public bool CanRetryErrors { get; init; }

    /// <summary>
    /// PercentComplete has a private setter rather than init, so only code inside this record, such
    /// as this initializer, can assign it; every other property is init-only. A null jobDefinition
    /// throws on its first member read, and the order of assignments here has no effect since each
    /// copies a separate value.
    /// </summary>
    public static ApiJobDefinition Create(JobDefinition jobDefinition)
    {
        return new ApiJobDefinition
        {
            PercentComplete = jobDefinition.PercentComplete,
            Created = jobDefinition.Created,
            SourceApplication = jobDefinition.SourceApplication,
            DocumentCount = jobDefinition.DocumentCount,
            Errors = jobDefinition.Errors,
            Id = jobDefinition.Id.ToString(),
            SourceUploadName = jobDefinition.SourceUploadName,
            Status = jobDefinition.Status,
            TargetApplication = jobDefinition.TargetApplication,
            TargetProject = jobDefinition.TargetProject,
            TotalSizeBytes = jobDefinition.TotalSizeBytes,
            User = jobDefinition.User,
            BytesUploaded = jobDefinition.BytesUploaded,
            DocumentsUploaded = jobDefinition.DocumentsUploaded,
            SummaryLogPath = jobDefinition.SummaryLogPath,
            Archived = jobDefinition.Archived,
            FatalExceptionMessage = jobDefinition.FatalExceptionMessage,
            StatusMessage = jobDefinition.StatusMessage,
            CanRetryErrors = jobDefinition.CanRetryErrors
        };
    }
}
