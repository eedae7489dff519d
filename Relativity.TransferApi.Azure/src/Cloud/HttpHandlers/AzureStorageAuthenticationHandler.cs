using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Azure.Storage.Blobs;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Core;
using Polly;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Core.Extensions;
using Serilog;

namespace Relativity.TransferApi.Azure.Cloud.HttpHandlers
{
	/// <summary>
	/// Attaches current storage credentials to each request and refreshes them when the response
	/// indicates an authorization failure.
	/// </summary>
	internal class AzureStorageAuthenticationHandler : DelegatingHandler
    {
		internal const int MAX_AZURE_AUTHORIZATION_RETRY_ATTEMPTS = 3;

        private static readonly Type _STORAGE_REQUEST_LEGACY_SDK_TYPE =
            typeof(SasQueryBuilder).Assembly.GetType("Microsoft.Azure.Storage.Core.StorageRequestMessage");

        private readonly IAuthenticationService _authenticationService;
        private readonly ILogger _logger;

        public AzureStorageAuthenticationHandler(IAuthenticationService authenticationService, ILogger logger)
        {
            _authenticationService = authenticationService;
            _logger = logger;
        }

		/// <summary>
		/// The context dictionary is shared by both policies, so credentials refreshed in the first
		/// carry into the second.
		/// </summary>
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
			CancellationToken cancellationToken)
		{
			// Without a count, RetryAsync retries once. A single refresh is attempted for generic
			// auth failures, including 400 and 409 responses with an authentication error code.
			var policy = Policy<HttpResponseMessage>
				.HandleResult(IsUnauthorizedResponse)
				.Or<StorageException>(IsUnauthorizedException)
				.RetryAsync(async (_, __, context) =>
				{
					await RefreshCredentialsAsync(context, cancellationToken).ConfigureAwait(false);
				});

            // Up to three further refreshes are attempted, but only for a 401 or 403 response
            // carrying AuthorizationFailure.
            var azureAuthorizationPolicy = Policy<HttpResponseMessage>
                .HandleResult(IsAzureUnauthorizedResponse)
                .RetryAsync(MAX_AZURE_AUTHORIZATION_RETRY_ATTEMPTS, async (_, __, context) =>
				{
					await RefreshCredentialsAsync(context, cancellationToken).ConfigureAwait(false);
				});

            IDictionary<string, object> contextData = await GetContextDataAsync(cancellationToken)
                .ConfigureAwait(false);

			HttpResponseMessage response = await policy.ExecuteAsync(async context =>
			{
				var credentials = context["TapiStorageCredentials"] as TapiStorageCredentials;

				// Credentials are re-applied on every attempt because a retry may have replaced
				// them in the context.
				UpdateRequest(request, credentials);

				return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			}, contextData).ConfigureAwait(false);

            // This policy runs only when the first policy's final response still fails Azure
            // authorization.
            if (IsAzureUnauthorizedResponse(response))
            {
                response = await azureAuthorizationPolicy.ExecuteAsync(async (ctx) =>
                {
                    TapiStorageCredentials credentials = ctx["TapiStorageCredentials"] as TapiStorageCredentials;
                    UpdateRequest(request, credentials);
                    return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }, contextData).ConfigureAwait(false);
            }

			return response;
        }

		private async Task RefreshCredentialsAsync(Polly.Context context, CancellationToken cancellationToken)
		{
			TapiStorageCredentials oldCredentials = context["TapiStorageCredentials"] as TapiStorageCredentials;
			TapiStorageCredentials newCredentials = await GetRefreshedCredentialsAsync(oldCredentials, cancellationToken).ConfigureAwait(false);
			context["TapiStorageCredentials"] = newCredentials;
		}

		private async Task<Dictionary<string, object>> GetContextDataAsync(CancellationToken cancellationToken)
		{
			return new Dictionary<string, object>
			{
				{ "TapiStorageCredentials", await GetCachedCredentialsAsync(cancellationToken).ConfigureAwait(false) },
			};
		}

		private static bool IsUnauthorizedException(StorageException storageException)
		{
			int statusCode = storageException.RequestInformation.HttpStatusCode;

			return statusCode == (int)HttpStatusCode.Unauthorized || statusCode == (int)HttpStatusCode.Forbidden;
		}

		/// <summary>
		/// When creating directory structure Azure SDK first tries to create directory with
		/// the invalid SAS permissions (method used to create directory is PUT). Then instead of failing
		/// the request, Azure SDK downgrades the creation process by executing another request with method
		/// POST. In this flow it is expected to see failed request in logs with response code 403 and error 
		/// code 'AuthorizationPermissionMismatch'.
		/// </summary>
		private bool IsAzureUnauthorizedResponse(HttpResponseMessage response)
		{
			// Requests other than 401 or 403 never count as Azure authorization failures.
			if (response.StatusCode.NoneOf(HttpStatusCode.Forbidden, HttpStatusCode.Unauthorized))
			{
				return false;
			}

			if (IsHeadRequestToRootOfContainer(response.RequestMessage.Method, response.RequestMessage.RequestUri))
			{
				return IsQueryNonRestypeContainer(response.RequestMessage.RequestUri);
			}

			bool isPresentErrorCodeHeader =
				response.Headers.TryGetValues("x-ms-error-code", out IEnumerable<string> errorCodes);

			var adjustedErrorCodes = errorCodes?.ToList() ?? new List<string>();

			// AuthorizationFailure only counts when the first policy did not already treat the
			// response as unauthorized, so the two policies never handle the same response.
			if (!IsUnauthorizedResponse(response) && isPresentErrorCodeHeader)
			{
				var containedUnauthorizedErrorCode = adjustedErrorCodes.Any(
					   errorCode => string.Equals(errorCode, "AuthorizationFailure",
						   StringComparison.InvariantCultureIgnoreCase));

				if (containedUnauthorizedErrorCode)
				{
					_logger.Warning("Azure request not authorized. This can be due to a change of public IP address. " +
						"Response reason phrase: {ReasonPhrase},  ErrorCodes: {ErrorCodes}",
						response.ReasonPhrase,
						string.Join(",", adjustedErrorCodes));

					return true;
				}
			}

			return false;
		}

