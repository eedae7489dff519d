/*
 * Keeps only letters, decimal digits and connector punctuation such as the underscore, judged by
 * the Unicode category of each UTF-16 unit, so "foo bar!" becomes "foobar".
 */
using System.Globalization;
using System.Linq;

namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	/// <summary>
	/// Removes characters in the input text that do not qualify as words.
	/// </summary>
	public class NonWordCharacterStripper : ITextCleaner
	{
		static bool IsWordCharacter(char c)
		{
			// Each half of a surrogate pair has category Surrogate, so characters outside the
			// Basic Multilingual Plane are removed.
			switch (char.GetUnicodeCategory(c))
			{
				case UnicodeCategory.UppercaseLetter:
				case UnicodeCategory.LowercaseLetter:
				case UnicodeCategory.TitlecaseLetter:
				case UnicodeCategory.ModifierLetter:
				case UnicodeCategory.OtherLetter:
				case UnicodeCategory.DecimalDigitNumber:
				case UnicodeCategory.ConnectorPunctuation:
					return true;

				default:
					return false;
			}
		}


		public string Clean(string text)
		{
			return new string(text.Where(IsWordCharacter).ToArray());
		}
	}
}
