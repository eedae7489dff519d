/*
 * Builds a journaled Azure DataMovement directory transfer context for one correlation id and
 * wraps it for the rest of the transfer pipeline. Create asks the journal provider for a stream
 * for the correlation id and configures the context with that stream, a client request id and
 * callbacks adapted from the transfer options. It then returns a TransferContextWrapper holding
 * the context, the same stream and the correlation id.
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
    /// Differs from the single-file factory by also adapting the exclusion policy into
    /// ShouldTransferCallbackAsync, the hook DataMovement calls for each file found while
    /// enumerating a directory.
    /// </summary>
    internal sealed class DirectoryTransferContextWrapperFactory : ITransferContextWrapperFactory
    {
        private readonly IExclusionPolicyAdapter _exclusionPolicyAdapter;
        private readonly IJournalStreamProvider _journalStreamProvider;
        private readonly IOverwritePolicyAdapter _overwritePolicyAdapter;
        private readonly ISetAttributesPolicyAdapter _setAttributesPolicyAdapter;
        private readonly IPathValidationPolicyAdapter _pathValidationPolicyAdapter;
        private readonly IClientRequestIdProvider _clientRequestIdProvider;

        public DirectoryTransferContextWrapperFactory(
            ISetAttributesPolicyAdapter setAttributesPolicyAdapter,
            IJournalStreamProvider journalStreamProvider,
            IOverwritePolicyAdapter overwritePolicyAdapter,
            IExclusionPolicyAdapter exclusionPolicyAdapter,
            IPathValidationPolicyAdapter pathValidationPolicyAdapter,
            IClientRequestIdProvider clientRequestIdProvider)
        {
            _setAttributesPolicyAdapter = setAttributesPolicyAdapter;
            _journalStreamProvider = journalStreamProvider;
            _overwritePolicyAdapter = overwritePolicyAdapter;
            _exclusionPolicyAdapter = exclusionPolicyAdapter;
            _pathValidationPolicyAdapter = pathValidationPolicyAdapter;
            _clientRequestIdProvider = clientRequestIdProvider;
        }

        /// <summary>
        /// Every call opens a new journal stream and builds a new context; the factory keeps no
        /// per-transfer state, so one instance can serve many transfers.
        /// </summary>
        public ITransferContextWrapper Create(Guid correlationId, TransferOptions configuration)
        {
            var journalStream = _journalStreamProvider.CreateStream(correlationId);

            // The public DataMovement package has no journal constructor with a second argument.
            var directoryTransferContext = new DirectoryTransferContext(journalStream)
            {
                ClientRequestId = _clientRequestIdProvider.GetClientRequestId(correlationId),
                ShouldOverwriteCallbackAsync = _overwritePolicyAdapter.AdaptPolicy(configuration.OverwritePolicy),
                ShouldTransferCallbackAsync = _exclusionPolicyAdapter.AdaptPolicy(configuration.ExclusionPolicy),
                SetAttributesCallbackAsync =
                    _setAttributesPolicyAdapter.AdaptPolicy(configuration.CustomAttributesPolicy),
                ValidateDestinationPathCallbackAsync = _pathValidationPolicyAdapter.AdaptPolicy(),
                CalculateShaHashes = configuration.CalculateShaHashes,
            };

            return new TransferContextWrapper(directoryTransferContext, journalStream, correlationId);
        }
    }
}
