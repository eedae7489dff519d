/*
 * Writes an XML load file of documents, their tags, exported files and source locations, and then
 * folder and attachment relationship sections. OnSetup opens a new XmlWriter and leaves Root,
 * Batch and Documents open. Each OnWriteDocument call writes one Document element and keeps in
 * memory the custodian and source folder, plus a child and parent pair for each attachment.
 * Dispose closes Documents, writes Folders and Relationships from that stored state, and closes
 * the writer, which ends the elements still open. Text from documents passes through InvalidXml,
 * which removes characters that XML 1.0 does not allow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IXVARO.Eda;
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;
using IXVARO.FileIdentification;

namespace IXVARO.Eda.Processes.Export.LoadFiles
{
    public sealed class Edrm : LoadFile
    {
        /// <summary>
        /// The pattern matches a character outside tab, LF, CR, U+0020 to U+D7FF and U+E000 to
        /// U+FFFD, or a high surrogate with no low surrogate after it, or a low surrogate with no
        /// high surrogate before it. Surrogates are put in the allowed class so that only unpaired
        /// halves are removed and valid pairs stay.
        /// </summary>
        private const string Spec = "[^" +
                                    "\\u0009" + // CHARACTER TABULATION
                                    "\\u000A" + // LINE FEED (LF)
                                    "\\u000D" + // CARRIAGE RETURN (CR)
                                    "\\u0020-\\uD7FF" +
                                    "\\uE000-\\uFFFD" +
                                    "\\uD800-\\uDFFF" + // surrogates; unpaired halves are matched below
                                    "]" +
                                    "|[\\uD800-\\uDBFF](?![\\uDC00-\\uDFFF])" +
                                    "|(?<![\\uD800-\\uDBFF])[\\uDC00-\\uDFFF]";

        /// <summary>
        /// One compiled instance is shared by all writers, since the pattern is run on nearly every
        /// value written.
        /// </summary>
        private static readonly Regex InvalidXml = new Regex(Spec, RegexOptions.Compiled);

        /// <summary>
        /// Maps a custodian\source path to the EdaIds filed under it; it is filled per document and
        /// written only once, in WriteFoldersElement during Dispose.
        /// </summary>
        private readonly Dictionary<string, List<int>> _folders = new Dictionary<string, List<int>>();
        /// <summary>
        /// Each pair is the attachment's EdaId first and its FamilyPid second, as
        /// WriteRelationshipsElement reads them.
        /// </summary>
        private readonly List<Tuple<int, int>> _relationships;
        /// <summary>
        /// Both maps are filled in OnSetup and read in WriteTagsElement, so tags depend on Setup
        /// running first.
        /// </summary>
        private Dictionary<string, string> _tagNameMap;
        private Dictionary<string, string> _tagTypeMap;
        private System.Xml.XmlWriter _writer;
        public Edrm(IEdaCase parentCase, IXVARO.EdaData.Exports.Export export, string targetFileName)
            : base(parentCase, export, targetFileName)
        {
            _relationships = new List<Tuple<int, int>>();
        }

        public static string FileExtension
        {
            get
            {
                return "xml";
            }
        }

        public override string FormatName
        {
            get { return ExportTargets.Edrm.ToString(); }
        }

        public static Dictionary<string, string> GetTagNameMap()
        {
            // Maps field names to the tag names written out; both "EmailSubject" and "Subject"
            // become "#Subject". Fields not listed here fall back to their Alias in
            // WriteTagsElement.
            return new Dictionary<string, string>
            {
                {"From", "#From"},
                {"To", "#To"},
                {"CC", "#CC"},
                {"BCC", "#BCC"},
                {"EmailSubject", "#Subject"},
                {"Headers", "#Headers"},
                {"Sent", "#DateSent"},
                {"Received", "#DateReceived"},
                {"HasAttachments", "#HasAttachments"},
                {"Attach", "#AttachmentNames"},
                {"UnRead", "#ReadFlag"},
                {"Importance", "#ImportanceFlag"},
                {"MsgClass", "#MessageClass"},
                {"FileName", "#FileName"},
                {"FileExtension", "#FileExtension"},
                {"Size", "#FileSize"},
                {"Created", "#DateCreated"},
                {"LastMod", "#DateModified"},
                {"LastPrint", "#DatePrinted"},
                {"Title", "#Title"},
                {"Subject", "#Subject"},
                {"Author", "#Author"},
                {"Organization", "#Company"},
                {"Categories", "#Category"},
                {"Keywords", "#Keywords"},
                {"Comments", "#Comments"},
            };
        }

        public static Dictionary<string, string> GetTagTypeMap()
        {
            var ret = new Dictionary<string, string>();
            // When ExportDocument.AllFields holds the same name more than once, the ContainsKey
            // check keeps the first field's type.
            foreach (var f in ExportDocument.AllFields)
            {
                if (!ret.ContainsKey(f.Name))
                {
                    ret.Add(f.Name, TagTypeFromFieldType(f.FieldType));
                }
            }
            return ret;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Documents is the innermost open element here, so the first WriteEndElement
                // closes it, and Folders and Relationships then land inside Batch. The folder and
                // relationship data is written only on an explicit Close, not from the finalizer.
                if (_writer != null)
                {
                    _writer.WriteEndElement();
                    WriteFoldersElement();
                    WriteRelationshipsElement();
                    // Close also ends the Batch and Root elements still open and, because
                    // CloseOutput is set, closes the file.
                    _writer.Close();
                    _writer = null;
                }
            }

            base.Dispose(disposing);
        }

        protected override void OnSetup()
        {
            _tagTypeMap = GetTagTypeMap();
            _tagNameMap = GetTagNameMap();

            var businessName = Export.Name;
            // forAppend is false, so the target file is created or overwritten.
            _writer = OpenWriter(forAppend: false, targetFileName:TargetFileName);
            // WriteStartDocument writes no XML declaration, because OpenWriter sets
            // OmitXmlDeclaration.
            _writer.WriteStartDocument();
            _writer.WriteStartElement("Root");
            _writer.WriteAttributeString("MajorVersion", "1");
            _writer.WriteAttributeString("MinorVersion", "0");
            _writer.WriteAttributeString("Description", string.Format("Compliance Load File: {0}", ParentCase.Properties.Name));
            _writer.WriteStartElement("Batch");
            _writer.WriteAttributeString("name", businessName);
            _writer.WriteStartElement("Documents");
            // Flushing puts the opening elements on disk before any document is written.
            _writer.Flush();
        }

        protected override void OnWriteDocument(ExportLoadFileDocument document)
        {
            // The custodian and source are made into safe Windows names with space replacement and
            // joined by Path.Combine. A custodian "CustA" and source "Mailbox" give the key
            // "CustA\Mailbox", which WriteFoldersElement later splits on the backslash.
            var safeCustodian = document.Custodian.ToSafeWindowsFileName(" ");
            var safeSource = document.Source.ToSafeWindowsFileName(" ");
            var folder = System.IO.Path.Combine(safeCustodian, safeSource);

            if (!_folders.ContainsKey(folder))
            {
                _folders.Add(folder, new List<int>());
            }

            _folders[folder].Add(document.EdaId);

            // Only attachments are recorded, with FamilyPid as the parent id, so
            // WriteRelationshipsElement lists only attachment links.
            if (document.IsAttachment)
            {
                _relationships.Add(
                    Tuple.Create(document.EdaId, document.FamilyPid)
                );
            }

            _writer.WriteStartElement("Document");
            _writer.WriteAttributeString("DocID", document.EdaId.ToString());
            _writer.WriteAttributeString("DocType", document.IsEmail ? "Message" : "File");
            _writer.WriteAttributeString("MimeType", document.MimeType);

            WriteTagsElement(document);
            // The Files element is left out entirely when neither the native nor the text file was
            // exported.
            if (document.NativeFileExported || document.TextFileExported)
                WriteFilesElement(document);
            WriteLocationsElement(document);

            _writer.WriteEndElement();
            // Flushing after each document keeps everything written so far on disk if the export
            // stops partway.
            _writer.Flush();
        }


        private static XmlWriter OpenWriter(bool forAppend, string targetFileName)
        {
            var settings = new XmlWriterSettings
            {
                Indent = true,
                Encoding = Encoding.UTF8,
                CloseOutput = true,
                NewLineChars = Environment.NewLine,
                OmitXmlDeclaration = true,
            };

            // In append mode the stream is placed at the start of a trailing "</Root>" so new
            // content writes over it. This needs the file to end exactly with those bytes, with
            // nothing after them.
            if (forAppend)
            {
                //remove the exisiting closing node
                var buffer = Encoding.UTF8.GetBytes("</Root>");
                var stream = File.OpenWrite(targetFileName);
                stream.Seek(-buffer.Length, SeekOrigin.End);

                return XmlWriter.Create(stream, settings);
            }

            return XmlWriter.Create(targetFileName, settings);
        }

        private static string TagTypeFromFieldType(ExportFieldTypes fieldType)
        {
            switch (fieldType)
            {
                case ExportFieldTypes.Boolean:
                    return "Boolean";
                case ExportFieldTypes.DateTime:
                    return "DateTime";
                case ExportFieldTypes.Numeric:
                    return "Integer";
                case ExportFieldTypes.LongNumeric:
                    return "LongInteger";
                default:
                    return "Text";
            }
        }

        /// <summary>
        /// The value is formatted with the case's time zone and the configured date format, then
        /// stripped of invalid characters before the flag fields are converted.
        /// </summary>
        private string GetTagValue(ExportField field, ExportLoadFileDocument document)
        {
            string val = InvalidXml.Replace(document.GetValue(field, ParentCase.Properties.TimeZoneId, this.Export.GetExportConfig().EdrmDateTimeFormat), "");
            if (field.Name == "UnRead")
            {
                // An UnRead value of "1" gives a read flag of "No", and any other value gives
                // "Yes". Because of this, an empty UnRead value becomes "Yes" and is never skipped
                // as blank.
                val = val == "1" ? "No" : "Yes";
            }
            else if (field.Name == "Importance")
            {
                // Only the exact text "High" counts as important; every other value, empty
                // included, gives "No".
                val = val == "High" ? "Yes" : "No";
            }
            else if (field.FieldType == ExportFieldTypes.Boolean)
            {
                // Other boolean fields give "Yes" only for "1", so they also always produce a
                // non-blank value.
                val = val == "1" ? "Yes" : "No";
            }

            return val;
        }

        private void WriteFilesElement(ExportLoadFileDocument document)
        {
            _writer.WriteStartElement("Files");

            if(document.NativeFileExported)
                WriteNativeFileElement(document);

            if(document.TextFileExported)
                WriteTextFileElement(document);


            _writer.WriteEndElement();
        }

        private void WriteFoldersElement()
        {
            const char DirSep = '\\';

            _writer.WriteStartElement("Folders");
            foreach (KeyValuePair<string, List<int>> folder in _folders)
            {
                // Each path part becomes a nested Folder element that names the part before it as
                // its parent. "CustA\Mailbox" gives a Folder "CustA" containing a Folder "Mailbox"
                // with FolderParentName "CustA", and the document ids go inside the innermost one.
                string[] parts = folder.Key.Split(new[] { DirSep }, StringSplitOptions.RemoveEmptyEntries);
                string parent = "";
                foreach (string part in parts)
                {
                    _writer.WriteStartElement("Folder");
                    if (!string.IsNullOrEmpty(parent))
                    {
                        _writer.WriteAttributeString("FolderParentName", InvalidXml.Replace(parent, ""));
                    }
                    _writer.WriteAttributeString("FolderName", InvalidXml.Replace(part, ""));

                    parent = part;
                }
                foreach (int docId in folder.Value)
                {
                    _writer.WriteStartElement("Document");
                    _writer.WriteAttributeString("DocId", docId.ToString());
                    _writer.WriteEndElement();
                }

                // One end element is written per part so the nesting opened above is closed. A key
                // with no parts writes its Document elements straight under Folders.
                foreach (string part in parts)
                {
                    _writer.WriteEndElement();
                }
            }

            _writer.WriteEndElement();
        }

        private void WriteLocationsElement(ExportLoadFileDocument document)
        {
            _writer.WriteStartElement("Locations");
            _writer.WriteStartElement("Location");
            _writer.WriteStartElement("Custodian");
            _writer.WriteValue(InvalidXml.Replace(document.Custodian, ""));
            _writer.WriteEndElement();

            _writer.WriteStartElement("LocationURI");
            // && binds tighter than ||, so the condition reads as a mail-store email, or a UFDR
            // communication.
            if (document.Originator.IsMailStore() && document.FileCat.IsEmail() ||
                document.Originator.IsUfdr() && document.FileCat.IsCommunication())
            {
                //for emails, put the entryId in there so the indexer can extract it
                if(document.Level==1){
                    // Top-level items get their EntryId after the path; a path "C:\x.pst" with
                    // EntryId "ABC" gives "file:C:\x.pst:ABC". Only the path is stripped of
                    // invalid characters.
                    _writer.WriteValue(string.Format("file:{0}:{1}", InvalidXml.Replace(document.NativeFilePath, ""), document.EntryId));
                } else {
                    _writer.WriteValue(string.Format("file:{0}", InvalidXml.Replace(document.NativeFilePath, "")));
                }
            }
            else
            {
                _writer.WriteValue(string.Format("file:{0}", InvalidXml.Replace(document.NativeFilePath, "")));
            }
            _writer.WriteEndElement();

            _writer.WriteEndElement();
            _writer.WriteEndElement();
        }

        private void WriteNativeFileElement(ExportLoadFileDocument document)
        {
            _writer.WriteStartElement("File");
            _writer.WriteAttributeString("FileType", "Native");
            _writer.WriteStartElement("ExternalFile");
            _writer.WriteAttributeString("FilePath", InvalidXml.Replace(document.ExportSubDirectory, ""));
            _writer.WriteAttributeString("FileName", InvalidXml.Replace(document.ExportNativeFileTitle, ""));
            // The native file entry carries the document's MD5 hash, and the text entry in
            // WriteTextFileElement uses TextHash instead.
            _writer.WriteAttributeString("Hash", document.Md5Hash);
            _writer.WriteEndElement();
            _writer.WriteEndElement();
        }

        private void WriteRelationshipsElement()
        {
            // The Relationships element is written only when at least one attachment was recorded.
            if (_relationships.Count == 0)
            {
                return;
            }

            _writer.WriteStartElement("Relationships");
            foreach (Tuple<int, int> relationship in _relationships)
            {
                _writer.WriteStartElement("Relationship");
                _writer.WriteAttributeString("ChildDocId", relationship.Item1.ToString());
                _writer.WriteAttributeString("ParentDocId", relationship.Item2.ToString());
                _writer.WriteAttributeString("Type", "Attachment");
                _writer.WriteEndElement();
            }

            _writer.WriteEndElement();
        }

        private void WriteTagsElement(ExportLoadFileDocument document)
        {
            // With no export fields the Tags element is left out. With fields whose values are all
            // blank, an empty Tags element is still written.
            if (!ExportFields.Any())
            {
                return;
            }

            _writer.WriteStartElement("Tags");
            foreach (ExportField field in ExportFields)
            {
                string at;
                // Fields in the Tags category are always typed Boolean. Other fields take their
                // type from the map and fall back to "Text" for names it does not hold.
                if (field.FieldCategory != FieldCategory.Tags)
                {
                    at = _tagTypeMap.GetValueOrDefault(field.Name) ?? "Text";
                }
                else
                {
                    at = "Boolean";
                }

                string an = _tagNameMap.GetValueOrDefault(field.Name) ?? field.Alias;

                string val = GetTagValue(field, document);

                // Blank values are left out, so a document's Tags lists only the fields that have
                // content.
                if (!string.IsNullOrWhiteSpace(val))
                {
                    _writer.WriteStartElement("Tag");
                    _writer.WriteAttributeString("TagName", an);
                    _writer.WriteAttributeString("TagDataType", at);
                    _writer.WriteAttributeString("TagValue", val);
                    _writer.WriteEndElement();
                }
            }

            _writer.WriteEndElement();
        }


        private void WriteTextFileElement(ExportLoadFileDocument document)
        {
            _writer.WriteStartElement("File");
            _writer.WriteAttributeString("FileType", "Text");
            _writer.WriteStartElement("ExternalFile");
            _writer.WriteAttributeString("FilePath", InvalidXml.Replace(document.ExportSubDirectory, ""));
            _writer.WriteAttributeString("FileName", InvalidXml.Replace(document.ExportTextFileTitle, ""));
            // The text file is described with TextHash, while the native file above uses Md5Hash.
            _writer.WriteAttributeString("Hash", document.TextHash);
            _writer.WriteEndElement();
            _writer.WriteEndElement();
        }
    }
}
