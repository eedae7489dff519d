/*
 * Normalizes text to Unicode form C. Normalization throws ArgumentException on invalid code points
 * such as lone surrogates; in that case those are first replaced with U+FFFD.
 */
using System;
using System.Text;

namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	public class TextNormalizer
		: ITextCleaner
	{
		private static readonly InvalidCodePointRemover _mrFixIt = new InvalidCodePointRemover();

		public string Clean(string text)
		{
			try
			{
				if (!text.IsNormalized(NormalizationForm.FormC))
				{
					text = text.Normalize(NormalizationForm.FormC);
				}

				return text;
			}
			catch (ArgumentException)
			{
				return _mrFixIt.Clean(text).Normalize(NormalizationForm.FormC);
			}
		}
	}
}
