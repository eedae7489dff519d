using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Core.Pipeline;
using Azure.Storage;
using Azure.Storage.Files.DataLake;
using Azure.Storage.Files.DataLake.Models;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Cloud.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;
using Relativity.TransferApi.Azure.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Nodes;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;

namespace Relativity.TransferApi.Azure.Enumeration
{
	/// <summary>
	/// Read directories and files from an ADLS Gen2 file system.
	/// </summary>
	internal sealed class DataLakeFileSystem : IRemoteFileSystem
	{
		/// <summary>
		/// Each listing returns only direct children of the directory, not the whole subtree.
		/// </summary>
		private const bool _RECURSIVE = false;

		/// <summary>
		/// Options are built once, on first use, and shared by every client this instance creates.
		/// </summary>
		private readonly Lazy<DataLakeClientOptions> _dataLakeClientOptions;
		private readonly IHttpPipelineProvider _httpPipelineProvider;
		private readonly IAsyncPolicy _retryPolicy;
		private readonly IPathItemAdapter _pathItemAdapter;
		private readonly IAuthenticationService _authenticationService;

		/// <summary>
		/// Configures the <see cref="DataLakeFileSystem"/>.
		/// </summary>
		/// <param name="authenticationService">Authentication service.</param>
		/// <param name="pathItemAdapter">Path item adapter.</param>
		/// <param name="httpPipelineProvider">Http pipeline provider.</param>
		/// <param name="retryPolicy">Operation retry policy.</param>
		public DataLakeFileSystem(
			IAuthenticationService authenticationService,
			IPathItemAdapter pathItemAdapter,
			IHttpPipelineProvider httpPipelineProvider,
			IAsyncPolicy retryPolicy)
		{
			this._authenticationService = authenticationService;
			this._pathItemAdapter = pathItemAdapter;
			this._httpPipelineProvider = httpPipelineProvider;
			this._retryPolicy = retryPolicy;
			this._dataLakeClientOptions = new Lazy<DataLakeClientOptions>(this.GetDataLakeOptions);
		}

		/// <inheritdoc />
		public async IAsyncEnumerable<INode> GetAsyncEnumerator(INode nodeToEnumerate,
			[EnumeratorCancellation] CancellationToken cancellationToken)
		{
			if (nodeToEnumerate.IsFile())
			{
				// A file node yields exactly one node, built from the file's properties rather
				// than from a directory listing.
				yield return await this.EnumerateFileAsync(
						this.GetDataLakeFileSystemClientAsync,
						nodeToEnumerate,
						cancellationToken)
					.ConfigureAwait(false);
				yield break;
			}

			await foreach (INode node in this.EnumerateDirectoryAsync(nodeToEnumerate, cancellationToken))
			{
				yield return node;
			}
		}

		/// <summary>
		/// Lazily enumerate the directory as files and folders are discovered.
		/// </summary>
		/// <param name="nodeToEnumerate">Node to enumerate.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <returns>Discovered nodes.</returns>
		private async IAsyncEnumerable<INode> EnumerateDirectoryAsync(INode nodeToEnumerate,
			[EnumeratorCancellation] CancellationToken cancellationToken)
		{
			string continuationToken = null;
			do
			{
				ThrowIfCancellationRequested(cancellationToken);

				bool isRoot = true;
				// Each outer pass restarts paging from the last saved continuation token; the loop
				// ends only when a pass finishes with a null token.
				await foreach (Page<PathItem> page in this.EnumerateInPagesAsync(
					this.GetDataLakeFileSystemClientAsync,
					nodeToEnumerate,
					continuationToken,
					cancellationToken))
				{
					// Any page holding items keeps the directory from being reported as itself.
					foreach (var item in page.Values)
					{
						isRoot = false;
						ThrowIfCancellationRequested(cancellationToken);
						yield return this._pathItemAdapter.Adapt(item, nodeToEnumerate);
					}

					continuationToken = page.ContinuationToken; // set the continuation token.
				}

				// add root path when no page holds items.
				if (continuationToken == null && isRoot)
				{
					// An empty directory still yields one node for itself, so the caller sees it
					// exists. A cast that fails passes null to AdaptSelf.
					yield return this._pathItemAdapter.AdaptSelf(nodeToEnumerate as IDirectory, true);
				}
			}
			while (continuationToken != null);
		}

		private async Task<INode> EnumerateFileAsync(
			Func<Uri, string, CancellationToken, Task<DataLakeFileSystemClient>> dataLakeFileSystemClientCreator,
			INode nodeToEnumerate,
			CancellationToken cancellationToken)
		{
			var path = RelativePathParser.FormatUriPath(nodeToEnumerate.AbsolutePath);
			var storageUri = new Uri(nodeToEnumerate.Context.FilesharePath);
			var containerName = nodeToEnumerate.Context.FileshareName;
			// If every attempt fails, the last exception is rethrown to the caller.
			return (await this._retryPolicy.ExecuteAsync(
					async () =>
					{
						// Credentials are fetched again on each attempt, so a retry can pick up
						// refreshed credentials.
						DataLakeFileSystemClient dataLakeFileSystemClient = await dataLakeFileSystemClientCreator(storageUri, containerName,
							cancellationToken).ConfigureAwait(false);

						DataLakeFileClient dataLakeFileClient = dataLakeFileSystemClient.GetFileClient(path);
						// since we do not expose client level, need to re-adapt/change node name to respect folder pointed in FileshareName value
						return this._pathItemAdapter.Adapt(
							dataLakeFileClient.Name,
							nodeToEnumerate.Parent,
							await dataLakeFileClient
								.GetPropertiesAsync(cancellationToken: cancellationToken)
								.ConfigureAwait(false));
					})
				.ConfigureAwait(false));
		}

