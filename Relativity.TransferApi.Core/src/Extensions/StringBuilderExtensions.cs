/*
 * Splits text held in a StringBuilder one separator-delimited segment at a time, removing each
 * returned segment from the builder.
 */
using System.Text;

namespace Relativity.TransferApi.Core.Extensions
{
	internal static class StringBuilderExtensions
	{
		internal static string GetSegment(this StringBuilder stringBuilder, char separator)
		{
			string segment;
			// Leading separators are dropped first, so "//a/b" with '/' becomes "a/b" and the call
			// returns "a", leaving "b"; the next call returns "b", then "".
			TrimStart(stringBuilder, separator);

			for (int i = 0; i < stringBuilder.Length; i++)
			{
				if (separator == stringBuilder[i])
				{
					segment = stringBuilder.ToString(0, i);
					stringBuilder.Remove(0, i + 1);

					return segment;
				}
			}

			segment = stringBuilder.ToString();
			stringBuilder.Remove(0, segment.Length);

			return segment;
		}

		private static void TrimStart(StringBuilder stringBuilder, char trimChar)
		{
			int trimCharIndex = LastIndexOfBeforeOtherChar(stringBuilder, trimChar);
			if (trimCharIndex >= 0)
			{
				stringBuilder.Remove(0, trimCharIndex + 1);
			}
		}

		private static int LastIndexOfBeforeOtherChar(StringBuilder stringBuilder, char @char)
		{
			for (int i = 0; i < stringBuilder.Length; i++)
			{
				if (@char != stringBuilder[i])
				{
					// Gives the index of the last leading trimChar, or -1 when the first character
					// differs or the builder is empty.
					return i - 1;
				}
			}

			return stringBuilder.Length - 1;
		}
	}
}
