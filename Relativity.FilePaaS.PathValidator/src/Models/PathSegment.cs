namespace Relativity.FilePaaS.PathValidator.Models
{
    /// <summary>
    /// One segment of a <see cref="FileSharePath"/> (the text between two separators) and its
    /// zero-based position among the segments.
    /// </summary>
    public class PathSegment
    {
        public PathSegment(string value, int index)
        {
            Value = value;
            Index = index;
        }

        public string Value { get; }

        public int Index { get; }
    }
}
