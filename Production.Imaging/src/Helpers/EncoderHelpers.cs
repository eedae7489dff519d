/*
 * Builds a new encoder of the same concrete type as a given PDF, TIFF or JPEG encoder and copies
 * its public settings onto the new instance. Any other encoder type, or null, returns null.
 */
using Vintasoft.Imaging.Codecs.Encoders;

namespace Production.Imaging.Helpers
{
    internal static class EncoderHelpers
    {
        public static EncoderBase Clone(this EncoderBase encoder)
        {
            EncoderBase newEncoder = null;

            if (encoder is PdfEncoder oldPdfEncoder)
            {
                // PDF copies also carry DocumentFormat, which the TIFF and JPEG branches do not
                // have.
                newEncoder = new PdfEncoder
                {
                    CreateNewFile = oldPdfEncoder.CreateNewFile,
                    Settings = oldPdfEncoder.Settings,
                    AnnotationsFormat = oldPdfEncoder.AnnotationsFormat,
                    DocumentFormat = oldPdfEncoder.DocumentFormat,
                    SaveAndSwitchSource = oldPdfEncoder.SaveAndSwitchSource,
                };
            }
            else if (encoder is TiffEncoder oldTiffEncoder)
            {
                newEncoder = new TiffEncoder
                {
                    CreateNewFile = oldTiffEncoder.CreateNewFile,
                    Settings = oldTiffEncoder.Settings,
                    AnnotationsFormat = oldTiffEncoder.AnnotationsFormat,
                    SaveAndSwitchSource = oldTiffEncoder.SaveAndSwitchSource,
                };
            }
            else if (encoder is JpegEncoder oldJpegEncoder)
            {
                // JPEG copies take no CreateNewFile flag, unlike the PDF and TIFF branches.
                newEncoder = new JpegEncoder
                {
                    Settings = oldJpegEncoder.Settings,
                    AnnotationsFormat = oldJpegEncoder.AnnotationsFormat,
                    SaveAndSwitchSource = oldJpegEncoder.SaveAndSwitchSource,
                };
            }

            return newEncoder;
        }
    }
}
