/*
 * Resolves where a transfer job's files live: it asks the transfer service connector for a
 * write-permission token for the job, then removes the query string from the returned SAS URL,
 * leaving the bare storage URI.
 */
using System;
using System.Threading.Tasks;
using CallaRo.Core;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Interfaces.Backend.Connectors;

namespace CallaRo.Azure.Transfer
{
    internal class AzureStorageDirectoryPathProvider : IStoragePathProvider
    {
        private readonly ITransferServiceConnector _transferServiceConnector;
    
        public AzureStorageDirectoryPathProvider(ITransferServiceConnector transferServiceConnector)
        {
            _transferServiceConnector = transferServiceConnector;
        }

        public async Task<Uri> GetStoragePathAsync(Guid transferJobId)
        {
            var tokenResult = await _transferServiceConnector
                .GetTokenAsync(transferJobId, Permissions.Write).ConfigureAwait(false);

            return ExtractStorageAbsolutePath(tokenResult);
        }

        private static Uri ExtractStorageAbsolutePath(GetTokenResult tokenResult)
        {
            // Uri.Query includes the leading '?', so a SAS URL ending in
            // /container/dir?sv=...&sig=... becomes one ending in /container/dir once that text is
            // replaced with nothing.
            return new Uri(tokenResult.SasUrl.ToString().Replace(tokenResult.SasUrl.Query, string.Empty));
        }
    }
}
