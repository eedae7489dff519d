/*
 * Runs a transfer delegate, which receives a token, under authentication-issue handling, and
 * reports whether the transfer has not been aborted.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core.Transfers;

namespace Relativity.TransferApi.Azure.Interfaces.Transfers
{
    internal interface IAuthenticationIssueHandler
    {
        Task<RawTransferResult> HandleAsync(
            Func<CancellationToken, Task<RawTransferResult>> transfer, 
            CancellationToken token
        );

        bool IsTransferNotAborted();
    }
}
