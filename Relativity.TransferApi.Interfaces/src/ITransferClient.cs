namespace Relativity.TransferApi.Interfaces
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading;
	using System.Threading.Tasks;
	using Relativity.DataTransfer.Nodes;
	using Relativity.TransferApi.Interfaces.Dto;
	using Relativity.TransferApi.Interfaces.Journal;
	using Relativity.TransferApi.Interfaces.Policies;

	/// <summary>
	/// Provides methods to transfer files and directories to a SharePoint or Azure storage.
	/// </summary>
	[SuppressMessage("Analysis", "CA1716", Justification = "'Interface' is valid.")]
	public interface ITransferClient
	{
		/// <summary>
		/// Uploads local directory to SharePoint or Azure storage, preserving folder structure.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="source">
		/// Source directory.
		/// </param>
		/// <param name="destination">
		/// Destination directory.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Destination directory is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been canceled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> UploadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, CancellationToken cancellationToken);

		/// <summary>
		/// Uploads local directory to SharePoint or Azure storage, preserving folder structure.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="source">
		/// Source directory.
		/// </param>
		/// <param name="destination">
		/// Destination directory.
		/// </param>
		/// <param name="transferOptions">
		/// Options that affect behavior of the transfer.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Destination directory is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been canceled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> UploadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, TransferOptions transferOptions, CancellationToken cancellationToken);

		/// <summary>
		/// Uploads local file to SharePoint or Azure storage.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="source">
		/// Source file.
		/// </param>
		/// <param name="destination">
		/// Destination file.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Source or destination file is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been canceled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> UploadFileAsync(Guid correlationId, IFile source, IFile destination, CancellationToken cancellationToken);

		/// <summary>
		/// Uploads local file to SharePoint or Azure storage.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="source">
		/// Source file.
		/// </param>
		/// <param name="destination">
		/// Destination file.
		/// </param>
		/// <param name="transferOptions">
		/// Options that affect behavior of the transfer.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Source or destination file is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been canceled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> UploadFileAsync(Guid correlationId, IFile source, IFile destination, TransferOptions transferOptions, CancellationToken cancellationToken);

		/// <summary>
		/// Downloads file from SharePoint or Azure storage to local path.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="source">
		/// Source file.
		/// </param>
		/// <param name="destination">
		/// Destination file.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Source or destination file is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been canceled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> DownloadFileAsync(Guid correlationId, IFile source, IFile destination, CancellationToken cancellationToken);

		/// <summary>
		/// Downloads file from SharePoint or Azure storage to local path.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="source">
		/// Source file.
		/// </param>
		/// <param name="destination">
		/// Destination file.
		/// </param>
		/// <param name="transferOptions">
		/// Options that affect behavior of the transfer.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Source or destination file is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been canceled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> DownloadFileAsync(Guid correlationId, IFile source, IFile destination, TransferOptions transferOptions, CancellationToken cancellationToken);

		/// <summary>
		/// Downloads directory from SharePoint or Azure storage to local machine, preserving folder structure.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="source">
		/// Source directory.
		/// </param>
		/// <param name="destination">
		/// Destination directory.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Source directory is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been canceled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> DownloadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, CancellationToken cancellationToken);

		/// <summary>
		/// Downloads directory from SharePoint or Azure storage to local machine, preserving folder structure.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="source">
		/// Source directory.
		/// </param>
		/// <param name="destination">
		/// Destination directory.
		/// </param>
		/// <param name="transferOptions">
		/// Options that affect behavior of the transfer.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Source directory is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been canceled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> DownloadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, TransferOptions transferOptions, CancellationToken cancellationToken);

		/// <summary>
		/// Uploads a collection of items to Azure storage.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="transferItems">
		/// Items to upload.
		/// </param>
		/// <param name="destinationRoot">
		/// Destination directory.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Destination directory is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been cancelled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> UploadItemsAsync(Guid correlationId, System.Collections.Generic.IAsyncEnumerable<TransferItem> transferItems, IDirectory destinationRoot, CancellationToken cancellationToken);

		/// <summary>
		/// Uploads a collections of items to Azure storage, preserving folder structure if needed.
		/// </summary>
		/// <param name="correlationId">
		/// Id of the command that will be used for logging and telemetry purposes.
		/// </param>
		/// <param name="transferItems">
		/// Items to upload.
		/// </param>
		/// <param name="destinationRoot">
		/// Destination directory.
		/// </param>
		/// <param name="transferOptions">
		/// Options that affect behavior of the transfer.
		/// </param>
		/// <param name="cancellationToken">
		/// Cancellation token.
		/// </param>
		/// <returns>
		/// <see cref="TransferResult"/>.
		/// </returns>
		/// <exception cref="NotSupportedException">
		/// Destination directory is not supported.
		/// </exception>
		/// <exception cref="OperationCanceledException">
		/// Operation has been cancelled via cancellation token.
		/// </exception>
		/// <exception cref="TapiClientException">
		/// Any exceptions thrown during operation will be rethrown as <see cref="TapiClientException"/>.
		/// </exception>
		Task<TransferResult> UploadItemsAsync(Guid correlationId, System.Collections.Generic.IAsyncEnumerable<TransferItem> transferItems, IDirectory destinationRoot, TransferOptions transferOptions, CancellationToken cancellationToken);
	}
}
