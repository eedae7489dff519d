/*
 * Contract for rewriting a raw path into the platform's adjusted form.
 */
namespace Relativity.DataTransfer.Nodes.Internal.Utilities
{
	internal interface IPathAdjuster
	{
		string Adjust(string path);
	}
}
