/*
 * Wraps an HTTP pipeline builder so the built handler chain ends in a new HttpClientHandler. The
 * add methods forward to the inner builder and return the decorator itself, keeping chained calls
 * on the decorator. Build walks from the outermost handler down to the first one with no inner
 * handler and attaches the HttpClientHandler there.
 */
namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
    using System.Net.Http;
    using Interfaces.Cloud.HttpHandlers;

    internal sealed class HttpPipelineBuilderDecorator : IHttpPipelineBuilder
    {
        private readonly IHttpPipelineBuilder _builder;

        public HttpPipelineBuilderDecorator(IHttpPipelineBuilder builder)
        {
            _builder = builder;
        }

        public IHttpPipelineBuilder AddAsOuterHandler<T>() where T : DelegatingHandler, new()
        {
            _builder.AddAsOuterHandler<T>();
            return this;
        }

        public IHttpPipelineBuilder AddAsOuterHandler<T>(T handler) where T : DelegatingHandler
        {
            _builder.AddAsOuterHandler<T>(handler);
            return this;
        }

        public DelegatingHandler Build()
        {
            var topLevelHandler = _builder.Build();
            var lastInnerHandler = topLevelHandler;
            while (lastInnerHandler.InnerHandler != null)
            {
                lastInnerHandler = lastInnerHandler.InnerHandler as DelegatingHandler;
            }

            lastInnerHandler!.InnerHandler = new HttpClientHandler();

            return topLevelHandler;
        }
    }
}
