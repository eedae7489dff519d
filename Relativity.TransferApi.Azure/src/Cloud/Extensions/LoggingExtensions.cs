/*
 * Adds HTTP request and response details to a Serilog logger as context properties. Each method
 * returns a new contextual logger, so calls can be chained before writing an event. Header logging
 * leaves out credential-bearing headers by name.
 */
using System.Net.Http;
using Relativity.TransferApi.Azure.Logging;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Logging;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.Extensions
{
	internal static class LoggingExtensions
	{
		/// <summary>
		/// Kept upper-cased so the check ignores case, e.g. header "Authorization" becomes
		/// "AUTHORIZATION" and is matched.
		/// </summary>
		private static readonly IReadOnlyCollection<string> _LOGGING_FORBIDDEN_HEADERS_COLLECTION =
			new List<string>
				{
					"bearer",
					"authorization",
					"authentication"
				}
				.Select(x => x.ToUpperInvariant())
				.ToList();

		public static ILogger WithRequestId(this ILogger logger, HttpRequestMessage request)
		{
			// A null request logs a null request id instead of throwing.
			return logger.ForContext(AzureLoggerProperty.RequestId, request?.GetRequestId());
		}

		public static ILogger WithHttpStatusCode(this ILogger logger, HttpResponseMessage response)
		{
			// Unlike the request id, the response is not null-checked.
			return logger.ForContext(LoggerProperty.HttpStatusCode, response.StatusCode);
		}

		public static ILogger WithHttpMethod(this ILogger logger, HttpRequestMessage request)
		{
			return logger.ForContext(AzureLoggerProperty.HttpMethod, request.Method);
		}

		public static ILogger WithContentLength(this ILogger logger, HttpRequestMessage request)
		{
			return logger.ForContext(AzureLoggerProperty.RequestContentLength, request.Content?.Headers?.ContentLength);
		}

		public static ILogger WithContentLength(this ILogger logger, HttpResponseMessage response)
		{
			// Logged under the same property key as the request overload.
			return logger.ForContext(AzureLoggerProperty.RequestContentLength, response.Content?.Headers?.ContentLength);
		}

		public static ILogger WithHttpHeaders(this ILogger logger, HttpRequestMessage request)
		{
			// E.g. headers Accept: json and Authorization: x give "(Accept:json)"; excluded
			// headers drop out before formatting.
			var headers = request.Headers.Where(x => !_LOGGING_FORBIDDEN_HEADERS_COLLECTION.Contains(x.Key.ToUpperInvariant()))
				.Select(x => FormatHeader(x.Key, x.Value));
			var processedHeaders = string.Join(", ", headers);
			return logger.ForContext(AzureLoggerProperty.HttpHeaders, processedHeaders);
		}

		private static string FormatHeader(string key, IEnumerable<string> values)
		{
			// A header without values renders as "(Key:)"; several values are joined by a bare
			// comma, while headers are joined by ", ".
			string processedValues = values.Any() ? string.Join(",", values) : string.Empty;
			return $"({key}:{processedValues})";
		}
	}
}
