namespace CallaRo.Interfaces.Options
{
	/// <summary>
	/// Represents the set of options that can be set when uploading a file from the on premises to a cloud location.
	/// </summary>
	public class CloudUploadOptions
	{
	}
}
