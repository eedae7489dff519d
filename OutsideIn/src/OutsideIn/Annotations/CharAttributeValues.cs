/*
 * Character attribute bits for annotations, one bit per attribute, combined with bitwise OR.
 */
using System;

namespace OutsideIn.Annotations
{
    [Flags]
    public enum CharAttributeValues
    {
        Normal = 0,
        Underline = 0x1,
        Italic = 0x2,
        Bold = 0x4,
        StrikeOut = 0x8,
        SmallCaps = 0x10,
        Outline = 0x20,
        Shadow = 0x40,
        Caps = 0x80,
        Subscript = 0x100,
        Superscript = 0x200,
        DoubleUnderline = 0x400,
        WordUnderline = 0x800,
        DottedUnderline = 0x1000,
        DashedUnderline = 0x2000,
        /// <summary>
        /// All (0xffff) sets every one of the low 16 bits, so it covers each defined flag up to
        /// 0x2000.
        /// </summary>
        All = 0xffff
    }
}
