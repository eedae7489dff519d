/*
 * Creates statistics processing over a TransferProgress stream, given the time the transfer
 * started.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Azure.Interfaces.ProgressReporting
{
    internal interface IStatisticsProcessingFactory
    {
        IStatisticsProcessing Create(DateTime startTime, IObservable<TransferProgress> transferObservable);
    }
}
