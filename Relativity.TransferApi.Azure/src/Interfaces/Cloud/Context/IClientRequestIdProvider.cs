/*
 * Derives the client request ID string from a correlation GUID.
 */
using System;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Context
{
    internal interface IClientRequestIdProvider
    {
        string GetClientRequestId(Guid correlationId);
    }
}
