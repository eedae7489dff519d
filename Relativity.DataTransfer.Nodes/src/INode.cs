namespace Relativity.DataTransfer.Nodes
{
	/// <summary>
	/// Roots return a null Parent and an empty AbsolutePath, so walking Parent upward ends at a
	/// root.
	/// </summary>
	public interface INode
	{
		string Name { get; }
		INodeContext Context { get; }

		/// <summary>
		/// The parent directory node or the Drive of directory.
		/// </summary>
		INode Parent { get; }

		/// <summary>
		/// The absolute path to this node.
		/// </summary>
		string AbsolutePath { get; }

		/// <summary>
		/// The node name based on running hash function against the name.
		/// If the hash has the same name and absolute path it is guaranteed to load the same node.
		/// </summary>
		string HashedName { get; }

		/// <summary>
		/// The hashed absolute path of the node. It should be unique for every node.
		/// </summary>
		string HashedAbsolutePath { get; }
	}
}
