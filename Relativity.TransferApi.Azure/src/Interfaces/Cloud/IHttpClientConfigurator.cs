/*
 * Exposes request options of type TOptions, accepts a DelegatingHandler to install, and
 * asynchronously supplies storage credentials.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Storage;
using Relativity.TransferApi.Azure.Authentication;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud
{
    /// <summary>
    /// TOptions is covariant, so a configurator of a derived options type can be used where a base
    /// one is expected.
    /// </summary>
    internal interface IHttpClientConfigurator<out TOptions> where TOptions : IRequestOptions
    {
        TOptions Options { get; }
        
        void Configure(DelegatingHandler delegatingHandler);
        
        Task<TapiStorageCredentials> GetCredentialsAsync(CancellationToken cancellationToken);
    }
}
