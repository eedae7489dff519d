/*
 * Holds one page's size in inches and classifies it against a letter (8.5×11) or 11×17 limit,
 * comparing long side to long limit and short side to short limit whatever the orientation.
 */
using System;

namespace ResizingEngine.DataObjects;

public record Dimension(double Width, double Height, bool IsEightFiveByEleven)
{
    public bool DownsizeNotRequired
    {
        get
        {
            double minOversizeWidth = IsEightFiveByEleven ? 8.5 : 11.0;
            double minOversizeHeight = IsEightFiveByEleven ? 11.0 : 17.0;
                
            return (Math.Max(Width, Height) < Math.Max(minOversizeWidth, minOversizeHeight))
                && (Math.Min(Width, Height) < Math.Min(minOversizeWidth, minOversizeHeight));
        }
    }

    public bool IsOversize => !DownsizeNotRequired;

    public bool IsLandscape => Width > Height;

    public bool IsUndersize => !UpsizeNotRequired;

    /// <summary>
    /// Undersize means both sides fit within 8.5×11; for example 8×10 is undersize while 9×10 is
    /// not.
    /// </summary>
    public bool UpsizeNotRequired => (Math.Max(Width, Height) > 11.0)
        || (Math.Min(Width, Height) > 8.5);
}
