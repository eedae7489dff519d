/*
 * Identifies Excel workbooks through Aspose.Cells and maps the detected format to a
 * WellKnownFileType id and an OfficeXml or OfficeBin category. GetFileFormat trusts the file
 * extension for the names in MisidentifiedExtensions and otherwise detects the format from the
 * content. Verify resets its result properties, maps the format and returns true only when a
 * category was set. VerifiedCategory and VerifiedFileType therefore describe only the latest call
 * on the instance.
 */
using VELMELIA.GenUtils.Windows;
using IXVARO.FileIdentification.Verifiers;
using System.Collections.Generic;
using System.IO;

namespace IXVARO.FileIdentification.Verifiers
{
    public class MsExcelVerifier : IFileTypeVerifier2
    {
        /// <summary>
        /// For these the extension decides the format. For example, "Book.XLSM" lowercases to
        /// "xlsm" and parses, ignoring case, to FileFormatType.Xlsm, and the file is never read.
        /// </summary>
        public static readonly ICollection<string> MisidentifiedExtensions =
            new[] { "xlsb", "xlsm", "xltm", "xltx" };

        public ICollection<FileCategory> AssociatedCategories
            => new[] { FileCategory.OfficeBin, FileCategory.OfficeXml };

        public FileCategory VerifiedCategory { get; private set; }

        public int VerifiedFileType { get; private set; }

        public bool Verify(string fileName, byte[] buffer = null)
        {
            // Reset first, so an unmapped format cannot leave the previous call's values behind.
            VerifiedCategory = FileCategory.None;
            VerifiedFileType = WellKnownFileType.Unknown;

            var fileFormat = GetFileFormat(fileName, buffer);

            switch (fileFormat)
            {
                case Aspose.Cells.FileFormatType.Xlsx: // 2007/2010
                    VerifiedFileType = WellKnownFileType.MsExcel20072010OpenXml;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Cells.FileFormatType.Xlsm: // 2007/2010
                    VerifiedFileType = WellKnownFileType.MsExcel20072010WithMacros;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Cells.FileFormatType.Xltx: // 2007/2010
                    VerifiedFileType = WellKnownFileType.MsExcel20072010Template;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Cells.FileFormatType.Xltm: // 2007/2010
                    VerifiedFileType = WellKnownFileType.MsExcel20072010MacrosTemplate;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Cells.FileFormatType.Xlam: // 2007/2010 Add-Ins Macro
                    VerifiedFileType = WellKnownFileType.MsExcel20072010AddInsMacros;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Cells.FileFormatType.Excel97To2003: // BIFF
                case Aspose.Cells.FileFormatType.Xlt:
                    VerifiedFileType = WellKnownFileType.MsExcelOle;
                    VerifiedCategory = FileCategory.OfficeBin;
                    break;
                // 2003 XML spreadsheets count as OfficeBin, while the binary Xlsb below counts as
                // OfficeXml.
                case Aspose.Cells.FileFormatType.SpreadsheetML: // 2003 XML
                    VerifiedFileType = WellKnownFileType.MsExcelXml;
                    VerifiedCategory = FileCategory.OfficeBin;
                    break;
                case Aspose.Cells.FileFormatType.Xlsb: // Binary workbook
                    VerifiedFileType = WellKnownFileType.MsExcelOpenXmlBinary;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case Aspose.Cells.FileFormatType.Excel2:
                case Aspose.Cells.FileFormatType.Excel3:
                case Aspose.Cells.FileFormatType.Excel4:
                case Aspose.Cells.FileFormatType.Excel95:
                    VerifiedFileType = WellKnownFileType.MsExcelOle;
                    VerifiedCategory = FileCategory.OfficeBin;
                    break;
                // Any other format keeps None, so Verify returns false.
                default:
                    break;
            }

            return VerifiedCategory != FileCategory.None;
        }

        private static Aspose.Cells.FileFormatType GetFileFormat(string fileName, byte[] buffer)
        {
            var extension = fileName.GetFileExtensionSafe()?.TrimStart('.').ToLower();

            Aspose.Cells.FileFormatType fileFormat;
            // Content detection runs unless the extension exists, is listed and names an enum
            // member. Because the tests short-circuit, TryParse runs only after the first two
            // pass, and either TryParse or the using block assigns fileFormat.
            if (string.IsNullOrEmpty(extension) ||
                !MisidentifiedExtensions.Contains(extension) ||
                !System.Enum.TryParse(extension, true, out fileFormat))
            {
                // No exception is caught here or in Verify, so errors from opening or detection
                // reach the caller.
                using (Stream s = fileName.OpenRead(buffer))
                    fileFormat = Aspose.Cells.FileFormatUtil.DetectFileFormat(s).FileFormatType;
            }

            return fileFormat;
        }
    }
}
