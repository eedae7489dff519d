/*
 * Replaces each occurrence of any listed character with one replacement character and keeps the
 * length. With '-' and '_' listed and ' ' as the replacement, "a-b_c" becomes "a b c".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	public class SpecificCharacterReplacer : ITextCleaner
	{
		private readonly Char[] _charsToReplace;
		private readonly Char _replacement;

		public SpecificCharacterReplacer(IEnumerable<Char> charsToReplace, char replacement)
		{
			if (charsToReplace == null)
			{
				throw new ArgumentNullException(nameof(charsToReplace));
			}

			_charsToReplace = charsToReplace.ToArray();
			_replacement = replacement;
		}

		public string Clean(string text)
		{
			return new string(text.Select(c => _charsToReplace.Contains(c) ? _replacement : c).ToArray());
		}
	}
}
