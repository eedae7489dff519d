// Part of the stand-in for Aspose.Words (paid, not served), for the members the document
// processing engine (063) calls: opening a password-protected .docx (encryption inside an OLE
// file, decrypted with LoadOptions.Password by AgileDecryption.cs; a wrong or missing password
// raises IncorrectPasswordException as before), telling an encrypted package apart
// (FileFormatInfo.IsEncrypted), the LoadFormat-to-SaveFormat mapping, and saving to a stream: a
// decrypted package is written back as it was decrypted; any other document as a .docx of its
// paragraphs' text (the plain model holds no formatting), or as HTML paragraphs.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Aspose.Words.Loading;
using Aspose.Words.Saving;

namespace Aspose.Words
{
    public class UnsupportedFileFormatException : Exception
    {
        public UnsupportedFileFormatException(string message) : base(message)
        {
        }
    }

    public partial class FileFormatInfo
    {
        public bool IsEncrypted { get; internal set; }
    }

    public static partial class FileFormatUtil
    {
        public static SaveFormat LoadFormatToSaveFormat(LoadFormat loadFormat)
        {
            switch (loadFormat)
            {
                case LoadFormat.Doc:
                case LoadFormat.Dot: return SaveFormat.Doc;
                case LoadFormat.Docx:
                case LoadFormat.Docm:
                case LoadFormat.Dotx:
                case LoadFormat.Dotm:
                case LoadFormat.FlatOpc: return SaveFormat.Docx;
                case LoadFormat.Html: return SaveFormat.Html;
                case LoadFormat.Mhtml: return SaveFormat.Mhtml;
                default: throw new UnsupportedFileFormatException($"No save format matches the load format {loadFormat}.");
            }
        }
    }

    public partial class Document
    {
        // The package decrypted last on this thread, handed from the loading step (which runs
        // before the document is built) to the document built from it.
        [ThreadStatic]
        private static byte[] pendingDecryptedPackage;

        private readonly byte[] decryptedPackage = TakeDecryptedPackage();

        private static byte[] TakeDecryptedPackage()
        {
            byte[] package = pendingDecryptedPackage;
            pendingDecryptedPackage = null;
            return package;
        }

        /// <summary>Decrypts the package in an encrypted OOXML file with the password.</summary>
        private static Stream DecryptPackage(byte[] bytes, string password)
        {
            byte[] package;
            try
            {
                package = string.IsNullOrEmpty(password) ? null : AgileDecryption.Decrypt(bytes, password);
            }
            catch (Exception ex) when (!(ex is IncorrectPasswordException))
            {
                throw new IncorrectPasswordException("The document could not be decrypted: " + ex.Message);
            }
            if (package == null)
                throw new IncorrectPasswordException("The document password is incorrect.");
            pendingDecryptedPackage = package;
            return new MemoryStream(package);
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            byte[] bytes;
            switch (saveFormat)
            {
                case SaveFormat.Docx:
                    if (decryptedPackage != null)
                    {
                        bytes = decryptedPackage;
                    }
                    else
                    {
                        using (var package = (MemoryStream)Package(string.Join("\n", ParagraphTexts())))
                            bytes = package.ToArray();
                    }
                    break;
                case SaveFormat.Html:
                    bytes = Encoding.UTF8.GetBytes(ToHtml());
                    break;
                case SaveFormat.Text:
                    bytes = Encoding.UTF8.GetBytes(string.Join(Environment.NewLine, ParagraphTexts()));
                    break;
                default:
                    throw new NotSupportedException($"The stand-in does not save {saveFormat} to a stream.");
            }
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Save(Stream stream, SaveOptions saveOptions)
        {
            Save(stream, saveOptions?.SaveFormat ?? SaveFormat.Docx);
        }

        private System.Collections.Generic.IEnumerable<string> ParagraphTexts()
        {
            return GetChildNodes(NodeType.Paragraph, true).Cast<Paragraph>().Select(p => p.GetText().TrimEnd('\r'));
        }

        private string ToHtml()
        {
            var html = new StringBuilder("<html><body>");
            foreach (var text in ParagraphTexts())
                html.Append("<p>").Append(WebUtility.HtmlEncode(text)).Append("</p>");
            return html.Append("</body></html>").ToString();
        }
    }
}

namespace Aspose.Words.Loading
{
    public partial class LoadOptions
    {
        public LoadOptions()
        {
        }

        public LoadOptions(string password)
        {
            Password = password;
        }

        /// <summary>The format to read; Auto-detection when unset.</summary>
        public LoadFormat LoadFormat { get; set; }
    }
}

namespace Aspose.Words.Saving
{
    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlSaveOptions()
        {
            SaveFormat = SaveFormat.Html;
        }

        /// <summary>Called for each image written; the plain model holds no images.</summary>
        public IImageSavingCallback ImageSavingCallback { get; set; }
    }
}
