/*
 * Decorates another segmenter and lazily drops null, empty and whitespace-only segments, such as
 * the empty entries WhitespaceSegmenter produces between consecutive separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.TextProcessing.Segmentation
{
	public class RemoveEmptyEntriesSegmenter : ITextSegmenter
	{
		private readonly ITextSegmenter _base;

		public RemoveEmptyEntriesSegmenter(ITextSegmenter @base)
		{
			if (@base == null)
			{
				throw new ArgumentNullException(nameof(@base));
			}

			_base = @base;
		}

		public IEnumerable<string> Segment(string input)
		{
			return _base.Segment(input).Where(x => !string.IsNullOrWhiteSpace(x));
		}
	}
}
