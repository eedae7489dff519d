/*
 * Describes a font for options: a face name, a height, and a set of attribute bits combined from
 * FontAttributeValues.
 */
using System;

namespace OILink.API
{
    /// <summary>
    /// Each member is its own bit, so values combine with bitwise OR; Normal (0) means no attribute
    /// is set, e.g. Bold | Italic = 6.
    /// </summary>
    [Flags]
    public enum FontAttributeValues
    {
        Normal      = 0,
        Underline   = 1,
        Italic      = 2,
        Bold        = 4,
        StrikeOut   = 8,
        SmallCaps   = 16,
        Outline     = 32,
        Shadow      = 64,
        Caps        = 128,
        SubScript   = 256,
        SuperScript = 512,
        DoubleUnderline = 1024,
        WordUnderline = 2048,
        DotUnderline = 4096,
        DashUnderline = 8192,
    }
    public interface IFontInfo
    {
        string FontFace { get; set; }

        short Height { get; set; }

        FontAttributeValues FontAttrs { get; }

        string ShortFontFace { get; }

    }
}
