/*
 * Removes every occurrence of the listed characters. The list is copied to an array at
 * construction, and each character of the text is checked against it by a linear search.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	public class SpecificCharacterStripper
		: ITextCleaner
	{
		private readonly Char[] _charsToStrip;


		public SpecificCharacterStripper(IEnumerable<Char> charsToStrip)
		{
			if (charsToStrip == null)
			{
				throw new ArgumentNullException(nameof(charsToStrip));
			}

			_charsToStrip = charsToStrip.ToArray();
		}


		public string Clean(string text)
		{
			return new string(text.Where(c => !_charsToStrip.Contains(c)).ToArray());
		}
	}
}
