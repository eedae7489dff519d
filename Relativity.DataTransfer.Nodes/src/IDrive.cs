namespace Relativity.DataTransfer.Nodes
{
	/// <summary>
	/// A drive: the top directory of a path (a local drive, a UNC share, the Linux "/" or a remote
	/// drive), placed directly under a root.
	/// </summary>
	public interface IDrive : IDirectory
	{
	}
}
