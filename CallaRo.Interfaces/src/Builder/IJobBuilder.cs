namespace CallaRo.Interfaces.Builder
{
	using System;
	using System.Threading.Tasks;
	using CallaRo.Interfaces.Paths;

	/// <summary>
	/// Registers a new transfer job with the transfer service.
	/// </summary>
	public interface IJobBuilder
	{
		/// <summary>Registers a job that downloads one file from the fileshare.</summary>
		/// <param name="jobId">The id of the new job.</param>
		/// <param name="sourcePath">The file on the fileshare.</param>
		/// <returns>A task.</returns>
		Task CreateDownloadFileJobAsync(Guid jobId, FilePath sourcePath);

		/// <summary>Registers a job that downloads a directory from the fileshare.</summary>
		/// <param name="jobId">The id of the new job.</param>
		/// <param name="sourcePath">The directory on the fileshare.</param>
		/// <returns>A task.</returns>
		Task CreateDownloadDirectoryJobAsync(Guid jobId, DirectoryPath sourcePath);

		/// <summary>Registers a job that uploads into a directory of the fileshare.</summary>
		/// <param name="jobId">The id of the new job.</param>
		/// <param name="destinationPath">The directory on the fileshare.</param>
		/// <returns>A task.</returns>
		Task CreateUploadDirectoryJobAsync(Guid jobId, DirectoryPath destinationPath);
	}

	/// <summary>
	/// Registers a new transfer job with the path and tags of an existing one.
	/// </summary>
	public interface IExistingJobBasedBuilder
	{
		/// <summary>Registers a download job like the existing one.</summary>
		/// <param name="newJobId">The id of the new job.</param>
		/// <returns>A task.</returns>
		Task CreateDownloadJobAsync(Guid newJobId);

		/// <summary>Registers an upload job into the existing job's directory.</summary>
		/// <param name="newJobId">The id of the new job.</param>
		/// <returns>A task.</returns>
		Task CreateUploadJobAsync(Guid newJobId);
	}
}
