using System;

namespace OutsideIn.Options
{
    /// <summary>
    /// Each member is one bit, so options combine with bitwise OR and are tested with a mask.
    /// </summary>
    [Flags]
    public enum SpecialOptionsValue
    {
        /// <summary>
        /// HasFlag(None) is always true, so compare with None to detect no options.
        /// </summary>
        None = 0x0, // No requested options
        TiffOptions = 0x1,
        DefaultPageSizeOption = 0x2,
        DefaultPrintMarginOption = 0x4,
        MailHeadersOption = 0x8,
        DefaultPrintFontOption = 0x10,
        FontAliasOption = 0x20, // MIF Font alias
        FontFilterOption = 0x40, // Font Filtering
        WatermarkOption = 0x80, // Sets Watermark
        PrintRangeOption = 0x100, // Set Print Range
        FontDirectoriesOption = 0x200, // Set user font dirs
        FormatFlagsOption = 0x400,
        PrintFitModeOption = 0x800,
        RenderGridlineOption = 0x1000,
        RenderHeadingsOption = 0x2000,
        XMLReferenceOption = 0x4000,
        GridWrapOption = 0x8000,
        EmbedFontsOption = 0x10000,
        // If renderer is being used by the Convert API then enable response callback
        CallbackOption = 0x20000,
        OpenForNonSequentialAccessOption = 0x40000,
        /// <summary>
        /// 0x80000, 0x200000 and 0x400000 are unassigned; new options need a free bit.
        /// </summary>
        LotusNotesIdOption = 0x100000,
        RedactionLabelFontOption = 0x800000, // Various Redaction options
        MargintextFontOption = 0x1000000,
        MargintextOption = 0x2000000,
        DateOrderFormat = 0x4000000,
        FIFlagsOption = 0x8000000
    }
}
