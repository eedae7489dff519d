/*
 * Supplies storage credentials to the transfer library for one transfer job. It asks the transfer
 * service connector for a token with write permission for the stored job id. It then wraps the
 * query part of the returned SAS URL in a TapiStorageCredentials.
 */
using CallaRo.Core;
using CallaRo.Core.Interfaces.Backend.Connectors;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CallaRo.Azure.Authentication
{
    internal class TapiAuthenticationAdapter : IAuthenticationProvider
    {
        private readonly Guid _transferJobId;
        private readonly ITransferServiceConnector _transferService;

        public TapiAuthenticationAdapter(Guid transferJobId, ITransferServiceConnector transferService)
        {
            _transferJobId = transferJobId;
            _transferService = transferService;
        }

        public async Task<TapiStorageCredentials> GetStorageCredentialsAsync(CancellationToken cancellationToken)
        {
            var sasUrl = await _transferService.GetTokenAsync(_transferJobId, Permissions.Write).ConfigureAwait(false);
            // Only Uri.Query is kept, which is the query string including its leading '?'. The
            // scheme, host and path of the SAS URL are dropped.
            var tapiStorageCredentials = new TapiStorageCredentials(sasUrl.SasUrl.Query);
            return tapiStorageCredentials;
        }
    }
}
