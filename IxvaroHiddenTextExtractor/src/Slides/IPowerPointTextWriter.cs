/*
 * Contract for writing each slide's content under a slide-number heading.
 */
namespace IxvaroHiddenTextExtractor.Slides
{
    internal interface IPowerPointTextWriter
    {
        void WriteContent(int slideNumber, string content);
        void WriteSlideNo(int slideNumber);
    }
}
