using System.Text.RegularExpressions;

namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	/// <summary>
	/// Removes the regions of the input text that match a given regular expression.
	/// </summary>
	public class RegexStripper : ITextCleaner
	{
		private readonly Regex _regex;


		/// <summary>
		/// Compiled trades slower construction for faster matching, so instances are worth reusing.
		/// </summary>
		public RegexStripper(string expression)
		{
			_regex = new Regex(expression, RegexOptions.Compiled);
		}

		public string Clean(string text)
		{
			return _regex.Replace(text, "");
		}
	}
}
