/*
 * Walks group nesting to tell whether a shape is hidden itself or through any group that encloses
 * it.
 */
using System.Collections.Generic;
using Aspose.Slides;
using System.Linq;

namespace IxvaroHiddenTextExtractor.Slides
{
    internal static class ShapeExtensions
    {
        /// <summary>
        /// 判断当前Shape是否在Visible属性设置为false的元组中
        /// </summary>
        public static bool IsHiddenOrHasHiddenParents(this IShape shape)
        {
            if (shape.Hidden)
            {
                return true;
            }

            return shape.GetAllParents().Any(s => s.Hidden);
        }

        /// <summary>
        /// Returns the enclosing groups from the nearest outward, or an empty list for a shape that
        /// is not grouped. The walk stops when ParentGroup is null.
        /// </summary>
        public static IEnumerable<IShape> GetAllParents(this IShape shape)
        {
            IList<IShape> parents=new List<IShape>();
            if(!shape.IsGrouped)
            {
                return parents;
            }

            IGroupShape parent = shape.ParentGroup;
            while (parent != null)
            {
                parents.Add(parent);
                parent = parent.ParentGroup;
            }

            return parents;
        }
    }
}
