/*
 * Chains cleaners, feeding each one's output to the next in the given order; with no cleaners, the
 * text is returned unchanged.
 */
using System.Linq;

namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
	public class SerialTextCleaner
		: ITextCleaner
	{
		private readonly ITextCleaner[] _cleaners;


		public SerialTextCleaner(params ITextCleaner[] cleaners)
		{
			_cleaners = cleaners.ToArray();
		}


		public string Clean(string text)
		{
			foreach (var cleaner in _cleaners)
			{
				text = cleaner.Clean(text);
			}

			return text;
		}
	}
}
