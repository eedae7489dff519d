/*
 * Stores and reads a per-request timeout in the HttpRequestMessage property bag under a fixed key.
 * SetTimeout may store null. GetTimeout returns null when the key is missing or its value is not a
 * TimeSpan.
 */
using System;
using System.Net.Http;

namespace CallaRo.Core.Extensions
{
	internal static class HttpRequestExtensions
	{
		private const string _TIMEOUT_PROPERTY_KEY = "RequestTimeout";

		internal static void SetTimeout(this HttpRequestMessage httpRequest, TimeSpan? timeout)
		{
			httpRequest.RequireNonNull(nameof(httpRequest));

			httpRequest.Properties[_TIMEOUT_PROPERTY_KEY] = timeout;
		}

		internal static TimeSpan? GetTimeout(this HttpRequestMessage httpRequest)
		{
			httpRequest.RequireNonNull(nameof(httpRequest));

			return httpRequest.Properties.TryGetValue(_TIMEOUT_PROPERTY_KEY, out var value)
			       && value is TimeSpan timeSpan
				? timeSpan
				: null;
		}
	}
}
