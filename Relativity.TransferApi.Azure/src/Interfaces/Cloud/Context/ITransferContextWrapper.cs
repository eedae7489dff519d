/*
 * Bundles a Data Movement TransferContext with its correlation ID, a progress handler and three
 * per-file events, and is disposable.
 */
using System;
using Microsoft.Azure.Storage.DataMovement;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Context
{
    internal interface ITransferContextWrapper : IDisposable
    {
        Guid CorrelationId { get; }
        
        TransferContext Context { get; }
        
        /// <summary>
        /// The handler has a setter, so it can be attached or replaced after the wrapper exists.
        /// </summary>
        IProgress<TransferStatus> ProgressHandler { set; get; }

        event EventHandler<TransferEventArgs> FileTransferred;
        
        event EventHandler<TransferEventArgs> FileFailed;
        
        event EventHandler<TransferEventArgs> FileSkipped;
    }
}
