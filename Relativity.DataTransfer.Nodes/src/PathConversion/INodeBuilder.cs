/*
 * Fluent entry point: supplying a node context leads to the path step.
 */
namespace Relativity.DataTransfer.Nodes.PathConversion
{
	public interface INodeBuilder
	{
		IPathHolder WithContext(INodeContext context);
	}
}
