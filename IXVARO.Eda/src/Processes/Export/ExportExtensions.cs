/*
 * Supplies extension methods used while exporting: case-insensitive tests of a file name's
 * trailing extension against short email and HTML lists, builders of native, text and TIFF output
 * paths from a document's root directory, subdirectory and file title, and adjustments that make a
 * document report a file type different from its stored metadata.
 */
using System.IO;
using System.Linq;
using IXVARO.FileIdentification;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Processes.Export
{
    public static class ExportExtensions
    {
        private static readonly string[] EmailExtensions = new[] { ".msg", ".lnd", ".eml" };
        private static readonly string[] HtmlExtensions = new[] { ".htm", ".html" };

        /// <summary>
        /// Matches the suffix with its dot, ignoring case, so "Mail.EML" qualifies but "mailmsg"
        /// does not; null or empty input gives false.
        /// </summary>
        public static bool IsEmailExtension(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            return EmailExtensions.Any(ext => fileName.EndsWith(ext, System.StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsHtmlExtension(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            return HtmlExtensions.Any(ext => fileName.EndsWith(ext, System.StringComparison.OrdinalIgnoreCase));
        }

        public static string GetEdaNativeFilePath(this ExportLoadFileDocument exportDoc)
        {
            return Path.Combine(exportDoc.ExportRootDirectory, exportDoc.ExportSubDirectory, exportDoc.ExportNativeFileTitle);
        }
        
        public static string GetEdaTextFilePath(this ExportLoadFileDocument exportDoc)
        {
            return Path.Combine(exportDoc.ExportRootDirectory, exportDoc.ExportSubDirectory, exportDoc.ExportTextFileTitle);
        }
        
        public static string GetEdaTiffFilePath(this ExportLoadFileDocument exportDoc)
        {
            // The TIFF name comes from ExportNumber rather than a stored title, so ExportNumber
            // "X0001" yields root\sub\X0001.tiff.
            return Path.Combine(exportDoc.ExportRootDirectory, exportDoc.ExportSubDirectory, exportDoc.ExportNumber + ".tiff");
        }

        public static int GetSourceAppFileType(this ExportLoadFileDocument exportDoc)
        {
            // The ".err" check is case-sensitive; a matching title reports the text file type in
            // place of FileType.
            if (exportDoc.ExportNativeFileTitle.EndsWith(".err"))
                return WellKnownFileType.TextFile;

            return exportDoc.FileType;
        }

        public static void OverrideExportedValuesForEmails(this ExportLoadFileDocument doc)
        {
            if (!doc.IsEmail)
                return;

            var ext = doc.ExportNativeFileTitle.GetFileExtensionSafe();
            // An ordinal substring test, so ".htm", ".html" and ".mht" all switch the email to
            // HTML type, extension and description values.
            if (ext.Contains("htm") || ext.Contains("mht"))
            {
                doc.FileType = WellKnownFileType.HyperTextMarkupLanguage;
                doc.FileExtension = ext.Substring(1);
                doc.FileDescription = "HyperText Markup Language";
                if (doc.MailStoreCat.IsNonMimeMailStore())
                {
                    doc.FileName = doc.FileName.StripExtension() + ext;
                }
            }
        }
    }
}
