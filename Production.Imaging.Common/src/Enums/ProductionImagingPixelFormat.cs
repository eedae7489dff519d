/*
 * Pixel formats for TargetFileOptions.ColorBitDepth; since no constructor assigns that property,
 * it starts at zero, UseSourceSettings.
 */
namespace Production.Imaging.Common.Enums
{
    public enum ProductionImagingPixelFormat
    {
        UseSourceSettings=0,
        Indexed1 = 1,
        BlackWhite = 2,
        Indexed4 = 4,
        Indexed8 = 8,
        Gray8 = 9,
        Bgr555 = 14,
        Bgr565 = 15,
        Gray16 = 16,
        Bgr24 = 24,
        Bgr32 = 32,
        Bgra32 = 33,
        Bgr48 = 48,
        Bgra64 = 64,
        Max24 = 255,
        Format16bppArgb1555 = 17,
        Format32bppPArgb = 34,
        Format64bppPArgb = 65
    }

}
