// Stand-in for Chilkat.Mht (Chilkat's .NET Framework library, not served by any registry): turns
// an HTML file into an MHT (multipart/related) file, embedding the images and style sheets it
// refers to; with EmbedLocalOnly only local files are embedded (this stand-in fetches nothing
// remote either way). The MIME is built by the served MimeKit. As with the other Chilkat
// stand-ins, UnlockComponent refuses every code.
using System;
using System.IO;
using System.Text.RegularExpressions;
using MimeKit;

namespace Chilkat
{
    public class Mht : IDisposable
    {
        public string LastErrorText { get; private set; } = string.Empty;

        public bool EmbedLocalOnly { get; set; }

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: this stand-in holds no licence; the unlock code was refused.";
            return false;
        }

        public bool GetAndSaveMHT(string htmlPath, string mhtPath)
        {
            LastErrorText = string.Empty;
            try
            {
                string html = File.ReadAllText(htmlPath);
                string folder = Path.GetDirectoryName(Path.GetFullPath(htmlPath));
                var builder = new BodyBuilder();
                html = Regex.Replace(html, "(src|href)\\s*=\\s*([\"'])(?<url>[^\"']+)\\2", match =>
                {
                    string url = match.Groups["url"].Value;
                    string path = LocalPath(url, folder);
                    if (path == null || !File.Exists(path))
                        return match.Value;
                    var resource = builder.LinkedResources.Add(path);
                    resource.ContentId = MimeKit.Utils.MimeUtils.GenerateMessageId();
                    return match.Groups[1].Value + "=" + match.Groups[2].Value + "cid:" + resource.ContentId + match.Groups[2].Value;
                }, RegexOptions.IgnoreCase);
                builder.HtmlBody = html;
                var message = new MimeMessage { Subject = Path.GetFileNameWithoutExtension(htmlPath), Body = builder.ToMessageBody() };
                message.WriteTo(mhtPath);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is FormatException)
            {
                LastErrorText = "GetAndSaveMHT: " + ex.Message;
                return false;
            }
        }

        public void Dispose()
        {
        }

        /// <summary>The file a local reference points at (file: URLs and relative paths), else null.</summary>
        private static string LocalPath(string url, string folder)
        {
            if (url.StartsWith("cid:", StringComparison.OrdinalIgnoreCase) || url.StartsWith("data:", StringComparison.OrdinalIgnoreCase) || url.StartsWith("#"))
                return null;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri absolute))
                return absolute.IsFile ? absolute.LocalPath : null;
            try
            {
                return Path.Combine(folder, Uri.UnescapeDataString(url).Replace('/', Path.DirectorySeparatorChar));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
