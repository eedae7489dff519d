/*
 * Final stage of the staged builder for the transfer job client. Instance starts a new params
 * object, and GetBuilder wraps that object in this builder. Build creates an
 * AzureTransferJobClient from the values collected by the required steps.
 */
using CallaRo.Interfaces;
using CallaRo.Interfaces.Builder;

namespace CallaRo.Azure.Clients.Builder
{
    internal class AzureTransferJobClientBuilder : ITransferJobClientBuilder
    {
        private readonly RequiredBuilderParams<ITransferJobClientBuilder> _requiredBuilderParams;

        internal AzureTransferJobClientBuilder(RequiredBuilderParams<ITransferJobClientBuilder> clientRequiredParams)
        {
            _requiredBuilderParams = clientRequiredParams;
        }

        internal static IRequiredAuthentication<ITransferJobClientBuilder> Instance => new AzureTransferJobClientRequiredParams();

        public ITransferJobClient Build()
        {
            return new AzureTransferJobClient(_requiredBuilderParams.ClientName, _requiredBuilderParams.AuthenticationProvider, _requiredBuilderParams.WorkspaceId);
        }
    }

    internal sealed class AzureTransferJobClientRequiredParams : RequiredBuilderParams<ITransferJobClientBuilder>
    {
        /// <summary>
        /// Hands the builder this same object, so Build sees the values set earlier in the chain.
        /// </summary>
        protected override ITransferJobClientBuilder GetBuilder() => new AzureTransferJobClientBuilder(this);
    }
}
