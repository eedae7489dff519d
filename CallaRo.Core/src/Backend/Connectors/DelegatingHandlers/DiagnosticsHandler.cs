/*
 * Logs failed HTTP exchanges at warning level while passing every response and exception through
 * unchanged. A successful response returns at once with no logging. For a non-success response,
 * the request (method, URI, body) and the response (status, body, reason phrase) are both logged.
 * When the chain below throws, the request is logged together with the exception and the exception
 * is rethrown. Bodies are read as strings, and a missing content object is logged as an empty
 * string.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using CallaRo.Core.Logging;
using CallaRo.Core.Properties;
using CallaRo.Core.Utility;
using CallaRo.Interfaces.Exceptions;

namespace CallaRo.Core.Backend.Connectors.DelegatingHandlers
{
	internal class DiagnosticsHandler : DelegatingHandler
	{
		private const string _REQUEST_METHOD_PROPERTY = "RequestMethod";

		private const string _REQUEST_CONTENT_PROPERTY = "RequestContent";

		private const string _REQUEST_URI_PROPERTY = "RequestUri";

		private readonly ILogger _logger;

		public DiagnosticsHandler(ILogger logger)
		{
			this._logger = logger;
		}

		/// <inheritdoc />
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			try
			{
				var httpResponse = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

				if (httpResponse.IsSuccessStatusCode)
				{
					return httpResponse;
				}

				// Logs the request attached to the response rather than the local request
				// parameter.
				var httpRequest = httpResponse.RequestMessage;
				await LogRequestAsync(httpRequest).ConfigureAwait(false);
				await LogResponseAsync(httpResponse).ConfigureAwait(false);
				return httpResponse;
			}
			catch (BackendServiceException ex)
			{
				// Because ex is statically typed as BackendServiceException, this call resolves to
				// the overload that puts the numeric and named status code in the message, e.g.
				// Request failed: '404 - NotFound'.
				await LogRequestAsync(request, ex).ConfigureAwait(false);
				throw;
			}
			catch (Exception ex)
			{
				// Any other exception uses the overload that also hands it to
				// CommonIssuesHinter.Diagnose.
				await LogRequestAsync(request, ex).ConfigureAwait(false);
				throw;
			}
		}

		private async Task LogResponseAsync(HttpResponseMessage httpResponse)
		{
			var content = await ExtractContentAsync(httpResponse.Content).ConfigureAwait(false);

			this._logger
				.ForContext(LoggerProperty.HttpStatusCode, httpResponse.StatusCode, false)
				.ForContext(LoggerProperty.HttpResponseContent, content, false)
				.Warning(httpResponse.ReasonPhrase);
		}

		private async Task LogRequestAsync(HttpRequestMessage httpRequest)
		{
			var content = await ExtractContentAsync(httpRequest.Content).ConfigureAwait(false);

			WithRequestProperties(httpRequest, content).Warning("Request failed.");
		}

		private async Task LogRequestAsync(HttpRequestMessage httpRequest, Exception ex)
		{
			var content = await ExtractContentAsync(httpRequest.Content).ConfigureAwait(false);

			WithRequestProperties(httpRequest, content).Warning(ex, "Request failed.");
			CommonIssuesHinter.Diagnose(this._logger, ex);
		}

		private async Task LogRequestAsync(HttpRequestMessage httpRequest, BackendServiceException ex)
		{
			var content = await ExtractContentAsync(httpRequest.Content).ConfigureAwait(false);
			var message = $"Request failed: '{(int)ex.StatusCode} - {ex.StatusCode}'.";

			WithRequestProperties(httpRequest, content).Warning(ex, message);
		}

		/// <summary>
		/// Adds method, URI and body as log properties, and the false argument stops Serilog from
		/// destructuring them.
		/// </summary>
		private ILogger WithRequestProperties(HttpRequestMessage httpRequest, string content)
		{
			return this._logger
				.ForContext(_REQUEST_METHOD_PROPERTY, httpRequest.Method, false)
				.ForContext(_REQUEST_URI_PROPERTY, httpRequest.RequestUri, false)
				.ForContext(_REQUEST_CONTENT_PROPERTY, content, false);
		}

		/// <summary>
		/// Null content yields an empty string instead of throwing.
		/// </summary>
		private static async Task<string> ExtractContentAsync(HttpContent httpContent)
		{
			var content = string.Empty;

			if (httpContent != null)
			{
				content = await httpContent.ReadAsStringAsync().ConfigureAwait(false);
			}

			return content;
		}
	}
}
