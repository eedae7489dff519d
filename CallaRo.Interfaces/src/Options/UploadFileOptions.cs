namespace CallaRo.Interfaces.Options
{
	/// <summary>
	/// Represents the set of options that can be set when uploading a file to the remote file share.
	/// </summary>
	public class UploadFileOptions : UploadOptionsBase
	{
	}
}
