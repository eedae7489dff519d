/*
 * Contract for checking a path, which signals rejection by throwing rather than returning.
 */
namespace Relativity.DataTransfer.Nodes.Internal.Utilities
{
	internal interface IPathCharactersValidator
	{
		void Validate(string path);
	}
}
