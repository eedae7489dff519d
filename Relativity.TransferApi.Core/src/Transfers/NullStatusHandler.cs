/*
 * Status handler whose four reporters discard every value they receive, for callers that need an
 * ITransferStatusHandler with nothing to observe. Each property read builds a new
 * SynchronousProgress with an empty callback, so two reads never return the same instance.
 */
namespace Relativity.TransferApi.Core.Transfers
{
    using System;

    using Relativity.TransferApi.Core.Utility;
    using Relativity.TransferApi.Interfaces;
    using Relativity.TransferApi.Interfaces.Dto;

    internal class NullStatusHandler : ITransferStatusHandler
    {
        public IProgress<TransferStatistics> StatisticsReporter => new SynchronousProgress<TransferStatistics>(statistics => { });

        public IProgress<TransferElementState> FailedElementReporter => new SynchronousProgress<TransferElementState>(state => { });

        public IProgress<TransferElementState> SkippedElementReporter => new SynchronousProgress<TransferElementState>(state => { });

        public IProgress<TransferElementState> TransferredElementReporter => new SynchronousProgress<TransferElementState>(state => { });
    }
}
