namespace DiscoveryPortal.Ixvaro;

/// <summary>
/// Defines missing Ixvaro file type to be updated
/// </summary>
public sealed record FileTypeData
{
	/// <summary>
	/// Description of filetype
	/// </summary>
	public string FileDescription { get; init; }

	/// <summary>
	/// Ixvaro id for filetype
	/// </summary>
	public int FileTypeId { get; init; }
	/// <summary>
	/// Application the file type comes from, stored alongside the Ixvaro file type id.
	/// </summary>
	public string SourceApp { get; init; }
}
