/*
 * One-byte colour marker for a red-black tree: red is 0, black is 1.
 */
namespace IXVARO.PstMsgProcessor
{
    public enum ColorFlag : byte
    {
        Red = 0,
        Black = 1
    }
}
