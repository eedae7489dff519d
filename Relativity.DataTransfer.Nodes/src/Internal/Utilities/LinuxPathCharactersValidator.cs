namespace Relativity.DataTransfer.Nodes.Internal.Utilities
{
	/// <summary>
	/// The class is used to validate the path provided to the GetPath method.
	/// </summary>
	internal sealed class LinuxPathCharactersValidator : IPathCharactersValidator
	{
		/// <summary>
		/// The check is a noop. We don't have a set of characters that would fail for Linux.
		/// </summary>
		public void Validate(string path)
		{
			//do nothing
		}
	}
}
