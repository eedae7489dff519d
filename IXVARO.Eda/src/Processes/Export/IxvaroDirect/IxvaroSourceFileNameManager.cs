using System;
using System.Collections.Generic;
using IXVARO.Eda.Models;
using IXVARO.FileIdentification;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Builds the filenames and source paths written to IXVARO, recording each document's name so its
    /// children can reuse it as a prefix.
    /// </summary>
    public class IxvaroSourceFileNameManager : IIxvaroSourceFileNameManager
    {
        private readonly Dictionary<string, string> _parentFileNames;
        private readonly IxvaroDocumentWriterConfig _writerConfig;

        public IxvaroSourceFileNameManager(Dictionary<string, string> parentFileNames, IxvaroDocumentWriterConfig writerConfig)
        {
            _parentFileNames = parentFileNames;
            _writerConfig = writerConfig;
        }

        /// <summary>
        /// Documents must arrive parent before child for children to find the parent's name; Add
        /// throws if the same EDA id is named twice.
        /// </summary>
        public string GetIxvaroFileName(ExportLoadFileDocument exportDoc)
        {
            // Build filename for Ixvaro
            string filename = BuildFileNameForIxvaro(exportDoc);
            // Add parent info for children
            _parentFileNames.Add(exportDoc.EdaId.ToString(), filename);

            return filename;
        }

        public string GetIxvaroSourceFile(ExportLoadFileDocument exportDoc)
        {
            // MIME mail store emails use the store path for the top item and their own source file
            // below that.
            if (IsFromMimeMailStore(exportDoc))
            {
                if (exportDoc.Level == 1)
                {
                    // grab mailstore path 
                    var ixvaroUriPos = exportDoc.IxvaroFileUri.IndexOf("://");
                    if (ixvaroUriPos > -1) { return exportDoc.IxvaroFileUri.Substring(ixvaroUriPos + 3); }
                    return exportDoc.IxvaroFileUri;
                }
                return exportDoc.SourceFile;
            }
            else if (exportDoc.MailStoreCat.IsNonMimeMailStore())
            {
                // For non-mime MailStores such as Outlook PST, Lotus NSF7 and BINThe source file (IXVAROSource.SourceFilename) must be a valid directory-like ancestor container hierarchy starting with, and NOT including, the _MailStore FILENAME_ (from EDAFILES, "MailStore" level).
                var startPos = exportDoc.CompositeName.LastIndexOf(exportDoc.MailStoreFilename + "?");
                // Keeps only what follows the last "store?" marker; if the marker is absent the
                // whole composite name is used.
                var subStr = startPos > -1 ? exportDoc.CompositeName.Substring(startPos + exportDoc.MailStoreFilename.Length + 1) : exportDoc.CompositeName;

                startPos = subStr.LastIndexOf("\\");
                // Trims back to the folder including its trailing backslash, so "Inbox\msg" gives
                // "Inbox\"; a name with no backslash is kept whole.
                if (startPos > -1) { subStr = subStr.Substring(0, startPos + 1); }

                if (exportDoc.MailStoreCat.IsNotesStore())
                {
                    // The _source file_ for _any_ document export from a _Lotus Notes MailStore_ , such as NSF7 or BIN, should also be _prepended with the `MailStore FILENAME`._
                    subStr = exportDoc.MailStoreFilename + "\\" + subStr;
                }

                return subStr;
            }

            return exportDoc.SourceFile;
        }
        
        public bool IsEmailFromMailStore(ExportLoadFileDocument exportDoc)
        {
            return exportDoc.IsEmail && exportDoc.MailStoreId > 0;
        }

        public bool IsFromMimeMailStore(ExportLoadFileDocument exportDoc)
        {
            return exportDoc.IsEmail && exportDoc.MailStoreCat.IsMimeMailStore();
        }

        private string BuildFileNameForIxvaro(ExportLoadFileDocument exportDoc)
        {
            // Mime Outlook MSG should come from the MailStore (parent container for the MSG)
            // That way we don't trigger Ixvaro CommsThread while importing MSG.
            if (exportDoc.ParentCat.IsMimeMailStore())
            {
                // Make Ixvaro name from EDA name, but use original filename
                var lastQuesPos = exportDoc.IxvaroFileUri.LastIndexOf("?");
                var subStr = lastQuesPos > -1 ? exportDoc.IxvaroFileUri.Substring(lastQuesPos) : exportDoc.IxvaroFileUri;
                var lastColonPos = subStr.LastIndexOf(":");
                subStr = lastColonPos > -1 ? subStr.Substring(0, lastColonPos) : subStr;

                return $"{exportDoc.MailStoreFilename}{subStr}{FileExtensions.GetFileExtensionSafe(exportDoc.FileName)}";
            }
            else if (IsFromPdfPortfolio(exportDoc))
            {
                // we want to use the last two sub-filenames (question-marked)
                int lastPos;
                lastPos = exportDoc.CompositeName.LastIndexOf('?');
                // Skip to next-to-the-last "?"
                if (lastPos > -1) { lastPos = exportDoc.CompositeName.LastIndexOf('?', lastPos - 1); }
                string fileName = lastPos > -1 ? exportDoc.CompositeName.Substring(lastPos) : exportDoc.CompositeName;

                // Question marks become '^' so the result reads as one filename, for example
                // "^b^c".
                return fileName.Replace('?', '^');
            }
            else if (_writerConfig.UseNestedFilenames && IsFromArchive(exportDoc))
            {
                var exportDocPathParts = exportDoc.CompositeName.Split('?');
                var consolidatedNameEndingWithFile = new List<string> { exportDocPathParts[exportDocPathParts.Length - 1] };
                
                // Walks back from the file and stops at the first step that is not an archive, so
                // only directly nested archive names are kept.
                for(int i = exportDocPathParts.Length - 2; i >= 0; i--)
                {
                    var prevPathStep = exportDocPathParts[i];
                    
                    if (!IsArchiveFile(prevPathStep))
                        break;

                    consolidatedNameEndingWithFile.Insert(0, prevPathStep);
                }    

                return string.Join("?", consolidatedNameEndingWithFile.ToArray());
            }
            else if (exportDoc.IsCompoundChild || // We want convenient sub-names
                    (exportDoc.IsAttachment && !exportDoc.IsEmailAttachment
                     && !exportDoc.ParentCat.IsCommunication()))   // any non-email attachments
            {
                // .MSG attachments need to be kept as EDA name to be cross-referenced to email record
                if (!string.IsNullOrWhiteSpace(exportDoc.IxvaroFileUri))
                {
                    if (exportDoc.IxvaroFileUri.StartsWith("MBX://") || exportDoc.IxvaroFileUri.StartsWith("DBX://"))
                    {
                        var lastQuestionPos = exportDoc.IxvaroFileUri.LastIndexOf("?");
                        // Assumes a '?' and a later ':' in MBX and DBX URIs; without them
                        // Substring gets a negative length and throws.
                        var nextColonPos = exportDoc.IxvaroFileUri.IndexOf(":", lastQuestionPos);

                        var lastPart = exportDoc.IxvaroFileUri.Substring(lastQuestionPos + 1, nextColonPos - lastQuestionPos - 1);
                        var eda = exportDoc.CompositeName;

                        var edaNameIndx = eda.LastIndexOf("?");
                        var fileName = edaNameIndx > -1 ? eda.Substring(edaNameIndx + 1) : eda;

                        return lastPart + "^" + fileName;
                    }
                }

                var parentName = "";

                // A parent named earlier in this run supplies the prefix; otherwise the nearest
                // non-archive ancestor in the composite name is used.
                if (_parentFileNames.ContainsKey(exportDoc.Pid.ToString()))
                {
                    parentName = _parentFileNames[exportDoc.Pid.ToString()];

                    return parentName + "^" + exportDoc.FileName;
                }
                else
                {
                    var ids = exportDoc.CompositeName.Split('?');
                    for (int i = ids.Length - 2; i >= 0; i--)
                    {
                        parentName = ids[i];
                        if (!IsArchiveFile(parentName))
                            return parentName + "^" + exportDoc.FileName;
                    }

                    // Every ancestor was an archive, or there was none, so the plain filename is
                    // used.
                    return exportDoc.FileName;
                }
            }
            else
            {
                return exportDoc.FileName;
            }
        }

        private bool IsArchiveFile(string fileName)
        {
            var extPos = fileName.LastIndexOf('.');
            // A leading dot or no dot means no extension; the extension is matched with its dot
            // and the letter case it has.
            if (extPos < 1)
                return false;

            var ext = fileName.Substring(extPos);
            if (FileCategoryExtensions.ArchiveFileExtensions.Contains(ext))
                return true;
            return false;
        }
        private static bool IsFromPdfPortfolio(ExportDocument exportDoc)
        {
            return exportDoc.ParentCat.Equals(FileCategory.PdfPortfolio);
        }

        private static bool IsFromArchive(ExportDocument exportDoc)
        {
            return exportDoc.ParentCat.IsArchive();
        }
    }
}
