/*
 * Turns every non-success HTTP response into an exception, so callers above this handler only
 * receive successful responses. The error text comes from the response body: the JSON title or
 * message field, or the raw body for other media types. When that text is empty, the reason phrase
 * is used instead. A 401 becomes UnauthorizedException unless
 * BackendServiceException.IsRegisteredForbiddenMessage recognises the text. Everything else,
 * including such 401s, becomes BackendServiceException carrying the status code.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using Serilog;
using CallaRo.Core.Logging;
using CallaRo.Core.Properties;
using CallaRo.Core.Utility;
using CallaRo.Interfaces.Exceptions;
using CallaRo.Core.Interfaces.Utility.Policies;

namespace CallaRo.Core.Backend.Connectors.DelegatingHandlers
{
	internal class ResponseToExceptionAdapterHandler : DelegatingHandler
	{
		private readonly ILogger _logger;

		public ResponseToExceptionAdapterHandler(ILogger logger)
		{
			this._logger = logger;
		}

		/// <inheritdoc />
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			await ThrowIfNotSuccessAsync(response, cancellationToken).ConfigureAwait(false);
			return response;
		}

		private async Task ThrowIfNotSuccessAsync(HttpResponseMessage httpResponse, CancellationToken cancellationToken)
		{
			if (httpResponse.IsSuccessStatusCode)
			{
				return;
			}

			var statusCode = httpResponse.StatusCode;
			// For example, a 503 gives Request failed: 503 - ServiceUnavailable. This text is only
			// logged at verbose level and is never thrown.
			var message = $"Request failed: {(int)statusCode} - {statusCode}.";
			var errorContent = await ExtractErrorFromContentAsync(httpResponse, cancellationToken);
			
			this._logger
				.ForContext(LoggerProperty.HttpStatusCode, statusCode, false)
				.ForContext(LoggerProperty.HttpReasonPhrase, httpResponse.ReasonPhrase, false)
				.ForContext(LoggerProperty.HttpResponseContent, errorContent, false)
				.Verbose(message);

			// An empty extracted body falls back to the reason phrase, so bodiless errors still
			// get a message.
			var msg = string.IsNullOrEmpty(errorContent) ? httpResponse.ReasonPhrase : errorContent;
			if (statusCode == HttpStatusCode.Unauthorized && !BackendServiceException.IsRegisteredForbiddenMessage(msg))
			{
				throw new UnauthorizedException(msg);
			}

			throw new BackendServiceException(msg)
			{
				StatusCode = statusCode
			};
		}

		private static async Task<string> ExtractErrorFromContentAsync(HttpResponseMessage httpResponse,
			CancellationToken cancellationToken)
		{
			try
			{
				if (httpResponse.Content.Headers.ContentType?.MediaType == "application/json")
				{
					var errors = await DeserializeAnonymousTypeAsync(
						await httpResponse.Content.ReadAsStreamAsync().ConfigureAwait(false),
						new
						{
							title = string.Empty,
							message = string.Empty,
						},
						cancellationToken
					).ConfigureAwait(false);
					// A missing title deserializes as null and falls through to message, and a
					// body with neither field yields an empty string.
					return errors?.title ?? errors?.message ?? string.Empty;
				}
				else
				{
					// errors are not true JSON for some of the endpoints
					return await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
				}
			}
			catch
			{
				// Any failure while reading or parsing the body, such as malformed JSON, is
				// replaced by this fixed text, so extraction itself never throws.
				return "Unable to extract error message from the content of the http response";
			}
		}

		// see: https://docs.microsoft.com/en-us/dotnet/standard/serialization/system-text-json-deserialization#deserialize-an-anonymous-type
		private static async ValueTask<TValue> DeserializeAnonymousTypeAsync<TValue>(
			Stream stream,
			TValue anonymousTypeObject,
			CancellationToken cancellationToken)
		{
			// The anonymous object only lets the compiler infer TValue, and its values are never
			// read.
			return await JsonSerializer.DeserializeAsync<TValue>
				(stream, default(JsonSerializerOptions), cancellationToken).ConfigureAwait(false);
		}
	}
}
