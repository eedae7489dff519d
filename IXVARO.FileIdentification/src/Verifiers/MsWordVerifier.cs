using Aspose.Words;
using VELMELIA.GenUtils.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVARO.FileIdentification.Verifiers
{
    /// <summary>
    /// This verifier is used to disambiguate MS Word 2007 macro-enabled files (.docm, .dotm) from
    /// MS Word 2007 and Word 2003 templates (.dotx, .dot), which use different marker sequences
    /// and two sets different MIME types.
    /// </summary>
    public class MsWordVerifier : IFileTypeVerifier2
    {
        #region Public properties
        public ICollection<FileCategory> AssociatedCategories { get { return (new[] { FileCategory.OfficeBin, FileCategory.OfficeXml }); } }
        public FileCategory VerifiedCategory { get; private set; }
        public int VerifiedFileType { get; private set; }
        #endregion

        #region Static data
        /// <summary>
        /// File extensions which seem to be mislabeled.
        /// </summary>
        public static readonly ICollection<string> MisidentifiedExtensions = new[] { "docm", "dotm", "dotx" };
        #endregion

        #region Public methods
        /// <summary>
        /// Results are reset before detection so a thrown or unmapped format leaves None and
        /// Unknown rather than values from an earlier call on this instance.
        /// </summary>
        public bool Verify(string fileName, byte[] buffer = null)
        {
            VerifiedCategory = FileCategory.None;
            VerifiedFileType = WellKnownFileType.Unknown;

            LoadFormat format = GetFileFormat(fileName, buffer);

            // Formats outside the six Word cases leave the category at None, so Verify returns
            // false for them.
            switch (format)
            {
                case LoadFormat.Doc:
                    VerifiedFileType = WellKnownFileType.MsWord972003Ole;
                    VerifiedCategory = FileCategory.OfficeBin;
                    break;
                case LoadFormat.Dot:
                    VerifiedFileType = WellKnownFileType.MsWord972003Template;
                    VerifiedCategory = FileCategory.OfficeBin;
                    break;
                case LoadFormat.Docx:
                    VerifiedFileType = WellKnownFileType.MsWord20072010OpenXml;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case LoadFormat.Docm:
                    VerifiedFileType = WellKnownFileType.MsWord20072010WithMacros;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case LoadFormat.Dotx:
                    VerifiedFileType = WellKnownFileType.MsWord20072010Template;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
                case LoadFormat.Dotm:
                    VerifiedFileType = WellKnownFileType.MsWord20072010MacrosTemplate;
                    VerifiedCategory = FileCategory.OfficeXml;
                    break;
            }

            return VerifiedCategory != FileCategory.None;
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// This uses Aspose to detect the filetype. For odd file extensions docm|dotm|dotx where the data format
        /// does not associated with the file extension Aspose's detect file format will not call it a known format and will miss them.
        /// In some cases these types of files have been seen to not be readable inside Word.
        /// This method will work around that by using Enum.TryParse to convert the extension to a LoadFormat enum member
        /// instead of passing the file to detect file format.
        /// </summary>
        /// <param name="fileName">File to identify.</param>
        /// <param name="buffer">Optional bytes from the source file.</param>
        /// <returns>Aspose LoadFormat identified.</returns>
        private static LoadFormat GetFileFormat(string fileName, byte[] buffer)
        {
            // Trimming the leading dot and lower-casing lets the extension be matched against
            // MisidentifiedExtensions and parsed as a LoadFormat member name.
            string ext = FileExtensions.GetFileExtensionSafe(fileName)?.TrimStart('.').ToLower();
            LoadFormat format;
            // Only docm, dotm and dotx bypass content detection; every other extension, an empty
            // one, or one that fails to parse falls through to reading the file.
            if (string.IsNullOrEmpty(ext) || !MisidentifiedExtensions.Contains(ext) || !Enum.TryParse(ext, true, out format))
            {
                // The buffer, when supplied, is read instead of the file on disk.
                using (Stream stream = fileName.OpenRead(buffer))
                {
                    format = FileFormatUtil.DetectFileFormat(stream).LoadFormat;
                }
            }
            return format;
        }
        #endregion
    }
}
