/*
 * Renders a MessageContent as a standalone HTML file, or as MHTML by first writing a temporary
 * HTML file beside the output and packaging it with Chilkat's Mht component. The HTML path chooses
 * a body source: RTF through Aspose.Words when it has images, else the HTML body, else the encoded
 * text. It falls back to text when the HTML has no readable body. It then writes embedded images
 * to a folder named after the output file and points matching img src values at them. Finally it
 * builds a fresh document holding the original head, a header table and the original body in a
 * div. RtfToHtml and TextToHtml overwrite HtmlBody, and the RTF path appends to Images, so the
 * input object is changed.
 */
using Chilkat;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using HtmlAgilityPack;
using IXVARO.Dps.Mail.Meta;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Extensions = VELMELIA.GenUtils.Windows.FileExtensions;

namespace IXVARO.Dps.Mail
{
    public static class MessageConverter
    {
        private const string ChilkatBundleKey = "CHILKAT_UNLOCK_CODE";
        private const string HeaderTableAttributes = "id=\"EdaMessageHeaders_\" border=\"0\" width=\"95%\" font-style=normal color=\"black\" bgcolor=\"white\"";

        /// <summary>
        /// Runs once before the type is first used, so the Aspose.Words license is set before any
        /// RTF conversion.
        /// </summary>
        static MessageConverter()
        {
            using (Stream safText = Util.GetAsposeLicenseStream())
            {
                new Aspose.Words.License().SetLicense(safText);
            }
        }

        public static void ConvertToMhtml(string outputFileName, MessageClassMappings messageClassMapping,
                                                  MessageContent messageContent, bool useStandardHeaders)
        {
            var htmlOutputFile = outputFileName + ".tmp.htm";
            // The image folder is derived from the temporary file name by the same rule
            // ConvertToHtml uses, which lets the finally block find and delete it.
            ConvertToHtml(htmlOutputFile, messageClassMapping, messageContent, forMhtmlConversion: true, useStandardHeaders: useStandardHeaders);
            try
            {
                using (var mht = new Mht())
                {
                    mht.UnlockComponent(ChilkatBundleKey);
                    mht.EmbedLocalOnly = true;
                    // A false return becomes a ConversionException carrying Chilkat's last error
                    // text. The finally block still removes the temporary file and image folder.
                    if (!mht.GetAndSaveMHT(htmlOutputFile, outputFileName))
                    {
                        throw new ConversionException(string.Format("Mht converter failed. Detail: {0}", mht.LastErrorText));
                    }
                }
            }
            finally
            {
                if (File.Exists(htmlOutputFile))
                {
                    File.Delete(htmlOutputFile);
                }

                var imageDir = GenerateImageDirectoryFromFileName(htmlOutputFile);
                if (Directory.Exists(imageDir))
                {
                    Directory.Delete(imageDir, recursive: true);
                }
            }
        }

        public static void ConvertToHtml(string outputFileName, MessageClassMappings messageClassMapping,
                                         MessageContent messageContent, bool useStandardHeaders)
        {
            ConvertToHtml(outputFileName, messageClassMapping, messageContent,
                          forMhtmlConversion: false, useStandardHeaders: useStandardHeaders);
        }

