// Stand-in for the PixTools toolkit: colour formats and compressions.
using System.Collections.Generic;

namespace PixTools.PixCore
{
    public enum PixPhotometric
    {
        WhiteIsZero,
        BlackIsZero,
        Rgb,
        Palette,
        YCbCr
    }

    public enum PixCompression
    {
        None,
        TiffCcitt1d,
        TiffCcittGroup3,
        TiffCcittGroup4,
        TiffLzw,
        TiffPackBits,
        JpgBaselineWithYcbCr,
        Deflate
    }

    /// <summary>
    /// A pixel colour format: the number at the end of the black-and-white and grey formats is
    /// the value white has (0: white is zero, 1: white is the highest value).
    /// </summary>
    public sealed class ColorFormat
    {
        public static readonly ColorFormat BlackWhite0 = new ColorFormat("BlackWhite0", 1, PixPhotometric.WhiteIsZero);
        public static readonly ColorFormat BlackWhite1 = new ColorFormat("BlackWhite1", 1, PixPhotometric.BlackIsZero);
        public static readonly ColorFormat Gray4White0 = new ColorFormat("Gray4White0", 4, PixPhotometric.WhiteIsZero);
        public static readonly ColorFormat Gray4White1 = new ColorFormat("Gray4White1", 4, PixPhotometric.BlackIsZero);
        public static readonly ColorFormat Gray8White0 = new ColorFormat("Gray8White0", 8, PixPhotometric.WhiteIsZero);
        public static readonly ColorFormat Gray8White1 = new ColorFormat("Gray8White1", 8, PixPhotometric.BlackIsZero);
        public static readonly ColorFormat Rgb = new ColorFormat("Rgb", 24, PixPhotometric.Rgb);
        public static readonly ColorFormat YCbCr = new ColorFormat("YCbCr", 24, PixPhotometric.YCbCr);

        private readonly string _name;

        private ColorFormat(string name, int bitsPerPixel, PixPhotometric photometric)
        {
            _name = name;
            BitsPerPixel = bitsPerPixel;
            Photometric = photometric;
        }

        public int BitsPerPixel { get; }

        public PixPhotometric Photometric { get; }

        public bool IsBlackWhite => BitsPerPixel == 1;

        public override string ToString() => _name;
    }

    /// <summary>Compressions a writer accepts, keyed by compression (value: its name).</summary>
    public class Compressions : Dictionary<PixCompression, string>
    {
    }

    /// <summary>Colour formats a writer accepts, keyed by format (value: its name).</summary>
    public class ColorFormats : Dictionary<ColorFormat, string>
    {
    }
}
