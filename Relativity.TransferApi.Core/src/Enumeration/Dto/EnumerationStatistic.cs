namespace Relativity.TransferApi.Core.Enumeration.Dto;

using System;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Serilog;

/// <summary>
/// Represents full enumeration statistic with options to update
/// it's properties with corresponding to incoming <see cref="INode"/> node.
/// </summary>
internal class EnumerationStatistic
{
    /// <summary>
    /// Plain totals with no update logic; results are built from them by the adapter.
    /// </summary>
    [Obsolete("Use IEnumerationStatisticsAdapter.Adapt")]
    internal EnumerationStatistic(long totalFiles, long totalBytes, long totalEmptyDirectories)
    {
        TotalFiles = totalFiles;
        TotalBytes = totalBytes;
        TotalEmptyDirectories = totalEmptyDirectories;
    }

    /// <summary>
    /// Total counted files.
    /// </summary>
    public long TotalFiles { get; }

    /// <summary>
    /// Total counted bytes.
    /// </summary>
    public long TotalBytes { get; }

    /// <summary>
    /// Total counted empty directories.
    /// </summary>
    public long TotalEmptyDirectories { get; }
}
