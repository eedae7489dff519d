namespace CallaRo.Interfaces.Options
{
	using CallaRo.Interfaces.Options.Policies;

	/// <summary>
	/// Represents the set of options that can be set when uploading a list of files or directories to the remote file share.
	/// </summary>
	public class UploadListOfItemsOptions : UploadOptionsBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UploadListOfItemsOptions"/> class.
		/// </summary>
		public UploadListOfItemsOptions()
		{
			// Only the exclusion policy gets a default here. List uploads have no
			// top-level-directory or empty-directory switch.
			this.ExclusionPolicy = new NoFileExclusionPolicy();
		}

		/// <summary>
		/// Gets or sets the policy used to exclude files.
		/// </summary>
		public IFileExclusionPolicy ExclusionPolicy { get; set; }
	}
}
