/*
 * Lazily yields each line of a reader until ReadLine returns null, so the reader must stay open
 * during enumeration.
 */
using System.Collections.Generic;
using System.IO;

namespace IXVARO.Analytics.Common.ExtensionMethods
{
	public static class TextReaderExtensions
	{
		public static IEnumerable<string> ReadAllLines(this TextReader reader)
		{
			string line;

			while ((line = reader.ReadLine()) != null)
			{
				yield return line;
			}
		}
	}
}
