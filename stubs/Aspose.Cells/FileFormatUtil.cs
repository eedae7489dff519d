// Stand-in for Aspose.Cells' FileFormatUtil.DetectFileFormat: tells Excel formats apart by
// container, main-part content type and BIFF record signature.
using AsposeStandIn;
using System.IO;

namespace Aspose.Cells
{
    public enum FileFormatType { Unknown, Excel2, Excel3, Excel4, Excel95, Excel97To2003, Xlt, Xlsx, Xlsm, Xltx, Xltm, Xlam, Xlsb, SpreadsheetML }

    public class FileFormatInfo
    {
        internal FileFormatInfo(FileFormatType type)
        {
            FileFormatType = type;
        }

        public FileFormatType FileFormatType { get; }
    }

    public static class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(Stream stream)
        {
            return new FileFormatInfo(Detect(new FormatSniff(stream)));
        }

        /// <summary>
        /// A file of any format not tested here gives Unknown; Aspose.Cells also recognises others,
        /// such as ODS.
        /// </summary>
        private static FileFormatType Detect(FormatSniff s)
        {
            if (s.HasOleStream("Workbook"))
                return FileFormatType.Excel97To2003;
            if (s.HasOleStream("Book"))
                return FileFormatType.Excel95;
            if (s.HasContentType("spreadsheetml.sheet.main+xml"))
                return FileFormatType.Xlsx;
            if (s.HasContentType("ms-excel.sheet.macroEnabled.main+xml"))
                return FileFormatType.Xlsm;
            if (s.HasContentType("spreadsheetml.template.main+xml"))
                return FileFormatType.Xltx;
            if (s.HasContentType("ms-excel.template.macroEnabled.main+xml"))
                return FileFormatType.Xltm;
            if (s.HasContentType("ms-excel.addin.macroEnabled.main+xml"))
                return FileFormatType.Xlam;
            if (s.HasContentType("ms-excel.sheet.binary.macroEnabled.main"))
                return FileFormatType.Xlsb;
            // BIFF2/3/4 worksheets start with a BOF record: 09 00, 09 02, 09 04.
            if (s.StartsWith(0x09, 0x00))
                return FileFormatType.Excel2;
            if (s.StartsWith(0x09, 0x02))
                return FileFormatType.Excel3;
            if (s.StartsWith(0x09, 0x04))
                return FileFormatType.Excel4;
            if (!s.IsZip && !s.IsOle && s.Text().Contains("urn:schemas-microsoft-com:office:spreadsheet"))
                return FileFormatType.SpreadsheetML;
            return FileFormatType.Unknown;
        }
    }
}
