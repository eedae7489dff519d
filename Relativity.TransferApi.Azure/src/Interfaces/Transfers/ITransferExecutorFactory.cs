/*
 * Builds an ITransferExecutor for one transfer, keyed by a correlation ID and fed with its
 * options, status handler, telemetry sinks and surrounding services. The factory itself implements
 * IDisposable, so its owner must dispose it once no more executors are needed.
 */
using System;
using System.Collections.Generic;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Azure.Interfaces.Transfers
{
    internal interface ITransferExecutorFactory : IDisposable
    {
        /// <summary>
        /// Every dependency is passed per call rather than held by the factory, so one factory can
        /// create executors for different transfers with different options and handlers.
        /// </summary>
        ITransferExecutor Create(
            Guid correlationId,
            ITransferStatusHandler transferStatusHandler,
            TransferOptions transferOptions,
            IEnumerable<ITelemetrySink> telemetrySinks,
            RelativityContext relativityContext,
            string clientName,
            IToggleProvider toggleProvider,
            IEnumerationFactory enumerationFactory,
            IAuthenticationTokenGuardRepository authenticationTokenGuardRepository
        );
    }
}
