/*
 * Final stage of the staged builder for the full-path client. Instance starts a fresh params
 * object, and its last required step returns this builder wrapping that same object. Build
 * constructs an AzureTransferFullPathClient from the collected client name, authentication
 * provider and workspace id.
 */
using CallaRo.Interfaces;
using CallaRo.Interfaces.Builder;

namespace CallaRo.Azure.Clients.Builder
{
    internal sealed class AzureTransferFullPathClientBuilder : ITransferFullPathClientBuilder
    {
        private readonly RequiredBuilderParams<ITransferFullPathClientBuilder> _requiredBuilderParams;

        internal AzureTransferFullPathClientBuilder(RequiredBuilderParams<ITransferFullPathClientBuilder> clientRequiredParams)
        {
            _requiredBuilderParams = clientRequiredParams;
        }

        /// <summary>
        /// A new params object on every read, so concurrent builder chains stay independent.
        /// </summary>
        internal static IRequiredAuthentication<ITransferFullPathClientBuilder> Instance => new AzureTransferFullPathClientRequiredParams();

        public ITransferFullPathClient Build()
        {
            return new AzureTransferFullPathClient(_requiredBuilderParams.ClientName, _requiredBuilderParams.AuthenticationProvider, _requiredBuilderParams.WorkspaceId);
        }
    }

    internal sealed class AzureTransferFullPathClientRequiredParams : RequiredBuilderParams<ITransferFullPathClientBuilder>
    {
        protected override ITransferFullPathClientBuilder GetBuilder() => new AzureTransferFullPathClientBuilder(this);
    }
}
