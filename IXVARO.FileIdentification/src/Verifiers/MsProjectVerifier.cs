/*
 * Reads project files with Aspose.Tasks and maps the reported format to a WellKnownFileType id,
 * always under OfficeBin. Unlike the Excel and PowerPoint verifiers, it has no extension shortcut
 * and catches no exceptions.
 */
using VELMELIA.GenUtils.Windows;
using IXVARO.FileIdentification.Verifiers;
using System.Collections.Generic;
using System.IO;

namespace IXVARO.FileIdentification.Verifiers
{
    internal class MsProjectVerifier : IFileTypeVerifier2
    {
        public ICollection<FileCategory> AssociatedCategories
            => new[] { FileCategory.OfficeBin, FileCategory.OfficeXml };

        public FileCategory VerifiedCategory { get; private set; }

        public int VerifiedFileType { get; private set; }

        public bool Verify(string fileName, byte[] buffer = null)
        {
            // Reset, so an unmatched format leaves None and Unknown.
            VerifiedCategory = FileCategory.None;
            VerifiedFileType = WellKnownFileType.Unknown;

            using (Stream s = fileName.OpenRead(buffer))
            {
                // Nothing here catches errors from unreadable content, so they propagate to the
                // caller of Verify.
                var formatType = Aspose.Tasks.Project.GetProjectFileInfo(s).ProjectFileFormat;

                switch (formatType)
                {
                    // All four MSPDI variants collapse into the single MsProject id.
                    case Aspose.Tasks.FileFormat.MSPDI:
                    case Aspose.Tasks.FileFormat.MSPDI_2003:
                    case Aspose.Tasks.FileFormat.MSPDI_2007:
                    case Aspose.Tasks.FileFormat.MSPDI_2010:
                        VerifiedFileType = WellKnownFileType.MsProject;
                        VerifiedCategory = FileCategory.OfficeBin;
                        break;
                    case Aspose.Tasks.FileFormat.MSPT97:
                        VerifiedFileType = WellKnownFileType.MsProjectAnsi;
                        VerifiedCategory = FileCategory.OfficeBin;
                        break;
                }
                // Any format not listed in the switch keeps None, which makes this false.
                return VerifiedCategory != FileCategory.None;
            }
        }
    }
}
