namespace Relativity.DataTransfer.Nodes
{
	/// <summary>
	/// The universal root above every drive (local or remote).
	/// </summary>
	public interface IRoot : INode
	{
	}
}
