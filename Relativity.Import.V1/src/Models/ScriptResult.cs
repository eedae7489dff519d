/*
 * Immutable wrapper around a script's text content, set only by the constructor.
 */
namespace Relativity.Import.V1.Models
{
	public class ScriptResult
	{
		public ScriptResult(string content)
		{
			Content = content;
		}

		public string Content { get; }
	}
}
