/*
 * Bundles one annotation with a comment and an optional string property map. HiliteType is set by
 * whichever constructor was used: area, stamp or text. Every property is get-only, so the object
 * does not change after it is built.
 */
using System.Collections.Generic;
using OutsideIn.Annotations;

namespace OutsideIn
{
    internal class HighlightData : IHighlightData
    {
        public Annotation Annotation { get; }

        public string Comment { get; }

        public Dictionary<string, string> Properties { get; }

        public HighlightType HiliteType { get; }

        public HighlightData(HighlightAreaAnnotation HiliteAreaAnno, string Comment, Dictionary<string, string> Properties)
        {
            HiliteType = HighlightType.Area;
            Annotation = HiliteAreaAnno;
            this.Comment = Comment;
            // The properties are copied into a new dictionary, so later changes to the caller's
            // map do not show up here; a null map leaves Properties null.
            if (Properties != null)
            {
                this.Properties = new Dictionary<string, string>(Properties);
            }
        }

        public HighlightData(StampAnnotation StampAnno, string Comment, Dictionary<string, string> Properties)
        {
            HiliteType = HighlightType.Stamp;
            Annotation = StampAnno;
            this.Comment = Comment;
            if (Properties != null)
            {
                this.Properties = new Dictionary<string, string>(Properties);
            }
        }

        public HighlightData(HighlightTextAnnotation TextAnno, string Comment, Dictionary<string, string> Properties)
        {
            HiliteType = HighlightType.Text;
            Annotation = TextAnno;
            this.Comment = Comment;
            if (Properties != null)
            {
                this.Properties = new Dictionary<string, string>(Properties);
            }
        }
    }
}
