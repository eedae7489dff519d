/*
 * Fluent builder that stacks DelegatingHandlers, each added one wrapping the previous ones, and
 * builds the chain.
 */
using System.Net.Http;

namespace Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers
{
    internal interface IHttpPipelineBuilder
    {
        /// <summary>
        /// The new() overload constructs the handler itself. Both overloads return the builder for
        /// chaining.
        /// </summary>
        IHttpPipelineBuilder AddAsOuterHandler<T>() where T : DelegatingHandler, new();
        
        IHttpPipelineBuilder AddAsOuterHandler<T>(T handler) where T : DelegatingHandler;

        DelegatingHandler Build();
    }
}
