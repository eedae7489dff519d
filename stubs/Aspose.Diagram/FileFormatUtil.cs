// Stand-in for Aspose.Diagram's FileFormatUtil.DetectFileFormat: a compound file holding a
// VisioDocument stream is VSD (its version is not read: reported as VSD_2003), a package with
// visio/ parts is VSDX.
using AsposeStandIn;
using System.IO;
using System.Linq;

namespace Aspose.Diagram
{
    public enum LoadFileFormat { Unknown, VSD_2000, VSD_2003, VSDX }

    public class FileFormatInfo
    {
        internal FileFormatInfo(LoadFileFormat loadFormat)
        {
            LoadFormat = loadFormat;
        }

        public LoadFileFormat LoadFormat { get; }
    }

    public static class FileFormatUtil
    {
        public static FileFormatInfo DetectFileFormat(Stream stream)
        {
            var s = new FormatSniff(stream);
            if (s.HasOleStream("VisioDocument"))
                return new FileFormatInfo(LoadFileFormat.VSD_2003);
            if (s.IsZip && s.ZipParts.Any(p => p.StartsWith("visio/")))
                return new FileFormatInfo(LoadFileFormat.VSDX);
            return new FileFormatInfo(LoadFileFormat.Unknown);
        }
    }
}
