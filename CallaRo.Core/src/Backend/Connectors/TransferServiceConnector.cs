/*
 * Wraps the Refit transfer service client with calls tied to one workspace. Each public method
 * builds a request from the job ID and, in most cases, the stored workspace ID. It then sends the
 * request through one of two HandleResponse overloads: one for calls with no body to read, and one
 * that deserializes JSON into a result type. Both go through ExecuteWithErrorHandling and
 * ValidateResponseErrors. As a result, TransferSdkException instances come out unchanged, and
 * every other failure surfaces as BackendServiceException built from the
 * TransferServiceCommunicationException resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CallaRo.Core.Backend.Requests;
using CallaRo.Core.Backend.Responses;
using CallaRo.Core.Backend.Services;
using CallaRo.Core.Interfaces.Backend.Connectors;
using CallaRo.Core.Properties;
using CallaRo.Core.Utility;
using CallaRo.Interfaces.Authentication;
using CallaRo.Interfaces.Exceptions;
using Refit;
using CallaRo.Core.Backend.DTO;

namespace CallaRo.Core.Backend.Connectors
{
	internal class TransferServiceConnector : ITransferServiceConnector
	{
		private readonly ITransferService _transferServiceApi;

		/// <summary>
		/// Copied into each request type here that carries a WorkspaceID.
		/// </summary>
		private readonly int _workspaceId;

		public TransferServiceConnector(ITransferService transferServiceApi, int workspaceId)
		{
			this._transferServiceApi = transferServiceApi;
			this._workspaceId = workspaceId;
		}

		public async Task RegisterUploadJobAsync(Guid transferJobId, string destinationDirectoryPath,
			Dictionary<string, string> tags = null)
		{
			// The same job ID fills both TransferJobID and CorrelationID, and null tags are sent
			// as an empty dictionary.
			var request = new RegisterUploadJobRequest
			{
				TransferJobID = transferJobId,
				CorrelationID = transferJobId,
				DestinationFullPath = destinationDirectoryPath,
				WorkspaceID = this._workspaceId,
				Tags = tags ?? new Dictionary<string, string>(),
			};
			await HandleResponse(async () => await _transferServiceApi.CreateTransferAsync(request).ConfigureAwait(false));
		}

		public async Task RegisterCloudUploadJobAsync(Guid transferJobId, string destinationDirectoryPath, string cloudSource,
			Dictionary<string, string> tags = null)
		{
			// The V2 request carries source and destination paths and a fixed Cloud transfer type,
			// with no workspace or correlation ID.
			var request = new TransferJobRequestV2
			{
				TransferJobID = transferJobId,
				DestinationPath = destinationDirectoryPath,
				TransferType = "Cloud",
				SourcePath = cloudSource,
				Tags = tags ?? new Dictionary<string, string>()
			};

			await HandleResponse(async () => await _transferServiceApi.CreateTransferV2Async(request).ConfigureAwait(false));
		}

		public async Task RegisterThroughputCheckUploadJobAsync(Guid transferJobId, string destinationDirectoryPath)
		{
			// Unlike the other registrations, this one takes no tags argument.
			var request = new RegisterThroughputCheckUploadDirectoryJobRequest
			{
				TransferJobID = transferJobId,
				CorrelationID = transferJobId,
				DestinationFullPath = destinationDirectoryPath,
				WorkspaceID = this._workspaceId
			};

			await HandleResponse(async () => await _transferServiceApi.CreateThroughputCheckTransferAsync(request).ConfigureAwait(false));
		}

		public async Task RegisterDownloadDirectoryJobAsync(Guid transferJobId, string sourceDirectoryPath,
			Dictionary<string, string> tags = null)
		{
			var request = new RegisterDownloadDirectoryJobRequest
			{
				TransferJobID = transferJobId,
				CorrelationID = transferJobId,
				DestinationFullPath = sourceDirectoryPath,
				WorkspaceID = this._workspaceId,
			};
			// Caller tags are merged into the request's existing Tags. A key already present there
			// keeps its value and the caller's entry is skipped, so duplicate keys never reach
			// Dictionary.Add.
			foreach (var tag in (tags ?? new Dictionary<string, string>()).Where(tag =>
				!request.Tags.ContainsKey(tag.Key)))
			{
				request.Tags.Add(tag.Key, tag.Value);
			}

			await HandleResponse(async () => await _transferServiceApi.CreateTransferAsync(request).ConfigureAwait(false));
		}

		public async Task RegisterDownloadFileJobAsync(Guid transferJobId, string sourceDirectoryPath, string sourceFilename,
			Dictionary<string, string> tags = null)
		{
			var request = new RegisterDownloadFileJobRequest(sourceFilename)
			{
				TransferJobID = transferJobId,
				CorrelationID = transferJobId,
				DestinationFullPath = sourceDirectoryPath,
				WorkspaceID = this._workspaceId,
			};
			// Same merge as for directory downloads; the file name is passed to the request's
			// constructor rather than set here.
			foreach (var tag in (tags ?? new Dictionary<string, string>()).Where(tag =>
				!request.Tags.ContainsKey(tag.Key)))
			{
				request.Tags.Add(tag.Key, tag.Value);
			}

			await HandleResponse(async () => await _transferServiceApi.CreateTransferAsync(request).ConfigureAwait(false));
		}

		public async Task<GetTokenResult> GetTokenAsync(Guid transferJobId, Permissions permissions)
		{
			var request = new GetTokenRequest
			{
				TransferJobID = transferJobId,
				CorrelationID = transferJobId,
				Permissions = permissions,
				WorkspaceID = this._workspaceId,
			};
			// Returns the deserialized GetTokenResult. A null body, a non-JSON body or JSON null
			// all throw BackendServiceException.
			return await HandleResponse<GetTokenResult>(async () => await _transferServiceApi.GetTokenAsync(request).ConfigureAwait(false));
		}

		public async Task ReportTransferCompletedAsync(Guid transferJobId, TransferResultDto transferResultDto)
		{
			// Counts and status are copied from the DTO as given, so transferResultDto must not be
			// null.
			var request = new ReportTransferCompletedRequest
			{
				TransferJobID = transferJobId,
				CorrelationID = transferJobId,
				FilesTransferred = transferResultDto.TotalFilesTransferred,
				BytesTransferred = transferResultDto.BytesTransferred,
				TransferStatus = transferResultDto.Status,
				WorkspaceID = this._workspaceId
			};

			await HandleResponse(async () => await _transferServiceApi.ReportTransferCompletedAsync(request).ConfigureAwait(false));
		}

		public async Task<GetJobDetailsResult> GetJobDetailsAsync(Guid transferJobId)
		{
			var request = new GetJobDetailsRequest
			{
				TransferJobID = transferJobId,
				CorrelationID = transferJobId,
				WorkspaceID = this._workspaceId,
			};
			return await HandleResponse<GetJobDetailsResult>(async () => await _transferServiceApi.GetJobDetailsAsync(request).ConfigureAwait(false));
		}

		public async Task<GetJobDetailsResultV2> GetJobDetailsV2Async(Guid transferJobId)
		{
			// The V2 endpoint takes the job ID directly instead of a request object.
			return await HandleResponse<GetJobDetailsResultV2>(async () => await _transferServiceApi.GetJobDetailsV2Async(transferJobId).ConfigureAwait(false));
		}

		public async Task<GetConfigurationResult> GetConfigurationAsync(Guid transferJobId)
		{
			var request = new GetConfigurationRequest
			{
				CorrelationID = transferJobId,
				TransferJobID = transferJobId,
				WorkspaceID = this._workspaceId
			};
			return await HandleResponse<GetConfigurationResult>(async () => await _transferServiceApi.GetConfigurationAsync(request).ConfigureAwait(false));
		}

		private static async Task<T> HandleResponse<T>(Func<Task<IApiResponse<string>>> function)
		{
			// Exceptions thrown by the call are translated first. ValidateResponseErrors then
			// handles errors that Refit stored in the response instead of throwing.
			var response = await ExecuteWithErrorHandling(() => function()).ConfigureAwait(false);
			ValidateResponseErrors(response);
			if (response.Content == null)
			{
				// A null body cannot be deserialized, so it throws with the status code in the
				// message.
				throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException,
					new object[] { $"Response content is null (Status code {response.StatusCode})." })
				);
			}

			try
			{
				// Only an application/json body is deserialized; anything else throws with the raw
				// body appended to the message.
				if (response.ContentHeaders?.ContentType.MediaType != "application/json")
				{
					throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException,
						new object[] { "Response content is not JSON. " + response.Content })
					);
				}

				// Uses the same JSON options the factory gives to Refit's content serializer.
				T result = System.Text.Json.JsonSerializer.Deserialize<T>(response.Content!, TransferServiceJsonConfiguration.Default);
				if (result == null)
				{
					// Deserializing the JSON literal null gives a null result, which is rejected
					// the same way.
					throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException,
						new object[] { $"Deserialized content is null (Status code {response.StatusCode})." })
					);
				}

				return result;
			}
			catch (ApiException e)
			{
				// Wraps an ApiException raised inside this block and keeps its content in the
				// message.
				throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException,
					new object[] { "Error content: " + e.Content }), e);
			}
		}

		private static async Task HandleResponse(Func<Task<IApiResponse>> function)
		{
			var response = await ExecuteWithErrorHandling(() => function()).ConfigureAwait(false);
			ValidateResponseErrors(response);
			// Success is checked after ValidateResponseErrors, so this covers a non-success status
			// that came back with no stored error.
			if (response != null && !response.IsSuccessStatusCode)
			{
				throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException,
					new object[] { $"(Status code {response.StatusCode})." })
				);
			}
		}

		/// <summary>
		/// Runs the call and normalises its exceptions. The result is returned untouched, including
		/// a response that carries a stored error.
		/// </summary>
		private static async Task<T> ExecuteWithErrorHandling<T>(Func<Task<T>> function)
		{
			try
			{
				return await function().ConfigureAwait(false);
			}
			catch (TransferSdkException)
			{
				// do not wrap Transfer SDK exceptions
				throw;
			}
			catch (ApiException ex)
			{
				if (ex != null)
				{
					// The Refit exception's response body is appended to the message, and the
					// exception is kept as the inner exception.
					throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException,
						new object[] { "Error content: " + ex.Content }), ex);
				}

				throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException, Array.Empty<object>()));
			}
			catch (Exception ex)
			{
				// Any other failure, including cancellation, becomes BackendServiceException with
				// the original as the inner exception.
				throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException, Array.Empty<object>()), ex);
			}
		}

		private static void ValidateResponseErrors(IApiResponse response)
		{
			// in theory, these should never throw exception as all errors should be already handled by methods that invoke this method beforehand
			if (response == null)
			{
				throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException, Array.Empty<object>()));
			}

			// Refit hands an exception thrown by the handlers back inside the response; Transfer SDK
			// exceptions (status codes, unauthorized, credentials) pass through unwrapped.
			if (response.Error?.InnerException is TransferSdkException transferSdkException)
			{
				// Rethrown as the same object, so callers can still catch the specific
				// TransferSdkException type.
				throw transferSdkException;
			}

			if (response.Error != null)
			{
				// Any other stored error is wrapped. Its body is appended only when it is an
				// ApiException; otherwise the message ends with an empty body.
				throw new BackendServiceException(ResourceExtensions.FormatArgs(Resources.TransferServiceCommunicationException,
					new object[] { "Error content: " + (response.Error as ApiException)?.Content }), response.Error);
			}
		}
	}
}
