namespace CallaRo.Interfaces.Paths
{
	/// <summary>
	/// Represents the pair of source and relative destination of the transferring data, file or directory.
	/// </summary>
	/// <param name="Source">Abstracts the absolute or relative path to a file or directory.</param>
	/// <param name="RelativeDestination">Abstracts the relative path to a file or directory.</param>
	public record TransferEntity(PathBase Source, PathBase RelativeDestination);
}
