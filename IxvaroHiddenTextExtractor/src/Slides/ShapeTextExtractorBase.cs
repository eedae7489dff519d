/*
 * Gives shape extractors a checked cast to their own shape type. When the shape is of another kind
 * it throws an ArgumentException that names the expected type.
 */
using System;
using Aspose.Slides;

namespace IxvaroHiddenTextExtractor.Slides
{
    internal abstract class ShapeTextExtractorBase<T>
        where T : class, IShape
    {
        protected T CastShape(IShape shape)
        {
            if (shape is T t)
            {
                return t;
            }

            string typeName = typeof(T).Name;
            throw new ArgumentException($"Expected IShape with the type of: {typeName}", nameof(shape));
        }
    }
}
