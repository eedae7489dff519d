/*
 * Supplies the builder for the required-parameter chain, passing itself to a new
 * AzureBlobClientBuilder, which reads authentication, telemetry, logging and client name from it.
 */
using Relativity.TransferApi.Azure.Interfaces.Clients;

namespace Relativity.TransferApi.Azure.Clients
{
    /// <summary>
    ///     Azure client required params.
    /// </summary>
    internal sealed class AzureBlobClientRequiredParams : RequiredBuilderParams<IAzureBlobClientBuilder>
    {
        protected override IAzureBlobClientBuilder GetBuilder()
        {
            return new AzureBlobClientBuilder(this);
        }
    }
}
