/*
 * Turns an optional EnumerationStatistic, together with the start and end times, into the
 * EnumerationResult for that enumeration.
 */
namespace Relativity.TransferApi.Core.Enumeration.Adapters;

using System;
using Dto;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Serilog;

/// <summary>
/// Adapts <see cref="EnumerationStatistic"/> into <see cref="EnumerationResult"/>.
/// </summary>
internal class EnumerationStatisticsAdapter : IEnumerationStatisticsAdapter
{
    EnumerationResult IEnumerationStatisticsAdapter.Adapt(
        DateTime startTime,
        DateTime endTime,
        EnumerationStatistic? enumerationStatistic)
    {
        // A null statistic still yields a result with zero files, bytes and empty directories, so
        // HasValues is true and Elapsed still reflects the given times.
        return enumerationStatistic is not null
            ? new EnumerationResult(enumerationStatistic.TotalFiles, enumerationStatistic.TotalBytes,
                enumerationStatistic.TotalEmptyDirectories, startTime, endTime)
            : new EnumerationResult(0, 0, 0, startTime, endTime);
    }
}
