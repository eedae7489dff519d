namespace CallaRo.Interfaces.Paths
{
	/// <summary>
	/// Represents the path identifying a file.
	/// </summary>
	public class FilePath : PathBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FilePath"/> class.
		/// </summary>
		/// <param name="path">The file path.</param>
		public FilePath(string path) : base(path)
		{
		}
	}
}
