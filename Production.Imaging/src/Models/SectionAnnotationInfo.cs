/*
 * Holds left, center and right text annotations and a line size as public fields that stay open to
 * change after construction.
 */
using Vintasoft.Imaging.Annotation;

namespace Production.Imaging.Models
{
    internal class SectionAnnotationInfo
    {
        public TextAnnotationData Left;
        public TextAnnotationData Center;
        public TextAnnotationData Right;
        public float LineSize;

        public SectionAnnotationInfo(TextAnnotationData left, TextAnnotationData center, TextAnnotationData right, float lineSize)
        {
            Left = left;
            Center = center;
            Right = right;
            LineSize = lineSize;
        }
    }
}
