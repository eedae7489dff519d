/*
 * Produces the client request id sent with storage calls for one transfer, derived from its
 * correlation id and, when one is set, an instance id.
 */
namespace Relativity.TransferApi.Azure.Cloud.Context
{
    using System;
    using Interfaces.Cloud.Context;

    internal class ClientRequestIdProvider : IClientRequestIdProvider
    {
        private const string _ORIGIN = "transfersdk";

        private readonly Guid _instanceIdentifier;

        public ClientRequestIdProvider(Guid instanceIdentifier)
        {
            _instanceIdentifier = instanceIdentifier;
        }

        public string GetClientRequestId(Guid correlationId)
        {
            // With the default Guid as instance id, the hyphenated correlation id is returned;
            // otherwise the :N format drops hyphens and the whole
            // "transfersdk-instance-correlation" string is lowercased.
            return _instanceIdentifier == default
                ? correlationId.ToString()
                : $"{_ORIGIN}-{_instanceIdentifier:N}-{correlationId:N}".ToLower();
        }
    }
}
