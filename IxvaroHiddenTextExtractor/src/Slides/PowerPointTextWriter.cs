/*
 * Writes hidden text through a HiddenTextExtractorBase and puts a "Slide No. n" line before the
 * first content written for each slide.
 */
using System;
using System.Collections.Generic;

namespace IxvaroHiddenTextExtractor.Slides
{
    internal class PowerPointTextWriter:IPowerPointTextWriter
    {
        private readonly HiddenTextExtractorBase _hiddenTextExtractorBase;
        /// <summary>
        /// Slide numbers that already have a heading. A heading is written once per writer
        /// instance, whatever order the calls come in.
        /// </summary>
        private readonly HashSet<int> _slideSet = new HashSet<int>();


        public PowerPointTextWriter(HiddenTextExtractorBase hiddenTextExtractorBase)
        {
            _hiddenTextExtractorBase = hiddenTextExtractorBase;
        }


        public void WriteContent(int slideNumber, string content)
        {
            
            // Blank content writes nothing, so a slide with no hidden text gets no heading.
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }

            if (!_slideSet.Contains(slideNumber))
            {
                WriteSlideNo(slideNumber);
                _slideSet.Add(slideNumber);
            }

            _hiddenTextExtractorBase.WriteLineToFile(content);
        }

        public void WriteSlideNo(int slideNumber)
        {
            _hiddenTextExtractorBase.WriteLineToFile($"Slide No. {slideNumber}");
        }
    }
}
