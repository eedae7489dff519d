using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	/// <summary>
	/// Runs each kind of transfer of a client, once the client has checked its arguments.
	/// </summary>
	internal interface ITransferFacade
	{
		/// <summary>
		/// correlationId comes from the caller on every method.
		/// </summary>
		Task<TransferResult> UploadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, TransferOptions transferOptions, CancellationToken cancellationToken);

		Task<TransferResult> UploadFileAsync(Guid correlationId, IFile source, IFile destination, TransferOptions transferOptions, CancellationToken cancellationToken);

		/// <summary>
		/// Many files go into one destination directory.
		/// </summary>
		Task<TransferResult> UploadFilesAsync(Guid correlationId, IEnumerable<IFile> source, IDirectory destination, TransferOptions transferOptions, CancellationToken cancellationToken);

		/// <summary>
		/// Items arrive as an async stream, so the full list need not exist before the upload
		/// starts.
		/// </summary>
		Task<TransferResult> UploadItemsAsync(Guid correlationId, IAsyncEnumerable<TransferItem> transferItems, IDirectory destinationRoot, TransferOptions transferOptions, CancellationToken cancellationToken);

		/// <summary>
		/// Downloads come only as one directory or one file; there is no multi-file or item
		/// download.
		/// </summary>
		Task<TransferResult> DownloadDirectoryAsync(Guid correlationId, IDirectory source, IDirectory destination, TransferOptions transferOptions, CancellationToken cancellationToken);

		Task<TransferResult> DownloadFileAsync(Guid correlationId, IFile source, IFile destination, TransferOptions transferOptions, CancellationToken cancellationToken);
	}
}
