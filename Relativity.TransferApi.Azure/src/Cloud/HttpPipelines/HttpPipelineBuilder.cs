/*
 * Collects handlers on a stack and links them into a chain in which the last handler added is
 * entered first.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;

namespace Relativity.TransferApi.Azure.Cloud.HttpPipelines
{
	internal class HttpPipelineBuilder : IHttpPipelineBuilder
    {
        private readonly Stack<DelegatingHandler> _handlersStack = new Stack<DelegatingHandler>();

		public IHttpPipelineBuilder AddAsOuterHandler<T>() where T : DelegatingHandler, new()
		{
			_handlersStack.Push(new T());
			return this;
		}

		public IHttpPipelineBuilder AddAsOuterHandler<T>(T handler) where T : DelegatingHandler
		{
			_handlersStack.Push(handler);
			return this;
		}

		public DelegatingHandler Build()
        {
            if (_handlersStack.Count == 0)
            {
                // With no handlers there is no outer handler to return.
                throw new InvalidOperationException();
            }

            // Popping yields the newest handler first, and each later pop becomes the InnerHandler
            // of the one before; for example, adding A, B, C yields C → B → A. The stack ends up
            // empty, so a second Build without new adds throws.
            DelegatingHandler outerHandler = _handlersStack.Pop();
            DelegatingHandler innerHandler = outerHandler;

            while (_handlersStack.Count > 0)
            {
                DelegatingHandler recentInner = _handlersStack.Pop();

                innerHandler.InnerHandler = recentInner;
                innerHandler = recentInner;
            }

            return outerHandler;
        }
    }
}
