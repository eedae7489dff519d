/*
 * Fluent step that binds a node context and yields the path step.
 */
namespace Relativity.DataTransfer.Nodes.PathConversion
{
    public interface IContextHolder
    {
        IPathHolder WithContext(INodeContext context);
    }
}
