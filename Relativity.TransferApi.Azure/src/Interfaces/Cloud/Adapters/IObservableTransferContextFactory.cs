/*
 * Creates an observable transfer context, with separate variants for directory and file transfers.
 */
namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters
{
    internal interface IObservableTransferContextFactory
    {
        IObservableTransferContext CreateForDirectoryTransfer();
        
        IObservableTransferContext CreateForFileTransfer();
    }
}
