// Stand-in for Chilkat.Mime (Chilkat's .NET Framework library, not served by any registry): loading
// a MIME entity from text, bytes or a file, its content type, part count and header fields,
// writing it back, and UnwrapSecurity, which replaces an S/MIME signed entity (multipart/signed, or
// application/pkcs7-mime signed-data) by the content that was signed. Encrypted (enveloped) data
// is not unwrapped here: that needs the recipient's private key, and UnwrapSecurity then returns
// false. Parsing is done by the served MimeKit, the PKCS#7 work by the framework's SignedCms. As with
// the other Chilkat stand-ins, UnlockComponent refuses every code.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Text;
using MimeKit;
using MimeKit.Cryptography;

namespace Chilkat
{
    public class Mime : IDisposable
    {
        private MimeEntity entity = new TextPart("plain");

        public string LastErrorText { get; private set; } = string.Empty;

        public string LastErrorXml => ErrorLog.ToXml(LastErrorText);

        /// <summary>The media type, e.g. "multipart/mixed".</summary>
        public string ContentType => entity.ContentType.MimeType;

        /// <summary>The number of direct sub-parts (0 for a single-part entity).</summary>
        public int NumParts => entity is Multipart multipart ? multipart.Count : 0;

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: this stand-in holds no licence; the unlock code was refused.";
            return false;
        }

        public bool LoadMime(string mimeText)
        {
            return Load("LoadMime", () => new MemoryStream(Encoding.UTF8.GetBytes(mimeText ?? string.Empty)));
        }

        public bool LoadMimeBytes(byte[] mimeBytes)
        {
            return Load("LoadMimeBytes", () => new MemoryStream(mimeBytes ?? new byte[0]));
        }

        public bool LoadMimeFile(string path)
        {
            return Load("LoadMimeFile", () => File.OpenRead(path));
        }

        public byte[] GetMimeBytes()
        {
            using (var output = new MemoryStream())
            {
                entity.WriteTo(output);
                return output.ToArray();
            }
        }

        public bool SaveMime(string path)
        {
            try
            {
                File.WriteAllBytes(path, GetMimeBytes());
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LastErrorText = "SaveMime: " + ex.Message;
                return false;
            }
        }

        /// <summary>The value of the first header of that name, or null.</summary>
        public string GetHeaderField(string fieldName)
        {
            return entity.Headers[fieldName];
        }

        /// <summary>Replaces a signed entity by its signed content; false when there is no
        /// security layer to remove or it can't be removed (encrypted data).</summary>
        public bool UnwrapSecurity()
        {
            LastErrorText = string.Empty;
            try
            {
                if (entity is MultipartSigned signed && signed.Count > 0)
                {
                    entity = signed[0];
                    return true;
                }
                if (entity is MimePart part && (part.ContentType.MimeType == "application/pkcs7-mime" || part.ContentType.MimeType == "application/x-pkcs7-mime"))
                {
                    byte[] der;
                    using (var content = new MemoryStream())
                    {
                        part.Content.DecodeTo(content);
                        der = content.ToArray();
                    }
                    var cms = new SignedCms();
                    try
                    {
                        cms.Decode(der);
                    }
                    catch (System.Security.Cryptography.CryptographicException)
                    {
                        LastErrorText = "UnwrapSecurity: the data is encrypted; no private key to decrypt it is held here.";
                        return false;
                    }
                    entity = MimeEntity.Load(new MemoryStream(cms.ContentInfo.Content));
                    return true;
                }
                LastErrorText = "UnwrapSecurity: the entity is neither signed nor encrypted.";
                return false;
            }
            catch (Exception ex) when (ex is FormatException || ex is System.Security.Cryptography.CryptographicException || ex is IOException)
            {
                LastErrorText = "UnwrapSecurity: " + ex.Message;
                return false;
            }
        }

        public void Dispose()
        {
        }

        private bool Load(string method, Func<Stream> open)
        {
            LastErrorText = string.Empty;
            try
            {
                using (var stream = open())
                {
                    entity = MimeEntity.Load(stream);
                }
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is IOException || ex is UnauthorizedAccessException)
            {
                LastErrorText = method + ": " + ex.Message;
                return false;
            }
        }
    }
}
