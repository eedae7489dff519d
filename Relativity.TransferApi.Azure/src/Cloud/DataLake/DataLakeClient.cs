/*
 * Creates a directory at a Data Lake path if it does not already exist, with one overload for each
 * credential kind: token credential, storage shared key, or SAS string. Each overload builds a
 * DataLakePathClient from the same lazily built options and hands it to CreateEmptyDirectory. The
 * options pin the service version, send traffic through the HTTP pipeline supplied by the injected
 * provider, and use the enhanced network timeout. Because creation uses CreateIfNotExistsAsync,
 * calling it for a directory that already exists does not fail.
 */
using Azure.Storage;
using Azure.Storage.Files.DataLake;
using Azure.Storage.Files.DataLake.Models;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Azure.Interfaces.Cloud.HttpHandlers;
using System;
using System.Threading;
using System.Threading.Tasks;
using DataLakeToken = Azure.Core.TokenCredential;
using LegacyToken = Relativity.TransferApi.Azure.Cloud.DataLake.LegacyTokenCredential;

namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
	internal class DataLakeClient : IDataLakeClient
	{
		private readonly IHttpPipelineProvider _httpPipelineProvider;
		/// <summary>
		/// Built on the first Value access and then shared by every path client this instance
		/// creates, so the provider's pipeline is requested at most once per instance.
		/// </summary>
		private readonly Lazy<DataLakeClientOptions> _dataLakeClientOptions;

		public DataLakeClient(IHttpPipelineProvider httpPipelineProvider)
		{
			_httpPipelineProvider = httpPipelineProvider;
			_dataLakeClientOptions = new Lazy<DataLakeClientOptions>(GetDataLakeOptions);
		}

		public async Task CreateAsync(Uri absolutePath, LegacyToken tokenCredential, CancellationToken cancellationToken)
		{
			await CreateEmptyDirectory(GetPathClient(absolutePath, tokenCredential), cancellationToken).ConfigureAwait(false);
		}

		public async Task CreateAsync(Uri absolutePath, StorageSharedKeyCredential sharedKeyCredential, CancellationToken cancellationToken)
		{
			await CreateEmptyDirectory(new DataLakePathClient(absolutePath, sharedKeyCredential, _dataLakeClientOptions.Value), cancellationToken).ConfigureAwait(false);
		}

		public async Task CreateAsync(Uri absolutePath, string sasToken, CancellationToken cancellationToken)
		{
			// A null or empty SAS string gives a client with no credential, which is how the
			// anonymous case is served; any other string is wrapped as an AzureSasCredential.
			DataLakePathClient pathClient = string.IsNullOrEmpty(sasToken)
				? new DataLakePathClient(absolutePath, _dataLakeClientOptions.Value)
				: new DataLakePathClient(absolutePath, new global::Azure.AzureSasCredential(sasToken), _dataLakeClientOptions.Value);
			await CreateEmptyDirectory(pathClient, cancellationToken).ConfigureAwait(false);
		}

		private static async Task CreateEmptyDirectory(DataLakePathClient pathClient, CancellationToken token)
		{
			// Creates the path as a directory resource; null passes no extra creation options.
			await pathClient.CreateIfNotExistsAsync(PathResourceType.Directory, null, token).ConfigureAwait(false);
		}

		private DataLakePathClient GetPathClient(Uri absolutePath, DataLakeToken tokenCredential)
		{
			return new DataLakePathClient(absolutePath, tokenCredential, _dataLakeClientOptions.Value);
		}

		private DataLakeClientOptions GetDataLakeOptions()
		{
			DataLakeClientOptions options = new DataLakeClientOptions(DataLakeClientOptions.ServiceVersion.V2023_11_03)
			{
				Transport = new global::Azure.Core.Pipeline.HttpClientTransport(_httpPipelineProvider.GetHttpPipeline()),
			};
			// Only the retry policy's per-try network timeout is raised; the other retry settings
			// keep their defaults.
			options.Retry.NetworkTimeout = AzureConstants.ENHANCED_NETWORK_TIMEOUT;
			return options;
		}
	}
}
