using System.Collections.Generic;

namespace IXVARO.Analytics.Common.TextProcessing.Segmentation
{
    /// <summary>
    /// Declares splitting one input string into a sequence of segments.
    /// </summary>
    public interface ITextSegmenter
    {
        IEnumerable<string> Segment(string input);
    }
}
