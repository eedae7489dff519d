using System;
using System.Runtime.Serialization;

using Vintasoft.Imaging.Annotation;

namespace Imaging.CustomAnnotations
{
    /// <summary>
    /// Line annotation that underlines text; drawn by <see cref="CvLineAnnotationView"/>
    /// (ProductionManager registers the view for it).
    /// </summary>
    [Serializable]
    public class TextUnderlineAnnotationData : LineAnnotationData
    {
        public TextUnderlineAnnotationData() { }

        public TextUnderlineAnnotationData(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override object Clone()
        {
            TextUnderlineAnnotationData data = new TextUnderlineAnnotationData();
            CopyTo(data);
            return data;
        }
    }

    /// <summary>
    /// Line annotation that strikes text through; drawn by <see cref="CvLineAnnotationView"/>
    /// (ProductionManager registers the view for it).
    /// </summary>
    [Serializable]
    public class TextStrikethroughAnnotationData : LineAnnotationData
    {
        public TextStrikethroughAnnotationData() { }

        public TextStrikethroughAnnotationData(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override object Clone()
        {
            TextStrikethroughAnnotationData data = new TextStrikethroughAnnotationData();
            CopyTo(data);
            return data;
        }
    }
}
