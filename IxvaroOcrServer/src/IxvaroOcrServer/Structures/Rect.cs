/*
 * Holds a rectangle as four integer edges: left, top, right, bottom.
 */
namespace IxvaroOcrServer.Structures
{
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
