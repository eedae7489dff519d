/*
 * Detects Visio drawings with Aspose.Diagram and maps three load formats to WellKnownFileType ids.
 * The two legacy VSD formats go under OfficeBin and VSDX goes under OfficeXml.
 */
using IXVARO.FileIdentification.Verifiers;
using System.Collections.Generic;
using System.IO;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.FileIdentification.Verifiers
{
    internal class MsVisioVerifier : IFileTypeVerifier2
    {
        public ICollection<FileCategory> AssociatedCategories
            => new[] { FileCategory.OfficeBin, FileCategory.OfficeXml };

        public FileCategory VerifiedCategory { get; private set; }

        public int VerifiedFileType { get; private set; }

        public bool Verify(string fileName, byte[] buffer = null)
        {
            // Reset first, so only a matched case changes these values.
            VerifiedCategory = FileCategory.None;
            VerifiedFileType = WellKnownFileType.Unknown;

            using (Stream s = fileName.OpenRead(buffer))
            {
                var formatType = Aspose.Diagram.FileFormatUtil.DetectFileFormat(s).LoadFormat;

                switch (formatType)
                {
                    // VSD_2000 maps to MsVisio34 and VSD_2003 maps to MsVisio2, so the id names do
                    // not mirror the format names.
                    case Aspose.Diagram.LoadFileFormat.VSD_2000: // v3-v4
                        VerifiedFileType = WellKnownFileType.MsVisio34;
                        VerifiedCategory = FileCategory.OfficeBin;
                        break;
                    case Aspose.Diagram.LoadFileFormat.VSD_2003: // v5-2003
                        VerifiedFileType = WellKnownFileType.MsVisio2;
                        VerifiedCategory = FileCategory.OfficeBin;
                        break;
                    case Aspose.Diagram.LoadFileFormat.VSDX: // 2013
                        VerifiedFileType = WellKnownFileType.MsVisio2013OpenXml;
                        VerifiedCategory = FileCategory.OfficeXml;
                        break;
                }

                // Any other detected format keeps None and gives false, and exceptions from
                // opening or detection propagate uncaught.
                return VerifiedCategory != FileCategory.None;
            }
        }
    }
}