		private static bool IsUnauthorizedResponse(HttpResponseMessage response)
		{
			// Covers 400 and 409 as well. A failure only counts if an error-code header matches a
			// known authentication code. A missing header means not unauthorized.
			if (response.StatusCode.NoneOf(HttpStatusCode.Forbidden, HttpStatusCode.Unauthorized, HttpStatusCode.BadRequest, HttpStatusCode.Conflict))
			{
				return false;
			}

			if (IsHeadRequestToRootOfContainer(response.RequestMessage.Method, response.RequestMessage.RequestUri))
			{
				return IsQueryNonRestypeContainer(response.RequestMessage.RequestUri);
			}

			if (response.Headers.TryGetValues("x-ms-error-code", out IEnumerable<string> errorCodes))
			{
				return errorCodes.Any(
					errorCode => AzureErrorCodes.AUTHENTICATION_ERROR_CODES.Contains(errorCode));
			}

			return false;
		}

		/// <summary>
		/// When re-authenticating with an account SAS token we can enforce the restype to always be container.
		/// But when using a service SAS token we are unable to constrain the resource to the root directory of a container,
		/// as the blobsContainerUri is the base path of the resource and cannot be made more restrictive in code.
		/// So the Azure SDK both checks for the existence of the blobsContainerUri using a restype parameter
		/// before appending additional restype parameters to the request when we attempt to list blobs. The intent is to keep
		/// the check against the root directory, and to check a blob once listed. The SDK will append either
		/// restype=directory or restype=container to determine the capability of the blobsContainerUri path, be it a
		/// directory or container in ADLS, or just a container in legacy Blob storage.
		/// The solution here is to fail the first request in the policy that doesn't include the restype=container value.
		/// </summary>
		private static bool IsQueryNonRestypeContainer(Uri requestMessageUri)
		{
			NameValueCollection requestQuery = HttpUtility.ParseQueryString(requestMessageUri.Query);
			IDictionary<string, string> dictQuery = requestQuery.ToDictionary();

			// Only the exact pair restype=container passes. A missing restype or any other value
			// counts as a failure.
			return !dictQuery.Contains(new KeyValuePair<string, string>("restype", "container"));
		}

		private static bool IsHeadRequestToRootOfContainer(HttpMethod httpMethod, Uri requestMessageUri)
		{
			if (httpMethod != HttpMethod.Head)
			{
				return false;
			}

			// An empty blob name means the URI targets the container root.
			var blobUriBuilder = new BlobUriBuilder(requestMessageUri);

			return string.IsNullOrEmpty(blobUriBuilder.BlobName);
		}

		private static void UpdateRequest(HttpRequestMessage request, TapiStorageCredentials newCredentials)
		{
            // Legacy SDK requests carry credentials in a private property. A token drops the
            // existing Authorization header so the SDK signs the request again.
            if (IsRequestFromLegacyAzureStorageSdk(request))
            {
                request.SetPrivatePropertyValue("Credentials", newCredentials.StorageCredentials);
                if (newCredentials.IsToken)
                {
                    request.Headers.Remove("Authorization");
                }
            }
            else if (newCredentials.IsToken)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer",
                    newCredentials.TokenCredential.Token);
            }

            // The URI is rebuilt even for token credentials, so any query string is always
            // replaced.
            Uri newUri = BuildRequestUri(request, newCredentials);
            request.RequestUri = newUri;
		}

		private static bool IsRequestFromLegacyAzureStorageSdk(HttpRequestMessage request)
		{
			return request.GetType() == _STORAGE_REQUEST_LEGACY_SDK_TYPE;
		}

        private static Uri BuildRequestUri(HttpRequestMessage request, TapiStorageCredentials newCredentials)
        {
            // queryIndex > 0 treats a leading '?' as no query, and the whole string is then kept.
            int queryIndex = request.RequestUri.OriginalString.IndexOf("?", StringComparison.Ordinal);
            var originalUriWithoutQuery = queryIndex > 0
                ? request.RequestUri.OriginalString.Substring(0, queryIndex)
                : request.RequestUri.OriginalString;

            var sasQueryBuilder = new SasQueryBuilder(newCredentials.SASToken);

            NameValueCollection equeryString =
                HttpUtility.ParseQueryString(request.RequestUri.Query);
            IDictionary<string, string> dictQuery = equeryString.ToDictionary();
            // Parameters from the new SAS token win, and other original query parameters are kept.
            // For example, an old sig is dropped, but restype is preserved.
            foreach (KeyValuePair<string, string> kvp in dictQuery)
            {
                if (!sasQueryBuilder.ContainsQueryStringName(kvp.Key))
                {
                    sasQueryBuilder.Add(kvp.Key, kvp.Value);
                }
            }

            return sasQueryBuilder.AddToUri(new Uri(originalUriWithoutQuery));
        }

		private async Task<TapiStorageCredentials> GetCachedCredentialsAsync(CancellationToken cancellationToken)
		{
			return await _authenticationService.GetCredentialsAsync(cancellationToken).ConfigureAwait(false);
		}

		private async Task<TapiStorageCredentials> GetRefreshedCredentialsAsync(TapiStorageCredentials credentials, CancellationToken cancellationToken)
		{
			return await _authenticationService.GetCredentialsEnforcingRefreshAsync(credentials, cancellationToken).ConfigureAwait(false);
		}
	}
}
