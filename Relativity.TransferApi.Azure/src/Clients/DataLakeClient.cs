/*
 * Exposes upload and download operations that check their arguments and pass the work to a
 * transfer facade. Each operation has two overloads. The short one builds DataLakeTransferOptions
 * defaults and forwards to the full one. The full one rejects null arguments, validates the
 * options for the transfer direction, and for uploads also checks the shape of the source. It then
 * awaits the facade with the same arguments and returns its TransferResult unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Clients;
using Relativity.TransferApi.Azure.Properties;
using Relativity.TransferApi.Azure.Transfers.Blob;
using Relativity.TransferApi.Azure.Transfers.DataLake;
using Relativity.TransferApi.Azure.Validators;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Validators;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;

namespace Relativity.TransferApi.Azure.Clients
{
	/// <summary>
	/// Transfer client that uses Azure DataLake SDK to transfer data between Azure DataLake storage and local storage.
	/// </summary>
	public sealed class DataLakeClient : ITransferClient
	{
		/// <summary>
		/// Does the actual transfers; every public operation ends in exactly one call to this
		/// facade.
		/// </summary>
		private readonly ITransferFacade _transferFacade;
		/// <summary>
		/// Checks options against the direction before any facade call, so invalid options fail
		/// before a transfer starts.
		/// </summary>
		private readonly ITransferOptionsValidator _transferOptionsValidator;

		/// <summary>
		/// Builds the facade and validator from the client configuration; the logger is used only
		/// by the validator here.
		/// </summary>
		internal DataLakeClient(AzureClientConfiguration azureClientConfiguration, ILogger logger) : this(
			new DataLakeTransferFacade(azureClientConfiguration),
			new AzureTransferOptionsValidator(CrossPlatform.Instance, logger))
		{
		}

		/// <summary>
		/// Takes both collaborators from outside, so they can be replaced without building a
		/// configuration.
		/// </summary>
		internal DataLakeClient(ITransferFacade transferFacade, ITransferOptionsValidator transferOptionsValidator)
		{
			_transferFacade = transferFacade;
			_transferOptionsValidator = transferOptionsValidator;
		}

		/// <inheritdoc cref="ITransferClient.UploadDirectoryAsync(System.Guid, Relativity.DataTransfer.Nodes.IDirectory,Relativity.DataTransfer.Nodes.IDirectory,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> UploadDirectoryAsync(
			Guid correlationId,
			IDirectory source,
			IDirectory destination,
			CancellationToken cancellationToken)
		{
			// Directory transfers and item uploads get directory defaults; single-file and
			// multi-file operations get file defaults.
			TransferOptions transferOptions = DataLakeTransferOptions.CreateDirectoryDefault();
			return await UploadDirectoryAsync(correlationId, source, destination, transferOptions, cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.UploadDirectoryAsync(System.Guid,Relativity.DataTransfer.Nodes.IDirectory,Relativity.DataTransfer.Nodes.IDirectory,Relativity.TransferApi.Interfaces.TransferOptions,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> UploadDirectoryAsync(
			Guid correlationId,
			IDirectory source,
			IDirectory destination,
			TransferOptions transferOptions,
			CancellationToken cancellationToken)
		{
			// Null checks run first, in argument order, so the option validator and the source
			// checks never see null; the first null found names its argument.
			ValidateNotNull(
				Tuple.Create<object, string>(source, nameof(source)),
				Tuple.Create<object, string>(destination, nameof(destination)),
				Tuple.Create<object, string>(transferOptions, nameof(transferOptions)));
			// Direction matters: the same options object is validated as Upload here and as
			// Download in the download overloads.
			_transferOptionsValidator.Validate(transferOptions, TransferDirection.Upload);
			// Uploads verify that the source node is a directory; download overloads skip any
			// source-shape check.
			ValidateDirectoryUpload(source);

			return await _transferFacade.UploadDirectoryAsync(
					correlationId,
					source,
					destination,
					transferOptions,
					cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.UploadFileAsync(System.Guid,Relativity.DataTransfer.Nodes.IFile,Relativity.DataTransfer.Nodes.IFile,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> UploadFileAsync(
			Guid correlationId,
			IFile source,
			IFile destination,
			CancellationToken cancellationToken)
		{
			// Uses file defaults, in line with the file-based upload below.
			TransferOptions transferOptions = DataLakeTransferOptions.CreateFileDefault();
			return await UploadFileAsync(correlationId, source, destination, transferOptions, cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.UploadFileAsync(System.Guid,Relativity.DataTransfer.Nodes.IFile,Relativity.DataTransfer.Nodes.IFile,Relativity.TransferApi.Interfaces.TransferOptions,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> UploadFileAsync(
			Guid correlationId,
			IFile source,
			IFile destination,
			TransferOptions transferOptions,
			CancellationToken cancellationToken)
		{
			// Same validation order as the directory upload: null checks, then option validation,
			// then a file-specific source check.
			ValidateNotNull(
				Tuple.Create<object, string>(source, nameof(source)),
				Tuple.Create<object, string>(destination, nameof(destination)),
				Tuple.Create<object, string>(transferOptions, nameof(transferOptions)));
			_transferOptionsValidator.Validate(transferOptions, TransferDirection.Upload);
			// Requires the source to be a file before the facade is called.
			ValidateFileUpload(source);

			return await _transferFacade.UploadFileAsync(
					correlationId,
					source,
					destination,
					transferOptions,
					cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.UploadFilesAsync(System.Guid,System.Collections.Generic.IEnumerable{Relativity.DataTransfer.Nodes.IFile},Relativity.DataTransfer.Nodes.IDirectory,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> UploadFilesAsync(
			Guid correlationId,
			IEnumerable<IFile> source,
			IDirectory destination,
			CancellationToken cancellationToken)
		{
			// Multi-file uploads share the file defaults with single-file operations.
			TransferOptions transferOptions = DataLakeTransferOptions.CreateFileDefault();
			return await UploadFilesAsync(correlationId, source, destination, transferOptions, cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.UploadFilesAsync(System.Guid,System.Collections.Generic.IEnumerable{Relativity.DataTransfer.Nodes.IFile},Relativity.DataTransfer.Nodes.IDirectory,Relativity.TransferApi.Interfaces.TransferOptions,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> UploadFilesAsync(
			Guid correlationId,
			IEnumerable<IFile> source,
			IDirectory destination,
			TransferOptions transferOptions,
			CancellationToken cancellationToken)
		{
			ValidateNotNull(
				Tuple.Create<object, string>(source, nameof(source)),
				Tuple.Create<object, string>(destination, nameof(destination)),
				Tuple.Create<object, string>(transferOptions, nameof(transferOptions)));
			_transferOptionsValidator.Validate(transferOptions, TransferDirection.Upload);
			// Multi-file uploads add two rules beyond the option validator: all files must share
			// one parent, and only the default exclusion policy is allowed.
			ValidateFilesUpload(source, transferOptions);

			return await _transferFacade.UploadFilesAsync(
					correlationId,
					source,
					destination,
					transferOptions,
					cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.DownloadDirectoryAsync(System.Guid,Relativity.DataTransfer.Nodes.IDirectory,Relativity.DataTransfer.Nodes.IDirectory,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> DownloadDirectoryAsync(
			Guid correlationId,
			IDirectory source,
			IDirectory destination,
			CancellationToken cancellationToken)
		{
			// Directory defaults, matching the directory upload overload.
			TransferOptions transferOptions = DataLakeTransferOptions.CreateDirectoryDefault();
			return await DownloadDirectoryAsync(correlationId, source, destination, transferOptions, cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.DownloadDirectoryAsync(System.Guid,Relativity.DataTransfer.Nodes.IDirectory,Relativity.DataTransfer.Nodes.IDirectory,Relativity.TransferApi.Interfaces.TransferOptions,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> DownloadDirectoryAsync(
			Guid correlationId,
			IDirectory source,
			IDirectory destination,
			TransferOptions transferOptions,
			CancellationToken cancellationToken)
		{
			ValidateNotNull(
				Tuple.Create<object, string>(source, nameof(source)),
				Tuple.Create<object, string>(destination, nameof(destination)),
				Tuple.Create<object, string>(transferOptions, nameof(transferOptions)));
			// Downloads end after option validation; any checks on source or destination are left
			// to the facade.
			_transferOptionsValidator.Validate(transferOptions, TransferDirection.Download);

			return await _transferFacade.DownloadDirectoryAsync(
					correlationId,
					source,
					destination,
					transferOptions,
					cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.UploadItemsAsync(System.Guid,System.Collections.Generic.IAsyncEnumerable{Relativity.TransferApi.Interfaces.Dto.TransferItem},Relativity.DataTransfer.Nodes.IDirectory,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> UploadItemsAsync(
			Guid correlationId,
			IAsyncEnumerable<TransferItem> transferItems,
			IDirectory destinationRoot,
			CancellationToken cancellationToken)
		{
			// Item uploads use directory defaults, because the destination is a root directory.
			TransferOptions transferOptions = DataLakeTransferOptions.CreateDirectoryDefault();
			return await UploadItemsAsync(
					correlationId,
					transferItems,
					destinationRoot,
					transferOptions,
					cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.UploadItemsAsync(System.Guid,System.Collections.Generic.IAsyncEnumerable{Relativity.TransferApi.Interfaces.Dto.TransferItem},Relativity.DataTransfer.Nodes.IDirectory,Relativity.TransferApi.Interfaces.TransferOptions,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> UploadItemsAsync(
			Guid correlationId,
			IAsyncEnumerable<TransferItem> transferItems,
			IDirectory destinationRoot,
			TransferOptions transferOptions,
			CancellationToken cancellationToken)
		{
			// Checks the sequence reference for null but does not enumerate it, so empty or
			// invalid items surface only when the facade reads them.
			ValidateNotNull(
				Tuple.Create<object, string>(transferItems, nameof(transferItems)),
				Tuple.Create<object, string>(destinationRoot, nameof(destinationRoot)),
				Tuple.Create<object, string>(transferOptions, nameof(transferOptions)));
			// No per-item or destination-shape check is made here; the items go to the facade
			// after option validation.
			_transferOptionsValidator.Validate(transferOptions, TransferDirection.Upload);

			return await _transferFacade.UploadItemsAsync(
					correlationId,
					transferItems,
					destinationRoot,
					transferOptions,
					cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.DownloadFileAsync(System.Guid,Relativity.DataTransfer.Nodes.IFile,Relativity.DataTransfer.Nodes.IFile,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> DownloadFileAsync(
			Guid correlationId,
			IFile source,
			IFile destination,
			CancellationToken cancellationToken)
		{
			// File defaults, matching the file upload overload.
			TransferOptions transferOptions = DataLakeTransferOptions.CreateFileDefault();
			return await DownloadFileAsync(correlationId, source, destination, transferOptions, cancellationToken)
				.ConfigureAwait(false);
		}

		/// <inheritdoc cref="ITransferClient.DownloadFileAsync(System.Guid,Relativity.DataTransfer.Nodes.IFile,Relativity.DataTransfer.Nodes.IFile,Relativity.TransferApi.Interfaces.TransferOptions,System.Threading.CancellationToken)"/>
		public async Task<TransferResult> DownloadFileAsync(
			Guid correlationId,
			IFile source,
			IFile destination,
			TransferOptions transferOptions,
			CancellationToken cancellationToken)
		{
			ValidateNotNull(
				Tuple.Create<object, string>(source, nameof(source)),
				Tuple.Create<object, string>(destination, nameof(destination)),
				Tuple.Create<object, string>(transferOptions, nameof(transferOptions)));
			// Validated as a download; no file-shape check is applied to the source here, unlike
			// UploadFileAsync.
			_transferOptionsValidator.Validate(transferOptions, TransferDirection.Download);

			return await _transferFacade.DownloadFileAsync(
					correlationId,
					source,
					destination,
					transferOptions,
					cancellationToken)
				.ConfigureAwait(false);
		}

		private static void ValidateDirectoryUpload(IDirectory source)
		{
			Assertions.RequireDirectory(source, nameof(source));
		}

		private static void ValidateFileUpload(IFile source)
		{
			Assertions.RequireFile(source, nameof(source));
		}

		/// <summary>
		/// Takes value and name pairs so one call checks several arguments; for example, a null
		/// destination with a non-null source fails on the second pair, reporting "destination".
		/// </summary>
		private static void ValidateNotNull(params Tuple<object, string>[] tuples)
		{
			foreach (Tuple<object, string> tuple in tuples)
			{
				(object value, string argumentName) = tuple;
				// Each pair is split by tuple deconstruction into the value and the name reported
				// on failure.
				Assertions.RequireNonNull(value, argumentName);
			}
		}

		private static void ValidateFilesUpload(IEnumerable<IFile> source, TransferOptions transferOptions)
		{
			// Checked before the policy test, so a set of files from several parents fails here
			// even if the policy is also non-default.
			Assertions.RequireAllFromSameParent(source);

			// Any options whose IsDefaultExclusionPolicy is false are rejected with
			// NotSupportedException, even if the option validator accepted them.
			if (!transferOptions.IsDefaultExclusionPolicy)
			{
				throw new NotSupportedException(Resources.CustomExclusionPolicyNotSupported);
			}
		}
	}
}
