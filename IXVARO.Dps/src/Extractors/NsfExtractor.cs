/*
 * Turns one note inside a Notes database file into message content, or hands it to NsfItemExpander
 * for item extraction. NavigateToMessage must run first on each call: it keeps the open database,
 * the current note and its DXL wrapper in fields, and reloads them only when the file name or the
 * navigator's locator changes. ExtractMessageContent fills in the message class, type-specific
 * metadata, body format, text and HTML. It then tries to place inline images into the HTML. It
 * first uses attachments read through the Notes API, and only falls back to picture elements in
 * the DXL when that yields none. Close releases the DXL wrapper and database held in these fields.
 */
using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Domino;
using IXVARO.Dps.Mail.Notes;
using IXVARO.Dps.Mail;
using IXVARO.FileIdentification;
using VELMELIA.GenUtils.Windows;
using VELMELIA.GenUtils.Util;
using VELMELIA.Logging;

namespace IXVARO.Dps.Extractors
{
    public class NsfExtractor : ExtractorBase
    {
        /// <summary>
        /// Used only by IsImageAttachment to decide from name and bytes whether an attachment is an
        /// image.
        /// </summary>
        private readonly IFileIdentificationProvider _fiProvider = FileIdentificationFactory.CreateFileIdentificationProvider();
        private readonly NsfItemExpander _nsfItemExpander = new NsfItemExpander();

        /// <summary>
        /// A full garbage collection is forced when a note is replaced while the count of notes
        /// read is a multiple of this value.
        /// </summary>
        private const int NoteGcInterval = 100;
        private NotesDatabaseManager _db;
        private NoteWrapper _dxl;
        private NotesDocument _note;
        private int _notesRead;
        
        /// <summary>
        /// The setter also pushes the value to the item expander, so both objects always use the
        /// same ingestion tool.
        /// </summary>
        public override PstIngestionTools PstIngestionTool
        {
            set
            {
                base.PstIngestionTool = value;
                _nsfItemExpander.PstExpanderOptions.PstIngestionTool = value;
            }
            get
            {
                return base.PstIngestionTool;
            }
        }
        /// <summary>
        /// Like PstIngestionTool, the setter forwards the value to the expander; GetEmbeddedBytes
        /// also writes its temporary files here.
        /// </summary>
        public override string TempDirectory {
            set 
            {
                base.TempDirectory = value;
                _nsfItemExpander.TempDirectory = value;
            }
            get 
            {
                return base.TempDirectory;
            }
        }

        /// <summary>
        /// An endpoint locator means the note itself was requested, which this method rejects.
        /// Otherwise the navigator moves one point deeper, and the loaded DXL is given to the
        /// expander to resolve the rest of the path.
        /// </summary>
        public override void Extract(string fileName, UriNavigator navigator)
        {
            NavigateToMessage(fileName, navigator);
            if (navigator.IsEndPoint) {
                throw new NotImplementedException("Cannot save note to file yet");
            }
            
            navigator.CurrentPointIndex++;
            _nsfItemExpander.ExtractFile(_dxl, navigator);
        }

