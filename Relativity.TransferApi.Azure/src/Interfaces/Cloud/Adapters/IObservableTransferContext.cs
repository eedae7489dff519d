/*
 * Publishes TransferProgress to subscribers and hands out a transfer context wrapper. Complete and
 * OnError take the names of the observer callbacks.
 */
using System;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Context;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters
{
    internal interface IObservableTransferContext : IObservable<TransferProgress>
    {
        /// <summary>
        /// Because the result is a Lazy, the wrapper is built only when Value is first read.
        /// </summary>
        Lazy<ITransferContextWrapper> CreateContextWrapper(Guid correlationId, TransferOptions configuration);

        void Complete();
        
        void OnError(Exception exception);
    }
}
