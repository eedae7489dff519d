/*
 * Color comparisons used by the extractors: any alpha below 255 counts as transparent, and RGB
 * equivalence ignores alpha entirely.
 */
using System.Drawing;

namespace IxvaroHiddenTextExtractor;

static class ColorExtensions
{
    public static bool IsTransparent(this Color color)
    {
        return color.A < 255;
    }

    public static bool IsRgbEquivalentTo(this Color color1, Color color2)
    {
        if (color1.R == color2.R 
            && color1.G == color2.G
            && color1.B == color2.B)
            return true;
        return false;
    }
}
