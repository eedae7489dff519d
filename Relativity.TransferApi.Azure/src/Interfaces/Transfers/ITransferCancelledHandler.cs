/*
 * Runs a transfer delegate that receives a cancellation token, wrapping it in cancellation
 * handling and returning its RawTransferResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Transfers;

namespace Relativity.TransferApi.Azure.Interfaces.Transfers
{
    internal interface ITransferCancelledHandler
    {
        Task<RawTransferResult> HandleAsync(
            Func<CancellationToken, Task<RawTransferResult>> transfer, 
            CancellationToken cancellationToken
        );
    }
}
