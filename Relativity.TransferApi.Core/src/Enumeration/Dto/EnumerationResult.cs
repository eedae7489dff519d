namespace Relativity.TransferApi.Core.Enumeration.Dto;

using System;

/// <summary>
/// Represents a result of data enumeration.
/// </summary>
internal class EnumerationResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumerationResult"/> class.
    /// Should be used as a marker for finished enumeration before receiving actual statistic values.
    /// </summary>
    internal EnumerationResult()
    {
    }

    /// <param name="totalFilesRequested">Amount of files requested.</param>
    /// <param name="totalBytesRequested">Total bytes requested.</param>
    /// <param name="totalEmptyDirectoriesRequested">Amount of empty directories requested.</param>
    /// <param name="startTime">Start of the enumeration.</param>
    /// <param name="endTime">End of the enumeration.</param>
    public EnumerationResult(long totalFilesRequested, long totalBytesRequested, long totalEmptyDirectoriesRequested, DateTime startTime, DateTime endTime)
    {
        TotalFilesRequested = totalFilesRequested;
        TotalBytesRequested = totalBytesRequested;
        TotalEmptyDirectoriesRequested = totalEmptyDirectoriesRequested;
        StartTime = startTime;
        EndTime = endTime;
    }

    /// <summary>
    /// Total bytes requested.
    /// </summary>
    public long? TotalBytesRequested { get; }

    /// <summary>
    /// Amount of files requested.
    /// </summary>
    public long? TotalFilesRequested { get; }

    /// <summary>
    /// Amount of empty directories requested.
    /// </summary>
    public long? TotalEmptyDirectoriesRequested { get; }

    /// <summary>
    /// Gets when enumeration started.
    /// </summary>
    public DateTime StartTime { get; }

    /// <summary>
    /// Gets when enumeration ended.
    /// </summary>
    public DateTime EndTime { get; }

    /// <summary>
    /// Gets the Elapsed time of the enumeration.
    /// </summary>
    public TimeSpan Elapsed => EndTime - StartTime;

    /// <summary>
    /// States if enumeration result has statistic values.
    /// </summary>
    public bool HasValues => TotalBytesRequested.HasValue && TotalFilesRequested.HasValue &&
                             TotalEmptyDirectoriesRequested.HasValue;
}