        public override MessageContent ExtractMessageContent(string fileName, UriNavigator navigator)
        {
            NavigateToMessage(fileName, navigator);
            var messageContent = new MessageContent();
            messageContent.MessageClass = NsfExpander.GetMessageClass(_note);
            // The mapped class selects which extended metadata reader runs; classes matching none
            // of these branches get no extended metadata.
            var messageClany = DpsEmail.GetMessageClassMapping(messageContent.MessageClass);
            if (messageClany == MessageClassMappings.Task) {
                messageContent.ExtendedMetadata = NsfExpander.GetTaskData(_note);
            }
            else if (messageClany == MessageClassMappings.Rule) {
                messageContent.ExtendedMetadata = NsfExpander.GetRuleData(_note);
            }
            else if (messageClany == MessageClassMappings.Group) {
                messageContent.ExtendedMetadata = NsfExpander.GetGroupData(_note);
            }
            else if (messageClany == MessageClassMappings.Account) {
                messageContent.ExtendedMetadata = NsfExpander.GetAccountData(_note);
            }
            else if (messageClany == MessageClassMappings.Contact) {
                messageContent.ExtendedMetadata = NsfExpander.GetContactData(_note);
            }
            else if (messageClany.IsAppointment()) {
                messageContent.ExtendedMetadata = NsfExpander.GetAppointmentData(_note);
            }
            
            // When no body item is found, BodyFormat keeps the value MessageContent was
            // constructed with.
            var notesBodyItem = NsfExpander.GetNotesBodyItem(_note);
            if (notesBodyItem != null) {
                if (notesBodyItem.type == IT_TYPE.RICHTEXT) {
                    messageContent.BodyFormat = MessageBodyFormats.Rtf;
                } else if (notesBodyItem.type == IT_TYPE.HTML) {
                    messageContent.BodyFormat = MessageBodyFormats.Html;
                } else if (notesBodyItem.type == IT_TYPE.MIME_PART) {
                    messageContent.BodyFormat = MessageBodyFormats.Text;
                } else {
                    messageContent.BodyFormat = MessageBodyFormats.Text;
                }
            }
            
            // The text from the body item wins. Plain text pulled from the DXL is used only when
            // that text is null or whitespace, while the DXL HTML is always assigned.
            messageContent.TextBody = NsfExpander.GetPlainTextFromBodyItem(notesBodyItem);
            var plainText = "";
            var html = "";
            NsfExpander.GetContentFromDxl(_dxl, out plainText, out html);
            
            messageContent.HtmlBody = html;
            if (string.IsNullOrWhiteSpace(messageContent.TextBody)) {
                messageContent.TextBody = plainText;
            }

            // The DXL string is built even when it is not stored, because the picture fallback
            // below parses it.
            var rawDxl = GetDxlString(_dxl);
            if (ExtractDxlWithMessageContent) {
                messageContent.Dxl = rawDxl;
            }

            try {
                // An API attachment list that is not empty ends processing here, so DXL pictures
                // are never added on top of API images.
                var inlineAttachments = GetInlineAttachments(_dxl.Note);
                if (inlineAttachments != null && inlineAttachments.Any()) {
                    CreateHTMLForAPIEmbeddedImages(messageContent, inlineAttachments);
                    return messageContent;
                }
                
                if (!string.IsNullOrEmpty(rawDxl)) {
                    XmlNamespaceManager namespaceManager;
                    var nodeList = GetInlineAttachmentsDXL(rawDxl, out namespaceManager);
                    if (nodeList.Count > 0) {
                        CreateHTMLForDXLEmbeddedImages(messageContent, nodeList, namespaceManager);
                    }
                }
            } catch (Exception ex) {
                Log.Error("Error extracting inline images for " + fileName + ": " + ex.ToLogMessage(20));
            }
            
            return messageContent;
        }

