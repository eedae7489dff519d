namespace CallaRo.Interfaces
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using CallaRo.Interfaces.Options;
	using CallaRo.Interfaces.Paths;
	using CallaRo.Interfaces.ProgressReporting;

	/// <summary>
	/// Transfers data of a job registered with the transfer service; the fileshare side comes from the job.
	/// </summary>
	public interface ITransferJobClient
	{
		/// <summary>Uploads a local directory into the job's directory.</summary>
		Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, CancellationToken cancellationToken);

		/// <summary>Uploads a local directory into the job's directory.</summary>
		Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, UploadDirectoryOptions options, CancellationToken cancellationToken);

		/// <summary>Uploads a local directory into the job's directory.</summary>
		Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Uploads a local directory into the job's directory.</summary>
		Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, UploadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Uploads a list of files and directories into the job's directory.</summary>
		Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, CancellationToken cancellationToken);

		/// <summary>Uploads a list of files and directories into the job's directory.</summary>
		Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, UploadListOfItemsOptions options, CancellationToken cancellationToken);

		/// <summary>Uploads a list of files and directories into the job's directory.</summary>
		Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Uploads a list of files and directories into the job's directory.</summary>
		Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, UploadListOfItemsOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Downloads the job's directory into a local directory.</summary>
		Task<TransferJobResult> DownloadDirectoryAsync(Guid transferJobId, DirectoryPath destination, CancellationToken cancellationToken);

		/// <summary>Downloads the job's directory into a local directory.</summary>
		Task<TransferJobResult> DownloadDirectoryAsync(Guid transferJobId, DirectoryPath destination, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Downloads the job's directory into a local directory.</summary>
		Task<TransferJobResult> DownloadDirectoryAsync(Guid transferJobId, DirectoryPath destination, DownloadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);
	}

	/// <summary>
	/// Transfers data between full local and fileshare paths.
	/// </summary>
	public interface ITransferFullPathClient
	{
		/// <summary>Uploads a local file into a fileshare directory.</summary>
		Task<TransferJobResult> UploadFileAsync(Guid transferJobId, FilePath source, DirectoryPath destination, UploadFileOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Uploads a local directory into a fileshare directory.</summary>
		Task<TransferJobResult> UploadDirectoryAsync(Guid transferJobId, DirectoryPath source, DirectoryPath destination, UploadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Uploads a list of files and directories into a fileshare directory.</summary>
		Task<TransferJobResult> UploadItemsAsync(Guid transferJobId, IAsyncEnumerable<TransferEntity> sources, DirectoryPath destination, UploadListOfItemsOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Downloads a fileshare file into a local directory.</summary>
		Task<TransferJobResult> DownloadFileAsync(Guid transferJobId, FilePath source, DirectoryPath destination, DownloadFileOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Downloads a fileshare directory into a local directory.</summary>
		Task<TransferJobResult> DownloadDirectoryAsync(Guid transferJobId, DirectoryPath source, DirectoryPath destination, DownloadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);

		/// <summary>Copies data from a cloud location into a fileshare directory.</summary>
		Task<TransferJobResult> CloudUploadAsync(Guid transferJobId, CloudLocation source, DirectoryPath destination, CloudUploadOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);
	}

	/// <summary>
	/// Checks the connection to the fileshare.
	/// </summary>
	public interface ITransferDiagnosticClient
	{
		/// <summary>Uploads generated test data to the fileshare host and measures the throughput.</summary>
		Task<DiagnosticJobResult> RunThroughputCheckUploadAsync(Guid diagnosticJobId, FileshareHost destinationFileShare, ThroughputCheckUploadDirectoryOptions options, ITransferProgressHandler transferProgressHandler, CancellationToken cancellationToken);
	}
}
