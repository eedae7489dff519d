namespace CallaRo.Interfaces.Options
{
	using CallaRo.Interfaces.Options.Policies;

	/// <summary>
	/// Represents the set of options that can be set when downloading a directory.
	/// </summary>
	public class DownloadDirectoryOptions : DownloadOptionBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadDirectoryOptions"/> class.
		/// </summary>
		public DownloadDirectoryOptions()
		{
			// The base constructor has already set the retry and overwrite defaults. By default
			// the root directory and empty directories are transferred, and no file is excluded.
			this.SkipTopLevelDirectory = false;
			this.ExclusionPolicy = new NoFileExclusionPolicy();
			this.SkipTransferringEmptyDirectories = false;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the job should skip transferring the directory itself (the root directory) and only process the subfolders.
		/// </summary>
		public bool SkipTopLevelDirectory { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the job should skip transferring empty directories.
		/// </summary>
		public bool SkipTransferringEmptyDirectories { get; set; }

		/// <summary>
		/// Gets or sets the policy used to exclude files.
		/// </summary>
		public IFileExclusionPolicy ExclusionPolicy { get; set; }
	}
}
