using System;

namespace DiscoveryPortal.Ixvaro;

/// <summary>
/// Count of files by type
/// </summary>
[Serializable]
public record FileCounts
{
	/// <summary>
	/// Number of image (e.g. tif, jpg, and png) files
	/// </summary>
	public int ImageFileCount { get; set; }

	/// <summary>
	/// Number of native files being exported
	/// </summary>
	public int NativeFileCount { get; set; }

	/// <summary>
	/// Number of text files being exported
	/// </summary>
	public int TextFileCount { get; set; }

	/// <summary>
	/// Number of documents being exported
	/// </summary>
	public int DocCount { get; set; }
}