        private static void ConvertToHtml(string outputFileName, MessageClassMappings messageClassMapping,
                                          MessageContent messageContent, bool forMhtmlConversion, bool useStandardHeaders)
        {
            HtmlDocument htmlDoc = new HtmlDocument();

            bool textBodyConvertedToHtml = false;

            // RTF is converted only when the format is RTF, it has images and its bytes exist.
            // Otherwise a blank HTML body is replaced by the encoded text body. A non-blank HTML
            // body is used as is, even when the format is RTF.
            if (messageContent.BodyFormat == MessageBodyFormats.Rtf && messageContent.RtfBodyHasImages &&
                messageContent.RtfBody != null)
            {
                RtfToHtml(messageContent);
            }
            else if (string.IsNullOrWhiteSpace(messageContent.HtmlBody))
            {
                // This flag stops the text fallback below from converting the same text twice.
                textBodyConvertedToHtml = true;
                TextToHtml(messageContent);
            }

            htmlDoc.LoadHtml(messageContent.HtmlBody);

            // Some messages set their parsed htmlBody (see above) to a value like "<html></html>", even when there is not
            // actually any body content (so like, some mail clients must use this as sort of a fallback). Other
            // times the parsed htmlBody correctly contains... no html content, but there still might be textBody content.
            // We can detect the second kind of problem because the message HTML will not include any html body structure at all.
            // (Can't know about the first type since it is indistinguishable from real content.)
            // For the second type, recover by converting the `TextBody` instead of the HTML `HtmlBody`, for now.
            if (!textBodyConvertedToHtml && !string.IsNullOrWhiteSpace(messageContent.TextBody))
            {
                // We only do this conversion in the event of body parsing that
                // returns a body with nothing in it.
                var body = htmlDoc.DocumentNode.SelectSingleNode("//body");

                if (body is null || string.IsNullOrWhiteSpace(body.InnerText))
                {
                    // Body wasn't parsed correctly. Convert the plain text part of the message instead.
                    TextToHtml(messageContent);
                    htmlDoc = new HtmlDocument();
                    htmlDoc.LoadHtml(messageContent.HtmlBody);
                }
            }

            // Images are numbered from 1 in list order as image_N plus their extension and written
            // to the folder. Every img whose src matches the image's cid, short id or location
            // gets a src holding the image path with the output directory prefix removed.
            if (messageContent.Images.Count > 0)
            {
                int imageId = 0;
                HtmlNodeCollection imgElements = htmlDoc.DocumentNode.SelectNodes("//img");
                // With no img elements in the document, no image files are written, even when
                // images exist.
                if (imgElements != null)
                {
                    string dirName = Path.GetDirectoryName(outputFileName);
                    string imageDirPath = GenerateImageDirectoryFromFileName(outputFileName);
                    Directory.CreateDirectory(imageDirPath);

                    foreach (var img in messageContent.Images)
                    {
                        imageId++;

                        string imagePath = Path.Combine(imageDirPath, string.Format("image_{0}{1}", imageId, img.FileExtension));
                        File.WriteAllBytes(imagePath, img.Data);

                        string htmlFilePath = imagePath.Replace(PathExtensions.AddBackslash(dirName), "");

                        foreach (var element in imgElements)
                        {
                            var srcValue = element.GetAttributeValue("src", "");

                            if (ImageExistsInHtmlAttribute(img, srcValue))
                            {
                                element.SetAttributeValue("src", htmlFilePath);
                            }
                        }
                    }
                }
            }


            // A new document is built so the header table comes first inside body. The original
            // head is copied only when it has content.
            HtmlDocument finalDoc = new HtmlDocument();
            HtmlNode tag = finalDoc.DocumentNode.AppendChild(HtmlNode.CreateNode("<html>"));
            HtmlNode headTag = htmlDoc.DocumentNode.SelectSingleNode("//head");
            if (headTag is object && !string.IsNullOrWhiteSpace(headTag.InnerHtml))
            {
                tag.AppendChild(HtmlNode.CreateNode("<head>")).InnerHtml = headTag.InnerHtml;
            }

            HtmlNode bodyTag = tag.AppendChild(HtmlNode.CreateNode("<body>"));
            IList<KeyValuePair<string, string>> headers = Headers.GetHeaders(messageContent.StandardMetadata, messageContent.ExtendedMetadata, true, "F");
            if (headers.Count > 0)
            {
                WriteHeaders(bodyTag, headers, useStandardHeaders);
            }


            // When the source has no body element, the whole parsed document is used, so fragment
            // HTML is still included. The source body's attributes are copied onto the new body.
            HtmlNode wellFormedHtmlBody = htmlDoc.DocumentNode.SelectSingleNode("//body");
            if (wellFormedHtmlBody == null)
            {
                wellFormedHtmlBody = htmlDoc.DocumentNode;
            }
            if (wellFormedHtmlBody != null && !string.IsNullOrWhiteSpace(wellFormedHtmlBody.InnerHtml))
            {
                bodyTag.AppendChild(HtmlNode.CreateNode("<div>")).InnerHtml = wellFormedHtmlBody.InnerHtml;
                foreach (var att in wellFormedHtmlBody.Attributes)
                {
                    bodyTag.Attributes.Add(att);
                }
            }

            // The MHTML temporary file is saved as UTF-16, and direct HTML output as UTF-8.
            if (forMhtmlConversion)
            {
                finalDoc.Save(outputFileName, Encoding.Unicode);
            }
            else
            {
                finalDoc.Save(outputFileName, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Writes one two-column row per header with a non-blank value. Values are HTML-encoded, so
        /// markup in header text shows as text. A horizontal rule and a line break separate the
        /// table from the message body.
        /// </summary>
        private static void WriteHeaders(HtmlNode body, IList<KeyValuePair<string, string>> headers,
            bool useStandardHeaders)
        {
            HtmlNode headerTable = body.AppendChild(HtmlNode.CreateNode(string.Format("<table {0}>", HeaderTableAttributes)));
            foreach (var kvp in headers)
            {
                if (!string.IsNullOrWhiteSpace(kvp.Value))
                {
                    HtmlNode row = headerTable.AppendChild(HtmlNode.CreateNode("<tr>"));

                    HtmlNode rowLabel = row.AppendChild(HtmlNode.CreateNode("<td valign=\"top\" width=\"100\">"));
                    HtmlNode rowValue = row.AppendChild(HtmlNode.CreateNode("<td>"));

                    rowLabel.InnerHtml = String.Format("<strong>{0}:</strong>", useStandardHeaders ? ConvertKeyToStandard(kvp.Key) : kvp.Key);
                    rowValue.InnerHtml = HttpUtility.HtmlEncode(kvp.Value);
                }
            }
            body.AppendChild(HtmlNode.CreateNode("<hr color=\"#000000\" size=\"2\" noshade>"));
            body.AppendChild(HtmlNode.CreateNode("<br>"));
        }

        /// <summary>
        /// With standard headers, Sender and Recipient are shown as From and To; all other keys
        /// pass through unchanged.
        /// </summary>
        private static string ConvertKeyToStandard(string key)
        {
            switch (key)
            {
                case "Sender":
                    return "From";
                case "Recipient":
                    return "To";
            }
            return key;
        }

        /// <summary>
        /// The folder sits beside the file and is named after the file name with its extension
        /// removed by FileExtensions.StripExtension.
        /// </summary>
        private static string GenerateImageDirectoryFromFileName(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(fileName), VELMELIA.GenUtils.Windows.FileExtensions.StripExtension(Path.GetFileName(fileName)));
        }

        /// <summary>
        /// Matches "cid:" plus the full content id ignoring case, or the short id or the content
        /// location exactly and case-sensitively. For example, src "CID:img1@x" matches ContentId
        /// "img1@x", and src "img1" matches through the short id.
        /// </summary>
        private static bool ImageExistsInHtmlAttribute(MessageContent.EmbeddedImage image, string attributeValue)
        {
            string compareString = "cid:" + image.ContentId;
            if (string.Compare(attributeValue, compareString, ignoreCase: true) == 0)
            {
                return true;
            }

            if (string.Compare(attributeValue, image.ShortContentId) == 0)
            {
                return true;
            }

            if (string.Compare(attributeValue, image.ContentLocation) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The text is HTML-encoded before line breaks become tags, so the inserted tags are not
        /// escaped: "a&lt;b\r\nc" becomes "a&amp;lt;b&lt;/br&gt;c".
        /// </summary>
        public static void TextToHtml(MessageContent messageContent)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("<html>\n");

            sb.AppendLine("\t<body>\n");
            sb.AppendLine(HtmlFormatPlainText(HttpUtility.HtmlEncode(messageContent.TextBody)));

            sb.AppendLine("\t</body>\n");
            sb.AppendLine("</html>");

            messageContent.HtmlBody = sb.ToString();
        }

        private static string HtmlFormatPlainText(string text)
        {
            // CRLF is replaced before lone LF, so one line break gives one tag rather than two.
            return text.Replace("\r\n", "</br>").Replace("\n", "</br>");
        }

        #region Aspose Html Conversion Helpers

        /// <summary>
        /// Aspose.Words calls ImageSaving for each image during the HTML save. Each image is
        /// written into a new MemoryStream and recorded as an EmbeddedImage whose ContentId is the
        /// generated image file name, which ConvertToHtml later compares with img src values.
        /// </summary>
        private class ImageSaveCallBack : Aspose.Words.Saving.IImageSavingCallback
        {
            private MessageContent _messageContent;

            public ImageSaveCallBack(MessageContent messageContent)
            {
                _messageContent = messageContent;
            }

            public void ImageSaving(Aspose.Words.Saving.ImageSavingArgs args)
            {
                MemoryStream content = new MemoryStream();
                args.ImageStream = content;
                _messageContent.Images.Add(
                    new MessageContent.EmbeddedImage() { ContentId = args.ImageFileName, ImageStream = content }
                );
            }
        }

        /// <summary>
        /// Loads the RTF bytes and saves them as HTML into memory while the callback collects the
        /// images. It decodes the HTML as UTF-8 into HtmlBody, then moves each captured stream into
        /// Data and drops the stream. Images already in the list without a stream keep their
        /// existing Data.
        /// </summary>
        private static void RtfToHtml(MessageContent messageContent)
        {
            Aspose.Words.Document doc = null;
            Aspose.Words.Loading.LoadOptions loadOptions = new Aspose.Words.Loading.LoadOptions { LoadFormat = Aspose.Words.LoadFormat.Rtf };
            using (var rtfStream = new MemoryStream(messageContent.RtfBody))
            {
                doc = new Aspose.Words.Document(rtfStream, loadOptions);
            }

            var imageSaveOptionsCallback = new ImageSaveCallBack(messageContent);
            var saveOptions = new Aspose.Words.Saving.HtmlSaveOptions
            {
                SaveFormat = Aspose.Words.SaveFormat.Html,
                ImageSavingCallback = imageSaveOptionsCallback,
            };

            using (var htmlStream = new MemoryStream())
            {
                doc.Save(htmlStream, saveOptions);
                messageContent.HtmlBody = Encoding.UTF8.GetString(htmlStream.ToArray());
            }
            foreach (var image in messageContent.Images)
            {
                if (image.ImageStream != null)
                {
                    // MemoryStream.ToArray still returns the bytes even if the save has already
                    // closed the stream.
                    image.Data = image.ImageStream.ToArray();
                    image.ImageStream.Dispose();
                    image.ImageStream = null;
                }
            }
        }

        #endregion Aspose Html Conversion Helpers
    }
}
