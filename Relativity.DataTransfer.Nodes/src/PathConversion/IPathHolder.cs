/*
 * Fluent step taking a path and returning a parser for it.
 */
namespace Relativity.DataTransfer.Nodes.PathConversion
{
	public interface IPathHolder
	{
		INodeParser WithPath(string path);
	}
}
