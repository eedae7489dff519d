/*
 * Read-only bundle of everything an Azure transfer needs: logger, authentication, status
 * reporting, journal storage, telemetry sinks, context, toggles, client name and instance
 * identifier. The builder fills it once in Build, and the blob client hands it to
 * DataLakeTransferFacade.
 */
using System;
using System.Collections.Generic;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Core.Interfaces.Toggles;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Journal;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;

namespace Relativity.TransferApi.Azure.Clients
{
    internal class AzureClientConfiguration
    {
        /// <summary>
        /// Stores each argument as given, with no null checks; the builder passes Guid.Empty as the
        /// instance identifier.
        /// </summary>
        public AzureClientConfiguration(ILogger logger, IAuthenticationProvider authenticationProvider, ITransferStatusHandler transferStatusHandler,
            IJournalStreamProvider journalStreamProvider, IEnumerable<ITelemetrySink> telemetrySinks, RelativityContext relativityContext, IToggleProvider toggleProvider,
            string clientName, Guid instanceIdentifier)
        {
            Logger = logger;
            AuthenticationProvider = authenticationProvider;
            TransferStatusHandler = transferStatusHandler;
            JournalStreamProvider = journalStreamProvider;
            TelemetrySinks = telemetrySinks;
            RelativityContext = relativityContext;
            ToggleProvider = toggleProvider;
            ClientName = clientName;
            InstanceIdentifier = instanceIdentifier;
        }

        public ILogger Logger { get; }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public ITransferStatusHandler TransferStatusHandler { get; }

        public IJournalStreamProvider JournalStreamProvider { get; }

        /// <summary>
        /// By the time it arrives here, the builder has already applied any custom feature toggles
        /// to this provider.
        /// </summary>
        public IToggleProvider ToggleProvider { get; }

        public IEnumerable<ITelemetrySink> TelemetrySinks { get; }

        public RelativityContext RelativityContext { get; }

        public string ClientName { get; }

        public Guid InstanceIdentifier { get; }
    }
}
