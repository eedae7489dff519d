/*
 * Builds a transfer-library client for one transfer job each time Create is called with a status
 * handler. The logger, telemetry sink, client name, journal stream provider, connector, job id and
 * instance identifier are fixed at construction. Each Create call makes its own
 * TapiAuthenticationAdapter, so the built client fetches SAS credentials for this job through the
 * transfer service connector.
 */
using CallaRo.Azure.Authentication;
using CallaRo.Azure.Interfaces;
using CallaRo.Azure.Utility;
using CallaRo.Core.Extensions;
using CallaRo.Core.Interfaces.Backend.Connectors;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Clients;
using Relativity.TransferApi.Interfaces;
using Serilog;
using System;
using Relativity.TransferApi.Azure.Clients;
using Relativity.TransferApi.Interfaces.Clients;
using Relativity.TransferApi.Interfaces.Journal;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace CallaRo.Azure.Clients
{
    internal class TapiClientFactory : ITapiClientFactory
    {
        private readonly ILogger _tapiLogger;
        private readonly ITelemetrySink _telemetrySink;
        private readonly string _clientName;
        private readonly IJournalStreamProvider _journalStreamProvider;
        private readonly ITransferServiceConnector _transferServiceConnector;
        private readonly string _instanceIdentifier;
        private readonly Guid _transferJobId;

        public TapiClientFactory(
            ILogger tapiLogger,
            Guid transferJobId,
            ITransferServiceConnector transferServiceConnector,
            ITelemetrySink telemetrySink,
            string clientName,
            IJournalStreamProvider journalStreamProvider,
            string instanceIdentifier)
        {
            _tapiLogger = tapiLogger;
            _transferJobId = transferJobId;
            _transferServiceConnector = transferServiceConnector;
            _telemetrySink = telemetrySink;
            _clientName = clientName;
            _journalStreamProvider = journalStreamProvider;
            _instanceIdentifier = instanceIdentifier;
        }

        public ITransferClient Create(ITransferStatusHandler statusHandler)
        {
            // A new adapter per client, bound to this factory's job id, so credentials are always
            // requested for that job.
            IAuthenticationProvider authenticationProvider = new TapiAuthenticationAdapter(_transferJobId, _transferServiceConnector);
            // Wires authentication, logging, a single telemetry sink, client name, status
            // reporting to the caller's handler and journal-based saving of transfer state before
            // Build.
            IDataLakeClientBuilder dataLakeClientBuilder = DataLakeClientBuilder.Client
                .WithAuthentication(authenticationProvider)
                .WithLogger(_tapiLogger)
                .WithTelemetry(new[] { _telemetrySink })
                .WithClientName(_clientName)
                .ReportTransferStatus(statusHandler)
                .SaveTransferStateTo(_journalStreamProvider);

            // The instance identifier is optional; a null, empty or whitespace value skips this
            // step entirely.
            if (!_instanceIdentifier.IsNullOrWhiteSpace())
            {
                // new Guid(string) throws FormatException when the text is not a valid Guid, so a
                // malformed identifier makes Create fail.
                dataLakeClientBuilder.WithInstanceIdentifier(new Guid(_instanceIdentifier));
            }

            ITransferClient transferClient = dataLakeClientBuilder.Build();
            return transferClient;
        }
    }
}
