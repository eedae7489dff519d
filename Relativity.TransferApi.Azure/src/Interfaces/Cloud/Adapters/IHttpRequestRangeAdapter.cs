/*
 * Derives one long value from an HTTP request's headers.
 */
using System.Net.Http.Headers;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters
{
    internal interface IHttpRequestRangeAdapter
    {
        long Adapt(HttpRequestHeaders headers);
    }
}
