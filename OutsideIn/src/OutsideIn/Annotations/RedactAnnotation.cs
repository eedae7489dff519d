namespace OutsideIn.Annotations
{
    /// <summary>
    /// Text between two character counts to be blacked out, with an optional label.
    /// </summary>
    public class RedactAnnotation
    {
        public long StartCharCount { get; set; }

        public long EndCharCount { get; set; }

        public string Label { get; set; }

        public RedactAnnotation()
        {
        }

        public RedactAnnotation(long startCharCount, long endCharCount, string label = null)
        {
            StartCharCount = startCharCount;
            EndCharCount = endCharCount;
            Label = label;
        }
    }
}
