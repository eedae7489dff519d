// Stand-in for the Aspose.Imaging save options that ImageConvert uses: ImageOptionsBase,
// JpegOptions, TiffOptions and TiffExpectedFormat.
namespace Aspose.Imaging
{
    public abstract class ImageOptionsBase
    {
    }
}

namespace Aspose.Imaging.ImageOptions
{
    using Aspose.Imaging.FileFormats.Tiff.Enums;

    public class JpegOptions : ImageOptionsBase
    {
    }

    public partial class TiffOptions : ImageOptionsBase
    {
        public TiffOptions(TiffExpectedFormat expectedFormat)
        {
            ExpectedFormat = expectedFormat;
        }

        public TiffExpectedFormat ExpectedFormat { get; }
    }
}

namespace Aspose.Imaging.FileFormats.Tiff.Enums
{
    public enum TiffExpectedFormat
    {
        /// <summary>Kept as the image is: bilevel stays bilevel, anything else is RGB.</summary>
        Default = 0,

        /// <summary>Uncompressed black-and-white (1 bit per pixel).</summary>
        TiffNoCompressionBw = 1
    }
}