		private async IAsyncEnumerable<Page<PathItem>> EnumerateInPagesAsync(
			Func<Uri, string, CancellationToken, Task<DataLakeFileSystemClient>> dataLakeFileSystemClientCreator,
			INode nodeToEnumerate,
			string continuationToken,
			[EnumeratorCancellation] CancellationToken cancellationToken)
		{
			var path = RelativePathParser.FormatUriPath(nodeToEnumerate.AbsolutePath);
			var storageUri = new Uri(nodeToEnumerate.Context.FilesharePath);
			var containerName = nodeToEnumerate.Context.FileshareName;
			var pages = new List<Page<PathItem>>();
			// All pages of one pass are collected inside the retry before any is yielded, so a
			// retried attempt cannot hand the caller duplicate items from a partly read listing.
			await this._retryPolicy.ExecuteAsync(async () =>
			{
				DataLakeFileSystemClient dataLakeFileSystemClient = await dataLakeFileSystemClientCreator(storageUri, containerName, cancellationToken).ConfigureAwait(false);
				await foreach (Page<PathItem> page in dataLakeFileSystemClient
					.GetPathsAsync(path, _RECURSIVE, false, cancellationToken)
					.AsPages(continuationToken, 500)
					.Buffer(500)
					.WithCancellation(cancellationToken))
				{
					// The captured token advances as pages arrive, so a retry resumes after the
					// last page read rather than from the start.
					continuationToken = page.ContinuationToken; // set the continuation token.
					pages.Add(page);
				}
			}).ConfigureAwait(false);
			foreach (Page<PathItem> page in pages)
			{
				yield return page;
			}
		}

		/// <summary>
		/// Throws OperationCanceledException with the resource message instead of the token's own
		/// exception.
		/// </summary>
		private static void ThrowIfCancellationRequested(CancellationToken cancellationToken)
		{
			// does not guarantee empty enumerator if cancellation token is set
			if (cancellationToken.IsCancellationRequested)
			{
				throw new OperationCanceledException(
					string.Format(Resources.EnumerationAborted, nameof(DataLakeFileSystem)));
			}
		}

		private DataLakeClientOptions GetDataLakeOptions()
		{
			// The service version is pinned so request and response shapes stay fixed as the
			// library changes.
			var options = new DataLakeClientOptions(DataLakeClientOptions.ServiceVersion.V2023_11_03)
			{
				Transport = new HttpClientTransport(this._httpPipelineProvider.GetHttpPipeline()),
				Retry =
				{
					MaxRetries = 9,
					Delay = TimeSpan.FromSeconds(2),
					MaxDelay = TimeSpan.FromMinutes(2),
					Mode = RetryMode.Exponential,
					NetworkTimeout = AzureConstants.ENHANCED_NETWORK_TIMEOUT
				}
			};
			return options;
		}

		private async Task<DataLakeFileSystemClient> GetDataLakeFileSystemClientAsync(Uri storageUri, string containerName, CancellationToken token)
		{
			TapiStorageCredentials credentials = await this._authenticationService.GetCredentialsAsync(token).ConfigureAwait(false);
			// A new service client is built on every call; only the options object is reused.
			return this.ChooseAuthenticationMethod(storageUri, credentials).GetFileSystemClient(containerName);
		}

		private DataLakeServiceClient ChooseAuthenticationMethod(Uri storageUri,
			TapiStorageCredentials credentials)
		{
			DataLakeServiceClient client;
			// The checks run in a fixed order, so the first matching credential kind wins if
			// several flags are set.
			if (credentials.IsSAS)
			{
				var sas = new UriWithSasToken(storageUri, credentials.SASToken);
				client = new DataLakeServiceClient(sas.ToUri(), this._dataLakeClientOptions.Value);
			}
			else if (credentials.IsToken)
			{
				var tokenCredential = new LegacyTokenCredential(credentials.TokenCredential);
				client = new DataLakeServiceClient(storageUri, tokenCredential, this._dataLakeClientOptions.Value);
			}
			else if (credentials.IsAnonymous)
			{
				// Pass an empty SAS Token to every indivual client ceated by the DataLakeServiceClient
				// This SAS token will be applied as a query parameter in the path of the HTTP request for each sub-
				// sequent request sent by the custom client pipeline for publicly readable file shares.
				var sas = new UriWithSasToken(storageUri, string.Empty);
				client = new DataLakeServiceClient(sas.ToUri(), this._dataLakeClientOptions.Value);
			}
			else if (credentials.IsSharedKey)
			{
				// The shared key is exported as base64, the form StorageSharedKeyCredential takes.
				var cred = new StorageSharedKeyCredential(credentials.AccountName, credentials.ExportBase64EncodedKey());
				client = new DataLakeServiceClient(storageUri, cred, this._dataLakeClientOptions.Value);
			}
			else
			{
				// Credentials matching none of the four kinds stop enumeration instead of falling
				// back to anonymous access.
				throw new AuthenticationException("Unknown authentication method for enumeration");
			}

			return client;
		}
	}
}
