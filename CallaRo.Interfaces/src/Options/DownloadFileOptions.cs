namespace CallaRo.Interfaces.Options
{
	/// <summary>
	/// Represents the set of options that can be set when downloading a file.
	/// </summary>
	public class DownloadFileOptions : DownloadOptionBase
	{
	}
}
