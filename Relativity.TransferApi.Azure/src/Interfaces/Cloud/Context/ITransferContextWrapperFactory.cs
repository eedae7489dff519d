/*
 * Creates a transfer context wrapper for a correlation ID and transfer options.
 */
using System;
using Relativity.TransferApi.Interfaces;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Context
{
    internal interface ITransferContextWrapperFactory
    {
        ITransferContextWrapper Create(Guid correlationId, TransferOptions configuration);
    }
}