        /// <summary>
        /// Serializes the wrapper's DXL document as indented XML; a null wrapper gives an empty
        /// string, which later skips the DXL picture path.
        /// </summary>
        internal static string GetDxlString(NoteWrapper nw)
        {
            if (nw != null) {
                var writerSettings = new XmlWriterSettings();
                writerSettings.Indent = true;
                using (var sr = new StringWriter()) {
                    using (var xw = XmlWriter.Create(sr, writerSettings)) {
                        nw.DxlDocument.WriteTo(xw);
                        xw.Flush();
                        return sr.GetStringBuilder().ToString();
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Disposes the wrapper before the database that owns the note; the note itself is only
        /// dereferenced.
        /// </summary>
        protected override void Close()
        {
            if (_dxl != null) {
                _dxl.Dispose();
                _dxl = null;
            }
            if (_note != null) {
                _note = null;
            }
            if (_db != null) {
                _db.Dispose();
                _db = null;
            }
        }

        /// <summary>
        /// Converts the body to HTML, clears the text body and records every image by its
        /// attachment name. For each image in turn, the first remaining [IMAGE] placeholder,
        /// matched case-insensitively, is replaced with an img tag. When no placeholder is left,
        /// the tag goes just before the closing body tag. If that tag is missing too, the image
        /// stays in Images but is not referenced in the HTML.
        /// </summary>
        private void CreateHTMLForAPIEmbeddedImages(MessageContent messageContent, IEnumerable<Tuple<string, byte[]>> embeddedImages)
        {
            MessageConverter.TextToHtml(messageContent);
            messageContent.BodyFormat = MessageBodyFormats.Html;
            messageContent.TextBody = null;
            if (messageContent.Images == null) {
                messageContent.Images = new List<MessageContent.EmbeddedImage>();
            }
            messageContent.Images.AddRange(embeddedImages.Select(img => new MessageContent.EmbeddedImage {
                ContentLocation = img.Item1,
                Data = img.Item2,
                FileExtension = FileExtensions.GetFileExtensionSafe(img.Item1)
            }));
            
            var imagePlaceHolderRegex = new Regex(@"\[IMAGE\]", RegexOptions.IgnoreCase);
            var bodyEndTagRegex = new Regex(@"\<\/BODY\>", RegexOptions.IgnoreCase);
            
            foreach (var img in embeddedImages) {
                if (!imagePlaceHolderRegex.Match(messageContent.HtmlBody).Success) {
                    var match = bodyEndTagRegex.Match(messageContent.HtmlBody);
                    if (match.Success) {
                        messageContent.HtmlBody = messageContent.HtmlBody.Insert(match.Index, GetImgTag(img.Item1));
                    }
                }
                else {
                    messageContent.HtmlBody = imagePlaceHolderRegex.Replace(messageContent.HtmlBody, GetImgTag(img.Item1), 1);
                }
            }
        }

        private void CreateHTMLForDXLEmbeddedImages(MessageContent messageContent, XmlNodeList nodeList, XmlNamespaceManager namespaceManager)
        {
            MessageConverter.TextToHtml(messageContent);
            messageContent.BodyFormat = MessageBodyFormats.Html;
            messageContent.TextBody = null;
            if (messageContent.Images == null) {
                messageContent.Images = new List<MessageContent.EmbeddedImage>();
            }
            
            // Numbers only pictures that contain text data, so names run image1, image2 and so on
            // without gaps.
            int imageCount = 1;
            foreach (XmlNode imageNode in nodeList.Cast<XmlNode>()) {
                // The first child's element name becomes the extension, so a child named gif gives
                // image1.gif.
                var extension = imageNode.ChildNodes[0].LocalName;
                var base64Pic = imageNode.SelectSingleNode(".//text()");
                
                if (base64Pic != null) {
                    var binData = Convert.FromBase64String(base64Pic.InnerText);
                    var src = $"image{imageCount++}.{extension}";
                    messageContent.Images.Add(new MessageContent.EmbeddedImage {
                        ContentLocation = src,
                        Data = binData,
                        FileExtension = $".{extension}"
                    });
                    
                    var imgInserted = false;
                    // Anchors the image to text from a paragraph that precedes the picture in the
                    // DXL.
                    var afterNode = imageNode.SelectSingleNode("./preceding::dxl:par//text()", namespaceManager);
                    if (afterNode != null) {
                        var lastText = afterNode.InnerText;
                        // Long anchors are cut to 500 characters before being used in the XPath
                        // and regex.
                        if (lastText.Length > 500) {
                            lastText = lastText.Substring(0, 500);
                        }
                        // An XPath that fails to compile or run leaves the count at 0, which sends
                        // the image to the body-end fallback.
                        var matchingNodesCount = 0;
                        try {
                            matchingNodesCount = imageNode.SelectNodes($"./preceding::dxl:par//text()[.={ToXPathLiteral(lastText)}]", namespaceManager).Count;
                        } catch (Exception) { }
                        
                        // The anchor must occur in the HTML exactly as many times as it occurs in
                        // preceding DXL paragraphs. For example, "Hello" in 2 preceding paragraphs
                        // and 2 HTML matches puts the tag after the first '>' following the second
                        // match. If the HTML holds a third "Hello", the counts differ and the
                        // image goes before </BODY> instead.
                        if (matchingNodesCount > 0) {
                            var lastTextRegex = new Regex(Regex.Escape(lastText));
                            var matches = lastTextRegex.Matches(messageContent.HtmlBody);
                            if (matches.Count == matchingNodesCount) {
                                var lastMatch = matches[matchingNodesCount - 1];
                                var closeCarRegex = new Regex(@">");
                                var closeCar = closeCarRegex.Match(messageContent.HtmlBody, lastMatch.Index + lastMatch.Value.Length);
                                if (closeCar.Success) {
                                    messageContent.HtmlBody = messageContent.HtmlBody.Insert(closeCar.Index + 1, GetImgTag(src));
                                    imgInserted = true;
                                }
                            }
                        }
                    }
                    
                    if (!imgInserted) {
                        var bodyEndTag = new Regex(@"\<\/BODY\>", RegexOptions.IgnoreCase);
                        var match = bodyEndTag.Match(messageContent.HtmlBody);
                        if (match.Success) {
                            messageContent.HtmlBody = messageContent.HtmlBody.Insert(match.Index, GetImgTag(src));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Quotes a string for XPath, which has no escape sequences. For example, it's becomes
        /// "it's", and a'b"c becomes concat('a', "'", 'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'")) {
                return "'" + value + "'";
            }
            if (!value.Contains("\"")) {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }

        /// <summary>
        /// The Notes object can only extract to a file, so the bytes go through a uniquely named
        /// temporary file that is read and then deleted. Any failure is logged and yields null.
        /// </summary>
        private byte[] GetEmbeddedBytes(NotesEmbeddedObject embed, string fileName)
        {
            try {
                var tempFile = System.IO.Path.Combine(TempDirectory, ExpanderBase.GenerateUniqueFileName(fileName));
                embed.ExtractFile(tempFile);
                var bytes = File.ReadAllBytes(tempFile);
                File.Delete(tempFile);
                return bytes;
            } catch (Exception ex) {
                Log.Error("Error extracting inline attachment " + embed.Name + " for " + fileName + ": " + ex.ToLogMessage(20));
                return null;
            }
        }

        private string GetImgTag(string src)
        {
            return @"<IMG src=""" + src + @"""/>";
        }

        private IEnumerable<Tuple<string, byte[]>> GetInlineAttachments(NotesDocument note)
        {
            var result = new List<Tuple<string, byte[]>>();
            dynamic names = NotesDatabaseManager.Session.Evaluate("@AttachmentNames(0)", note);
            for (var i = 0; i <= names.Length - 1; i++) {
                NotesEmbeddedObject embed = (dynamic)note.GetAttachment((dynamic)names[i]);
                if (embed != null && embed.type == EMBED_TYPE.EMBED_ATTACHMENT) {
                    byte[] embeddedBytes = GetEmbeddedBytes(embed, names[i]);
                    if (IsImageAttachment(embed, embeddedBytes, names[i])) {
                        result.Add(new Tuple<string, byte[]>(embed.Name, embeddedBytes));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Parses the DXL and binds the dxl prefix to the DXL namespace, which the XPath needs to
        /// match picture elements anywhere in the document. The manager is returned so later
        /// queries can use the same prefix.
        /// </summary>
        private XmlNodeList GetInlineAttachmentsDXL(string dxlContent, out XmlNamespaceManager namespaceManager)
        {
            var document = new XmlDocument();
            document.LoadXml(dxlContent);
            namespaceManager = new XmlNamespaceManager(document.NameTable);
            namespaceManager.AddNamespace("dxl", "http://www.lotus.com/dxl");
            return document.SelectNodes("//dxl:picture", namespaceManager);
        }

        /// <summary>
        /// Identification errors are logged and treated as not an image, so one bad attachment does
        /// not stop the others.
        /// </summary>
        private bool IsImageAttachment(NotesEmbeddedObject embed, byte[] embeddedBytes, string fileName)
        {
            try {
                return _fiProvider.IdentifyFileType(embed.Name, ref embeddedBytes).FileCategory.IsImage();
            } catch (Exception ex) {
                Log.Error("Error detecting type of inline attachment " + embed.Name + " for " + fileName + ": " + ex.ToLogMessage(20));
                return false;
            }
        }

        /// <summary>
        /// A different file name, or no open database, disposes the current DXL and database and
        /// opens the new file. CurrentItemKey is reset so the note is always reloaded afterwards.
        /// </summary>
        private void NavigateToMessage(string fileName, UriNavigator navigator)
        {
            var newFile = (fileName != FileName);
            if (newFile || _db == null) {
                fileName.TryRemoveReadOnlyAttribute();
                if (_db != null) {
                    if (_dxl != null) {
                        _dxl.Dispose();
                        _dxl = null;
                    }
                    _db.Dispose();
                    _db = null;
                }
                _db = new NotesDatabaseManager();
                _db.OpenDatabase(fileName, "", true);
                FileName = fileName;
                CurrentItemKey = "";
            }
            var itemKey = navigator.CurrentPoint.Locator;
            // The note and DXL are rebuilt only when the locator differs from the loaded one, so
            // repeated calls for the same item reuse them.
            if (CurrentItemKey != itemKey) {
                if (_dxl != null) {
                    _dxl.Dispose();
                    _dxl = null;
                }
                if (_note != null) {
                    _note = null;
                    // A collection runs only when a previous note is dropped; with an interval of
                    // 100, the switch made after the 100th, 200th and later reads triggers it.
                    if (_notesRead % NoteGcInterval == 0) {
                        GCHelper.PerformFullGC();
                    }
                }
                _note = NsfExpander.FindNotesDocument(_db.NotesDb, itemKey);
                _dxl = new NoteWrapper(NotesDatabaseManager.Session, _note);
                // Reads DxlDocument once and discards it, so any exception from that getter
                // surfaces during navigation, before CurrentItemKey is updated.
                var _ = _dxl.DxlDocument;
                CurrentItemKey = itemKey;
                _notesRead++;
            }
        }
    }
}
