/*
 * Converts a Data Movement TransferStatus into this library's RawTransferResult.
 */
using Microsoft.Azure.Storage.DataMovement;
using Relativity.TransferApi.Core.Transfers;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters
{
    internal interface ITransferStatusAdapter
    {
        RawTransferResult Adapt(TransferStatus transferStatus);
    }
}
