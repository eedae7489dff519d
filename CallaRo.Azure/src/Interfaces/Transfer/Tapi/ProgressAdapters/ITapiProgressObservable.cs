using System;
using CallaRo.Core.Transfer.ProgressReporting;
using Relativity.TransferApi.Interfaces;

namespace CallaRo.Azure.Interfaces.Transfer.Tapi.ProgressAdapters
{
    /// <summary>
    /// The status handler handed to the transfer engine, which republishes the engine's statistics
    /// and item reports as the SDK's statistics and item DTOs.
    /// </summary>
    internal interface ITapiProgressObservable : ITransferStatusHandler, IObservable<JobStatisticsDto>, IObservable<JobItemDto>
    {
    }
}
