/*
 * Builds a journaled Azure DataMovement single-file transfer context for one correlation id and
 * wraps it together with its journal stream and correlation id. The journal stream comes from the
 * provider and the client request id from the id provider. Adapters fed by the transfer options
 * supply the overwrite, attribute and path-validation callbacks.
 */
namespace Relativity.TransferApi.Azure.Cloud.Context
{
    using System;
    using Interfaces.Cloud;
    using Interfaces.Cloud.Adapters.Polices;
    using Interfaces.Cloud.Context;
    using Relativity.TransferApi.Interfaces.Journal;
    using Microsoft.Azure.Storage.DataMovement;
    using Relativity.TransferApi.Interfaces;

    /// <summary>
    /// No exclusion adapter is taken: a SingleTransferContext moves one named item, so there is no
    /// enumeration step to filter.
    /// </summary>
    internal sealed class FileTransferContextWrapperFactory : ITransferContextWrapperFactory
    {
        private readonly IJournalStreamProvider _journalStreamProvider;
        private readonly IOverwritePolicyAdapter _overwritePolicyAdapter;
        private readonly IPathValidationPolicyAdapter _pathValidationPolicyAdapter;
        private readonly ISetAttributesPolicyAdapter _setAttributesPolicyAdapter;
        private readonly IClientRequestIdProvider _clientRequestIdProvider;

        public FileTransferContextWrapperFactory(ISetAttributesPolicyAdapter setAttributesPolicyAdapter,
            IJournalStreamProvider journalStreamProvider,
            IOverwritePolicyAdapter overwritePolicyAdapter,
            IPathValidationPolicyAdapter pathValidationPolicyAdapter,
            IClientRequestIdProvider clientRequestIdProvider)
        {
            _setAttributesPolicyAdapter = setAttributesPolicyAdapter;
            _journalStreamProvider = journalStreamProvider;
            _overwritePolicyAdapter = overwritePolicyAdapter;
            _pathValidationPolicyAdapter = pathValidationPolicyAdapter;
            _clientRequestIdProvider = clientRequestIdProvider;
        }

        /// <summary>
        /// Each call creates a fresh stream and context; the same stream object is given to both
        /// the context and the wrapper, and CalculateShaHashes is copied straight from the options.
        /// </summary>
        public ITransferContextWrapper Create(Guid correlationId, TransferOptions configuration)
        {
            var journalStream = _journalStreamProvider.CreateStream(correlationId);

            // The public DataMovement package has no journal constructor with a second argument.
            var transferContext = new SingleTransferContext(journalStream)
            {
                ClientRequestId = _clientRequestIdProvider.GetClientRequestId(correlationId),
                ShouldOverwriteCallbackAsync = _overwritePolicyAdapter.AdaptPolicy(configuration.OverwritePolicy),
                SetAttributesCallbackAsync =
                    _setAttributesPolicyAdapter.AdaptPolicy(configuration.CustomAttributesPolicy),
                ValidateDestinationPathCallbackAsync = _pathValidationPolicyAdapter.AdaptPolicy(),
                CalculateShaHashes = configuration.CalculateShaHashes,
            };

            return new TransferContextWrapper(transferContext, journalStream, correlationId);
        }
    }
}
