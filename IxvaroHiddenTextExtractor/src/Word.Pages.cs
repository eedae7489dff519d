using Aspose.Words;
using Aspose.Words.Drawing;

namespace IxvaroHiddenTextExtractor;

internal partial class Word
{
    /// <summary>
    /// Text inside a shape (a text box) has no page of its own: the page field goes beside the
    /// shape's anchor in the main text, so the outermost shape holding it is returned. shapeIndex
    /// counts the shaped runs seen so far and is not needed to find the anchor.
    /// </summary>
    private Node Findpageno(Shape shape, int shapeIndex)
    {
        Node anchor = shape;
        for (var node = shape.ParentNode; node != null; node = node.ParentNode)
        {
            if (node.NodeType == NodeType.Shape)
                anchor = node;
        }

        return anchor;
    }
}
