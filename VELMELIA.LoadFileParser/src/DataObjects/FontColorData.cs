/*
 * Immutable red, green and blue bytes fixed in the constructor; LfpAnnotationData fills them from
 * one packed integer.
 */
namespace VELMELIA.LoadFileParser.DataObjects
{
    public sealed class FontColorData
    {
        public FontColorData(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; }

        public byte Green { get; }

        public byte Blue { get; }
    }
}
