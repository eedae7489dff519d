/*
 * Adapts a Microsoft.Azure.Storage token credential to the Azure.Core TokenCredential type, so
 * clients built on Azure.Core can use it.
 */
namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Azure.Core;

    internal class LegacyTokenCredential : TokenCredential
    {
        private readonly Microsoft.Azure.Storage.Auth.TokenCredential _tokenCredential;

        public LegacyTokenCredential(Microsoft.Azure.Storage.Auth.TokenCredential tokenCredential)
        {
            _tokenCredential = tokenCredential;
        }

        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // The async path completes synchronously, so blocking on it here does not wait on I/O.
            return GetTokenAsync(requestContext, cancellationToken).GetAwaiter().GetResult();
        }

        public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext,
            CancellationToken cancellationToken)
        {
            // The token string is read from the wrapped credential on every call, and the expiry
            // is stamped as the current time.
            return new ValueTask<AccessToken>(new AccessToken(_tokenCredential.Token, DateTimeOffset.UtcNow));
        }
    }
}
