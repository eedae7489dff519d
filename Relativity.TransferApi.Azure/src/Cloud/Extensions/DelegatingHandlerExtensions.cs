/*
 * Walks down a chain of delegating handlers and returns the first HttpClientHandler found as an
 * inner handler.
 */
using System.Net.Http;

namespace Relativity.TransferApi.Azure.Cloud.Extensions
{
	internal static class DelegatingHandlerExtensions
	{
		internal static HttpClientHandler GetHttpClientHandler(this DelegatingHandler delegatingHandler)
		{
			var d = delegatingHandler;
			while (!(d.InnerHandler is HttpClientHandler))
			{
				// A null inner handler ends the walk with null; any other handler type fails this
				// cast.
				d = (DelegatingHandler) d.InnerHandler;
				if (d == null)
				{
					return null;
				}
			}

			return d.InnerHandler as HttpClientHandler;
		}
	}
}
