namespace CallaRo.Interfaces.Options
{
	/// <summary>
	/// Represents the base set of options that can be set when setting up any download job.
	/// </summary>
	public abstract class DownloadOptionBase : OptionsBase
	{
		/// <summary>
		/// Gets or sets the maximum allowed throughput.
		/// </summary>
		public long? MaximumSpeed { get; set; }
	}
}
