/*
 * Creates an empty directory for a transfer reference. It fetches the current storage credentials,
 * URL-encodes the reference's absolute path, and calls the IDataLakeClient overload that matches
 * the credential kind. Storage request failures are converted by the exception adapter, which also
 * receives the raw path and a hash of the credentials used.
 */
using Azure.Storage;
using Relativity.TransferApi.Azure.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Authentication;
using Relativity.TransferApi.Azure.Interfaces.Cloud.DataLake;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Adapters;
using Relativity.TransferApi.Interfaces.Utility.Adapters;
using System;
using System.Threading;
using System.Threading.Tasks;
using RequestFailedException = Azure.RequestFailedException;

namespace Relativity.TransferApi.Azure.Cloud.DataLake
{
	internal class DataLakeEmptyDirectoryCreator : IEmptyDirectoryCreator
	{
		private readonly IAuthenticationService _authenticationService;
		private readonly IDataLakeClient _dataLakeClient;
		private readonly IExceptionAdapter<RequestFailedException> _exceptionAdapter;
		private readonly IAuthenticationTokenHashConverter _authenticationTokenHashConverter;
		private readonly IUrlPathEncoder _urlPathEncoder;

		public DataLakeEmptyDirectoryCreator(IAuthenticationService authenticationService,
			IExceptionAdapter<RequestFailedException> exceptionAdapter, IDataLakeClient dataLakeClient,
			IAuthenticationTokenHashConverter authenticationTokenHashConverter,
			IUrlPathEncoder urlPathEncoder)
		{
			_authenticationService = authenticationService;
			_exceptionAdapter = exceptionAdapter;
			_dataLakeClient = dataLakeClient;
			_authenticationTokenHashConverter = authenticationTokenHashConverter;
			_urlPathEncoder = urlPathEncoder;
		}

		public async Task CreateAsync(IReadOnlyReference transferReference, CancellationToken token)
		{
			// Declared outside the try so the catch can hash it; if GetCredentialsAsync itself
			// throws RequestFailedException, null is what gets converted.
			TapiStorageCredentials credentials = null;

			try
			{
				credentials = await _authenticationService.GetCredentialsAsync(token).ConfigureAwait(false);
				var path = _urlPathEncoder.UrlEncode(transferReference.AbsolutePath);
				// Flags are checked in order SAS, token, anonymous, shared key, and the first one
				// set wins; if none is set, nothing is created and no error is raised.
				if (credentials.IsSAS)
				{
					await _dataLakeClient.CreateAsync(path, credentials.SASToken, token).ConfigureAwait(false);
				}
				else if (credentials.IsToken)
				{
					// The SDK path client takes an Azure.Core token credential, so the stored
					// credential is wrapped first.
					var customToken = new LegacyTokenCredential(credentials.TokenCredential);

					await _dataLakeClient.CreateAsync(path, customToken, token).ConfigureAwait(false);
				}
				else if (credentials.IsAnonymous)
				{
					// An empty SAS string makes the client build a path client with no credential
					// at all.
					await _dataLakeClient.CreateAsync(path, string.Empty, token).ConfigureAwait(false);
				}
				else if (credentials.IsSharedKey)
				{
					// Rebuilds the SDK shared-key credential from the account name and the key
					// exported as base64.
					var sharedKey = new StorageSharedKeyCredential(credentials.AccountName,
						credentials.ExportBase64EncodedKey());

					await _dataLakeClient.CreateAsync(path, sharedKey, token).ConfigureAwait(false);
				}
			}
			catch (RequestFailedException ex)
			{
				// Only RequestFailedException is adapted here; every other exception leaves
				// unchanged.
				throw _exceptionAdapter.Adapt(ex, transferReference.AbsolutePath,
					_authenticationTokenHashConverter.Convert(credentials));
			}
		}
	}
}
