/*
 * Combines the file and directory progress streams into one TransferProgress observable.
 */
using System;
using Relativity.TransferApi.Core.Interfaces.Dto;

namespace Relativity.TransferApi.Azure.Interfaces.Transfers.DataLake
{
    internal interface ICompositeTransferProgressAggregator
    {
        IObservable<TransferProgress> MergeProgress(
            IObservable<TransferProgress> filesObservable,
            IObservable<TransferProgress> directoriesObservable);
    }
}
