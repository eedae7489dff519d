/*
 * Splits on each whitespace character, so "a  b" yields "a", "" and "b".
 */
using System.Collections.Generic;

namespace IXVARO.Analytics.Common.TextProcessing.Segmentation
{
	public class WhitespaceSegmenter : ITextSegmenter
	{
		public IEnumerable<string> Segment(string input)
		{
			return input.Split();
		}
	}
}
