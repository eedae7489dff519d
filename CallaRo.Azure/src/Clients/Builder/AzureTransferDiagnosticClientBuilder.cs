/*
 * Final stage of the staged builder for the diagnostic client. Instance starts a fresh
 * required-parameters object. Its last required step calls GetBuilder, which wraps that same
 * object in an AzureTransferDiagnosticClientBuilder. Build then reads the client name,
 * authentication provider and workspace id from it.
 */
using CallaRo.Interfaces;
using CallaRo.Interfaces.Builder;

namespace CallaRo.Azure.Clients.Builder
{
    internal sealed class AzureTransferDiagnosticClientBuilder : ITransferDiagnosticClientBuilder
    {
        private readonly RequiredBuilderParams<ITransferDiagnosticClientBuilder> _requiredBuilderParams;

        internal AzureTransferDiagnosticClientBuilder(RequiredBuilderParams<ITransferDiagnosticClientBuilder> clientRequiredParams)
        {
            _requiredBuilderParams = clientRequiredParams;
        }

        /// <summary>
        /// Each read creates a new params object, so separate builder chains never share collected
        /// values.
        /// </summary>
        internal static IRequiredAuthentication<ITransferDiagnosticClientBuilder> Instance => new AzureTransferDiagnosticClientRequiredParams();

        public ITransferDiagnosticClient Build()
        {
            return new AzureTransferDiagnosticClient(_requiredBuilderParams.ClientName, _requiredBuilderParams.AuthenticationProvider, _requiredBuilderParams.WorkspaceId);
        }
    }

    internal sealed class AzureTransferDiagnosticClientRequiredParams : RequiredBuilderParams<ITransferDiagnosticClientBuilder>
    {
        /// <summary>
        /// Passes this params object itself to the builder, so the values set by the earlier steps
        /// are the ones Build uses.
        /// </summary>
        protected override ITransferDiagnosticClientBuilder GetBuilder() => new AzureTransferDiagnosticClientBuilder(this);
    }
}
