/*
 * Creates a transfer client that reports its status to the given handler.
 */
using Relativity.TransferApi.Interfaces;

namespace CallaRo.Azure.Interfaces
{
    internal interface ITapiClientFactory
    {
        ITransferClient Create(ITransferStatusHandler statusHandler);
    }
}
