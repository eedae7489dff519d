/*
 * Decorates another segmenter and keeps only segments that contain at least one letter or digit,
 * so "--" is dropped and "a-" is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.TextProcessing.Segmentation
{
	public class RemoveNonWordEntriesSegmenter : ITextSegmenter
	{
		private readonly ITextSegmenter _base;

		public RemoveNonWordEntriesSegmenter(ITextSegmenter @base)
		{
			if (@base == null)
			{
				throw new ArgumentNullException(nameof(@base));
			}

			_base = @base;
		}

		public IEnumerable<string> Segment(string input)
		{
			return _base.Segment(input).Where(x => x.Any(char.IsLetterOrDigit));
		}
	}
}
