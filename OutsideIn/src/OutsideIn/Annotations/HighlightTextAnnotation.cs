namespace OutsideIn.Annotations
{
    /// <summary>
    /// A highlight of the text between two character counts: colours and character attributes
    /// (only the attributes in CharMask are changed).
    /// </summary>
    public class HighlightTextAnnotation : Annotation
    {
        public long StartCharCount { get; set; }

        public long EndCharCount { get; set; }

        public ColorInfo ForegroundColor { get; set; }

        public ColorInfo BackgroundColor { get; set; }

        public CharAttributeValues CharAttrs { get; set; }

        public CharAttributeValues CharMask { get; set; }

        public HighlightTextAnnotation()
        {
        }

        public HighlightTextAnnotation(long startCharCount, long endCharCount, ColorInfo foreground, ColorInfo background)
        {
            StartCharCount = startCharCount;
            EndCharCount = endCharCount;
            ForegroundColor = foreground;
            BackgroundColor = background;
        }
    }
}
