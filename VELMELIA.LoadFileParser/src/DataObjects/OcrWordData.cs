/*
 * Immutable record of one recognised word with its box position and size, all set once by the
 * constructor.
 */
namespace VELMELIA.LoadFileParser.DataObjects;

public sealed class OcrWordData
{
    public OcrWordData(string word, int left, int top, int width, int height)
    {
        Height = height;
        Left = left;
        Top = top;
        Width = width;
        Word = word;
    }

    public int Height { get; }

    public int Left { get; }

    public int Top { get; }

    public int Width { get; }

    public string Word { get; }
}
