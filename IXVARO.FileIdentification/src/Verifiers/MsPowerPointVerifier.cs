/*
 * Identifies PowerPoint presentations through Aspose.Slides and maps the load format to a
 * WellKnownFileType id and a category. GetFileFormat takes the format straight from the extension
 * for the listed macro, template and show extensions. For anything else it asks
 * PresentationFactory for the load format of the content. Verify resets its result properties
 * first, and they hold only the outcome of the latest call.
 */
using VELMELIA.GenUtils.Windows;
using IXVARO.FileIdentification.Verifiers;
using System.Collections.Generic;
using System.IO;

namespace IXVARO.FileIdentification.Verifiers
{
    public class MsPowerPointVerifier : IFileTypeVerifier2
    {
        /// <summary>
        /// "pptx" is not in the list, so a .pptx file is always detected from its content. By
        /// contrast, "Deck.Ppsm" becomes "ppsm" and parses to LoadFormat.Ppsm without the file
        /// being opened.
        /// </summary>
        public static readonly ICollection<string> MisidentifiedExtensions =
            new [] { "potm", "pptm", "potx", "ppsm", "ppsx" };

        public ICollection<FileCategory> AssociatedCategories
            => new[] { FileCategory.OfficeBin, FileCategory.OfficeXml };

        public FileCategory VerifiedCategory { get; private set; }

        public int VerifiedFileType { get; private set; }

        public bool Verify(string fileName, byte[] buffer = null)
        {
            // Cleared first, so a rejected file never reports an earlier result.
            VerifiedCategory = FileCategory.None;
            VerifiedFileType = WellKnownFileType.Unknown;

            var loadFormat = GetFileFormat(fileName, buffer);

            switch (loadFormat)
            {
                // All three legacy binary kinds share one OLE id under OfficeBin.
                case Aspose.Slides.LoadFormat.Ppt:
                case Aspose.Slides.LoadFormat.Pot:
                case Aspose.Slides.LoadFormat.Pps:
                    VerifiedFileType = WellKnownFileType.MsPowerPointSlidesOle;
                    VerifiedCategory = FileCategory.OfficeBin;
                    break;
                case Aspose.Slides.LoadFormat.Pptx: // 2007/2010 Presentation
                    VerifiedFileType = WellKnownFileType.MsPowerPoint20072010OpenXml;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Slides.LoadFormat.Ppsx: // 2007/2010 Slides
                    VerifiedFileType = WellKnownFileType.MsPowerPoint20072010Slides;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Slides.LoadFormat.Potx: // 2007/2010 Template
                    VerifiedFileType = WellKnownFileType.MsPowerPoint20072010Template;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Slides.LoadFormat.Pptm: // 2007/2010 Presentation with Macros
                    VerifiedFileType = WellKnownFileType.MsPowerPoint20072010WithMacros;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Slides.LoadFormat.Ppsm: // 2007/2010 Slides Macro
                    VerifiedFileType = WellKnownFileType.MsPowerPoint20072010SlidesMacros;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Slides.LoadFormat.Potm: // 2007/2010 Template Macro
                    VerifiedFileType = WellKnownFileType.MsPowerPoint20072010TemplateMacros;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                // Odp, Unknown and any other format leave None, so Verify returns false.
                case Aspose.Slides.LoadFormat.Odp:
                case Aspose.Slides.LoadFormat.Unknown:
                default:
                    break;
            }

            return VerifiedCategory != FileCategory.None;
        }

        private static Aspose.Slides.LoadFormat GetFileFormat(string fileName, byte[] buffer)
        {
            var extension = fileName.GetFileExtensionSafe()?.TrimStart('.').ToLower();

            Aspose.Slides.LoadFormat loadFormat;
            // The three tests short-circuit from left to right. If any fails, loadFormat is
            // overwritten by content detection, so the default value from a failed TryParse is
            // never returned.
            if (string.IsNullOrEmpty(extension) ||
                !MisidentifiedExtensions.Contains(extension) ||
                !System.Enum.TryParse(extension, true, out loadFormat))
            {
                // Exceptions from opening or inspecting the stream are not caught and propagate
                // out of Verify.
                using (Stream s = fileName.OpenRead(buffer))
                    loadFormat = Aspose.Slides.PresentationFactory.Instance.GetPresentationInfo(s).LoadFormat;
            }

            return loadFormat;
        }
    }
}
