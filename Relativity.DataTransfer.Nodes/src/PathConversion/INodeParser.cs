namespace Relativity.DataTransfer.Nodes.PathConversion
{
	/// <summary>
	/// It can create a node from a valid path. But it cannot verify if the node really exists.
	/// </summary>
	public interface INodeParser
	{
		T Parse<T>() where T : INode;

		/// <summary>
		/// The variant that does not throw; the return value tells whether parsing succeeded.
		/// </summary>
		bool TryParse<T>(out T node) where T : INode;
	}
}
