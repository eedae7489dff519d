// ReSharper disable once CheckNamespace
using System.Text;

namespace Relativity.DataTransfer.Nodes.Internal.Helpers
{
	internal static class StringBuilderExtensions
	{
		/// <summary>
		/// Cuts out string until specific character.
		/// </summary>
		/// <example>Cutting off "Program Files\Folder" by '\' will output "Program Files" and stringBuilder will remain "Folder".</example>
		/// <example>Cutting off "I am here?" by '?' will output "I am here" and stringBuilder will be empty.</example>
		/// <example>Cutting off "cutting should not cut this" by 'm' will output the whole string and stringBuilder will be empty.</example>
		internal static string CutOffBy(this StringBuilder stringBuilder, char cuttingChar)
		{
			//This trimming is very important. Because the method trims from the beginning to the cutting char, this means that "c:\folder" will trim the "c:\"
			//So the cutting must be preceded by trimming only if cutting char is currently on the beginning
			TrimStart(stringBuilder, cuttingChar);

			// Stops at the first cutting char after the leading run; that char is dropped from
			// both the result and the builder.
			for (int index = 0; index < stringBuilder.Length; index++)
			{
				if (cuttingChar != stringBuilder[index])
					continue;

				string result = stringBuilder.ToString(0, index);
				stringBuilder.Remove(0, index + 1);
				return result;
			}

			{
				// No cutting char remains: the whole rest is returned and the builder emptied; an
				// empty builder yields "".
				string result = stringBuilder.ToString();
				stringBuilder.Remove(0, result.Length);
				return result;
			}
		}

		private static void TrimStart(StringBuilder stringBuilder, char trimChar)
		{
			// Drops the whole leading run, e.g. "\\a\b" cut by '\' becomes "a\b".
			int lastIndexOfTrimChar = LastIndexOfBeforeOtherChar(stringBuilder, trimChar);

			if (lastIndexOfTrimChar >= 0)
			{
				stringBuilder.Remove(0, lastIndexOfTrimChar + 1);
			}
		}

		private static int LastIndexOfBeforeOtherChar(StringBuilder stringBuilder, char @char)
		{
			for (int index = 0; index < stringBuilder.Length; index++)
			{
				if (@char == stringBuilder[index])
					continue;

				return index - 1;
			}

			return stringBuilder.Length - 1;
		}
	}
}
