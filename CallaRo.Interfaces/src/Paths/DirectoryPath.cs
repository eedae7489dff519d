namespace CallaRo.Interfaces.Paths
{
	/// <summary>
	/// Represents the path identifying a directory.
	/// </summary>
	public class DirectoryPath : PathBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryPath"/> class.
		/// </summary>
		/// <param name="path">The directory path.</param>
		public DirectoryPath(string path) : base(path)
		{
		}
	}
}
