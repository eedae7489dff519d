/*
 * Supplies a ready HTTP handler pipeline as one DelegatingHandler.
 */
using System.Net.Http;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers
{
    internal interface IHttpPipelineProvider
    {
        DelegatingHandler GetHttpPipeline();
    }
}
