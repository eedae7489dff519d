/*
 * Creates a strategy for calculating the current transfer rate, anchored at the given transfer
 * start time.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Azure.Interfaces.ProgressReporting
{
    internal interface ICurrentTransferRateCalculationStrategyFactory
    {
        ICurrentTransferRateCalculationStrategy Create(DateTime transferStartTime);
    }
}
