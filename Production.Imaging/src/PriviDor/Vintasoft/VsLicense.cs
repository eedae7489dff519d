/*
 * Registers the Vintasoft imaging library and its add-on modules with registration codes, choosing
 * one of two code sets by whether ImagingGlobalSettings.ServerName is null. Both sets cover the
 * same eight modules: imaging, annotation, PDF reader, PDF writer, JBIG2, JPEG 2000, OCR and
 * document cleanup. Both managers call it from their static constructors and keep any exception it
 * throws.
 */
using Vintasoft.Imaging;

namespace PriviDor.Vintasoft
{
    public static class VsLicense
    {
        public static void Register()
        {
            // A non-null ServerName selects the first set of codes; a null one falls to the second
            // set below.
            if (ImagingGlobalSettings.ServerName != null)
            {
                ImagingGlobalSettings.RegisterImaging("Sample Company", "sample.example",
                    "<imaging-registration-code>");

                ImagingGlobalSettings.RegisterAnnotation("<annotation-registration-code>");

                ImagingGlobalSettings.RegisterPdfReader(
                    "<pdf-reader-registration-code>");

                ImagingGlobalSettings.RegisterPdfWriter(
                    "<pdf-writer-registration-code>");

                ImagingGlobalSettings.RegisterJbig2(
                    "<jbig2-registration-code>");

                ImagingGlobalSettings.RegisterJpeg2000(
                    "<jpeg2000-registration-code>");

                ImagingGlobalSettings.RegisterOcr(
                    "<ocr-registration-code>");

                ImagingGlobalSettings.RegisterDocCleanup("<doc-cleanup-registration-code>");
            }
            else
            {
                // This branch registers the same modules in the same order as above, with the
                // other set of codes.
                ImagingGlobalSettings.RegisterImaging("Sample Company", "dev@sample.example",
                    "<imaging-dev-registration-code>");

                ImagingGlobalSettings.RegisterAnnotation("<annotation-dev-registration-code>");

                ImagingGlobalSettings.RegisterPdfReader(
                    "<pdf-reader-dev-registration-code>");

                ImagingGlobalSettings.RegisterPdfWriter(
                    "<pdf-writer-dev-registration-code>");

                ImagingGlobalSettings.RegisterJbig2(
                    "<jbig2-dev-registration-code>");

                ImagingGlobalSettings.RegisterJpeg2000(
                    "<jpeg2000-dev-registration-code>");

                ImagingGlobalSettings.RegisterOcr(
                    "<ocr-dev-registration-code>");

                ImagingGlobalSettings.RegisterDocCleanup("<doc-cleanup-dev-registration-code>");
            }
        }
    }
}
