/*
 * Immutable pair of a path and an error message, both set once through the constructor.
 */
namespace Relativity.TransferApi.Core.Enumeration
{
	internal class EnumerationIssue
	{
		public EnumerationIssue(string path, string errorMessage)
		{
			Path = path;
			ErrorMessage = errorMessage;
		}

		public string Path { get; }

		public string ErrorMessage { get; }
	}
}
