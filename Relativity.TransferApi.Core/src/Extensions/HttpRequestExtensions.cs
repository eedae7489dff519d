/*
 * Stores and reads per-request metadata (timeout, correlation id, request id) in the
 * HttpRequestMessage Properties bag under fixed string keys, so any code holding the same request
 * can read them back with the matching getter. Each getter returns a fallback when the key is
 * absent or holds a value of another type.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Relativity.TransferApi.Core.Exceptions;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class HttpRequestExtensions
	{
		public const string REQUEST_CORRELATION_ID_KEY = "CorrelationId";
		public const string REQUEST_ID_KEY = "RequestId";
		private const string _TIMEOUT_PROPERTY_KEY = "RequestTimeout";

		internal static void SetTimeout(this HttpRequestMessage httpRequest, TimeSpan? timeout)
		{
			Assertions.RequireNonNull(httpRequest, nameof(httpRequest));
			httpRequest.Properties[_TIMEOUT_PROPERTY_KEY] = timeout;
		}

		internal static TimeSpan? GetTimeout(this HttpRequestMessage httpRequest)
		{
			Assertions.RequireNonNull(httpRequest, nameof(httpRequest));
			// A stored null, as SetTimeout(null) writes, fails the type pattern, so it reads back
			// as no timeout.
			if (httpRequest.Properties.TryGetValue(_TIMEOUT_PROPERTY_KEY, out object value) && value is TimeSpan timeout)
			{
				return timeout;
			}

			return null;
		}

		internal static void SetRequestCorrelationId(this HttpRequestMessage httpRequest, Guid correlationId)
		{
			Assertions.RequireNonNull(httpRequest, nameof(httpRequest));
			httpRequest.Properties[REQUEST_CORRELATION_ID_KEY] = correlationId;
		}

		internal static Guid GetRequestCorrelationId(this HttpRequestMessage httpRequest)
		{
			Assertions.RequireNonNull(httpRequest, nameof(httpRequest));
			if (httpRequest.Properties.TryGetValue(REQUEST_CORRELATION_ID_KEY, out object value)
				&& value is Guid requestCorrelationId)
			{
				return requestCorrelationId;
			}

			// Guid.Empty stands for "not set", so a caller cannot tell an unset id from one
			// explicitly set to Guid.Empty.
			return Guid.Empty;
		}

		internal static void SetRequestId(this HttpRequestMessage httpRequest)
		{
			Assertions.RequireNonNull(httpRequest, nameof(httpRequest));
			// Each call generates a fresh Guid and overwrites any earlier one, so call it once per
			// request before reading GetRequestId.
			httpRequest.Properties[REQUEST_ID_KEY] = Guid.NewGuid();
		}

		internal static Guid? GetRequestId(this HttpRequestMessage httpRequest)
		{
			Assertions.RequireNonNull(httpRequest, nameof(httpRequest));
			if (httpRequest.Properties.TryGetValue(REQUEST_ID_KEY, out object value) && value is Guid requestId)
			{
				return requestId;
			}

			return null;
		}

		internal static bool NoneOf(this HttpStatusCode source, params HttpStatusCode[] values)
		{
			// True for an empty list, since All over no elements is true; e.g. NotFound checked
			// against (OK, Accepted) gives true.
			return values.All(v => v != source);
		}
	}
}
