/*
 * Exposes one static property per transfer workflow, each starting a builder chain at an
 * authentication step. Every read of a property calls a private factory that creates a new
 * Azure-backed parameters object, so callers never share builder state. The obsolete Instance
 * property and FullPathWorkflow use the same factory.
 */
using CallaRo.Azure.Clients.Builder;
using CallaRo.Interfaces.Builder;

namespace CallaRo
{
    // ReSharper disable once InvalidXmlDocComment

    /// <summary>Provides the entry points to create transfer client builders.</summary>
    public static class TransferClientBuilder
    {
        /// <summary> Initializes a new full path client builder.</summary>
        /// <returns>see cref="IRequiredAuthentication{TBuilder}"/>.</returns>
        [System.Obsolete("Use FullPathWorkflow")]
        public static IRequiredAuthentication<ITransferFullPathClientBuilder> Instance => GetTransferFullPathClient();

        /// <summary>
        /// Gives the same builder type as the obsolete Instance property, so callers can switch to
        /// this name with no change in behavior.
        /// </summary>
        public static IRequiredAuthentication<ITransferFullPathClientBuilder> FullPathWorkflow => GetTransferFullPathClient();

        public static IRequiredAuthentication<ITransferJobClientBuilder> JobBasedWorkflow => GetTransferJobClient();

        public static IRequiredAuthentication<ITransferDiagnosticClientBuilder> DiagnosticWorkflow => GetTransferDiagnosticClient();

        private static IRequiredAuthentication<ITransferJobClientBuilder> GetTransferJobClient()
        {
            return new AzureTransferJobClientRequiredParams();
        }

        /// <summary>
        /// These factories are declared as RequiredBuilderParams but are used where
        /// IRequiredAuthentication is expected, so that type must be assignable to the interface.
        /// </summary>
        private static RequiredBuilderParams<ITransferFullPathClientBuilder> GetTransferFullPathClient()
        {
            return new AzureTransferFullPathClientRequiredParams();
        }

        private static RequiredBuilderParams<ITransferDiagnosticClientBuilder> GetTransferDiagnosticClient()
        {
            return new AzureTransferDiagnosticClientRequiredParams();
        }
    }
}
