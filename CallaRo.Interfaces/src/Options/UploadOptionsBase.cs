namespace CallaRo.Interfaces.Options
{
	/// <summary>
	/// Represents the base set of options that can be set when setting up any upload job.
	/// </summary>
	public abstract class UploadOptionsBase : OptionsBase
	{
		/// <summary>
		/// Gets or sets the maximum allowed throughput.
		/// </summary>
		public long? MaximumSpeed { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether SHA hashes of the uploaded files are calculated.
		/// </summary>
		public bool CalculateShaHashes { get; set; }
	}
}
