/*
 * Static helpers for mail parsing and rendering: splitting SMTP strings into display name and
 * address, finding the domain of SMTP or X.400 style addresses, normalizing subjects and file
 * titles, light quoted-printable decoding, and matching inline images against HTML or RTF bodies.
 * The parsing helpers catch their own exceptions. They report failure through a false return with
 * empty out values, or through the UnknownDomain placeholder, rather than throwing. The image
 * helpers work together: LoadImageSourcesFromHtml collects raw body and img tags,
 * BodyContainsImageReference checks a content id or location against a body and that tag list, and
 * GetShortContentId gives the short id form the converter compares with img src values.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IXVARO.Dps.Hashing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IXVARO.Dps.Mail
{
    public static class MailUtil
    {
        /// <summary>
        /// These characters are removed from a parsed display name. The second set keeps
        /// parentheses and is used when allowParens is true.
        /// </summary>
        private static readonly string[] InvalidSmtpDisplayNameChars = new[] { "<", "[", "(", ">", "]", ")", "\"" };
        private static readonly string[] InvalidSmtpDisplayNameChars2 = new[] { "<", "[", ">", "]", "\"" };
        /// <summary>
        /// Matches the first title element, ignoring case. Because '.' does not cross line breaks,
        /// a title split over several lines does not match.
        /// </summary>
        private static Regex HtmlTitleRegEx = new Regex("<title>(.*?)</title>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public const string NoSubject = "[No Subject]";
        public const string NoFrom = "Unspecified Sender";
        public const string UnknownDomain = "[Unknown]";
        public const string UntitledAtt = "[Untitled Attachment]";

        public const string SmtpAddType = @"SMTP";
        public const string ExAddType = @"EX";

        /// <summary>
        /// The local part and domain allow letters, digits, underscore, hyphen and dot, followed by
        /// a dot and a 2–5 letter final label. The pattern is unanchored, so it finds the first
        /// address inside a longer string.
        /// </summary>
        private const string SmtpAddressRex = @"([a-zA-Z0-9_\-\.]+)@([a-zA-Z0-9_\-\.]+)\.([a-zA-Z]{2,5})";

        private const string X4OrgHeader = "/o=";
        private const string X4Sep = "/";

        private const string ImageMimeTagPrefix = "image/";

        /// <summary>
        /// Matches the opening tag of img or v:imagedata (and of body, below) with at least one
        /// character of attributes; [\w\W] lets the match span line breaks.
        /// </summary>
        private const string ImgPattern = "<(\\s*)(img|v:imagedata)([\\w\\W]+?)>";
        private const string BodyPattern = "<(\\s*)(body)([\\w\\W]+?)>";
        private static Regex ImgRegEx = new Regex(ImgPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        private static Regex BodyRegEx = new Regex(BodyPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// A null subject, or one whose cleaned title is blank, becomes "[No Subject].msg". A
        /// subject "Budget" with extension "eml" gives "Budget.eml".
        /// </summary>
        public static string FileTitleFromSubject(string subject, string extension = "msg")
        {
            string fileTitle = (subject ?? "").ToSafeWindowsFileName(" ");
            if (string.IsNullOrWhiteSpace(fileTitle))
            {
                fileTitle = NoSubject;
            }
            return string.Format("{0}.{1}", fileTitle, extension);
        }

        /// <summary>
        /// True when content extraction is requested, or when hashing is requested and the required
        /// mail hash fields include the body, since the body must then be read for the hash.
        /// </summary>
        public static bool ContentRequired(this ExpanderBase lister)
        {
            if ((lister.ListingSubProcesses & SubProcessFlags.Content) == SubProcessFlags.Content)
            {
                return true;
            }
            var hashRequiresContent = (lister.ListingSubProcesses & SubProcessFlags.Hash) == SubProcessFlags.Hash &&
                                      (lister.RequiredMailHashFields & MailHashFlags.Body) == MailHashFlags.Body;
            return hashRequiresContent;
        }

        /// <summary>
        /// The address is the first address-like substring. The name is the input with every
        /// occurrence of that address removed, split on the invalid characters, rejoined and
        /// trimmed. For a display name followed by an address in angle brackets, the brackets are
        /// left empty and split away, leaving just the display name. With parentheses disallowed,
        /// "Sales (EU)" becomes "Sales EU".
        /// </summary>
        public static bool TryParseSmtp(string smtp, out string name, out string address, bool allowParens = false)
        {
            string[] InvalidChars = allowParens ? InvalidSmtpDisplayNameChars2 : InvalidSmtpDisplayNameChars;
            try
            {
                // A null input throws inside Regex.Match; the catch turns that into a false
                // result.
                var match = Regex.Match(smtp, SmtpAddressRex);
                if (match.Length > 0)
                {
                    address = match.Value;
                    name = smtp.Replace(match.Value, string.Empty); ;
                    address = address.Trim().TrimBrackets();
                    name = string.Join(string.Empty, name.Split(InvalidChars, StringSplitOptions.RemoveEmptyEntries)).Trim();
                    return true;
                }
                name = string.Empty;
                address = string.Empty;
                return false;
            }
            catch
            {
                name = string.Empty;
                address = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// An address containing "/o=" in any case uses its organisation segment; any other address
        /// uses the text after the last '@'. Null, empty or unparseable input yields "[Unknown]",
        /// because the helpers leave the domain empty.
        /// </summary>
        public static string DomainFromAddress(string address)
        {
            var domain = string.Empty;
            try
            {
                if (IsX400(address))
                {
                    TryParseX400Domain(address, out domain);
                }
                else
                {
                    TryParseSmtpDomain(address, out domain);
                }
            }
            catch
            {
                // continue
            }
            return domain.Length > 0 ? domain : UnknownDomain;
        }

        /// <summary>
        /// Takes the trimmed text between the first case-sensitive "CN=" and the next '/'; for
        /// example "…/CN=ABC/…" gives "ABC". When no '/' follows, IndexOf returns -1, Substring
        /// throws and the catch returns false.
        /// </summary>
        public static bool TryParseX400DisplayName(string address, out string displayName)
        {
            try
            {
                if (address.Contains(@"CN="))
                {
                    var startIdx = address.IndexOf(@"CN=") + "CN=".Length;
                    var endIdx = address.IndexOf(X4Sep, startIdx);
                    displayName = address.Substring(startIdx, endIdx - startIdx).Trim();
                    return true;
                }
                displayName = string.Empty;
                return false;
            }
            catch
            {
                displayName = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// Finds "/o=" in a lower-cased copy but cuts from the original, so the result keeps its
        /// case and includes the "/o=" prefix. For example, "/o=Org/ou=Site" gives "/o=Org", and
        /// with no later '/' the rest of the string is returned.
        /// </summary>
        private static bool TryParseX400Domain(string address, out string domain)
        {
            domain = string.Empty;
            try
            {
                var addr = address.ToLower();
                if (addr.Contains(X4OrgHeader))
                {
                    var startIdx = addr.IndexOf(X4OrgHeader);
                    var endIdx = addr.IndexOf(X4Sep, startIdx + 1);
                    // A value of -1 means no '/' follows the header.
                    if (endIdx > 0 && endIdx > startIdx)
                    {
                        domain = address.Substring(startIdx, endIdx - startIdx);
                    }
                    else
                    {
                        domain = address.Substring(startIdx);
                    }
                }
                return domain.Length > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns everything after the last '@'. An address ending in '@' gives an empty domain
        /// but still returns true; DomainFromAddress then maps that empty domain to UnknownDomain.
        /// </summary>
        private static bool TryParseSmtpDomain(string smtpAddress, out string domain)
        {
            try
            {
                if (smtpAddress.Contains('@'))
                {
                    domain = smtpAddress.Substring(smtpAddress.LastIndexOf('@') + 1);
                    return true;
                }
                domain = string.Empty;
                return false;
            }
            catch
            {
                domain = string.Empty;
                return false;
            }
        }

        public static bool IsSmtp(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) { return false; }
            return s.Contains('@');
        }

        /// <summary>
        /// Tests for the "/o=" header anywhere in the string, ignoring case.
        /// </summary>
        public static bool IsX400(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) { return false; }
            return s.ToLower().Contains(X4OrgHeader);
        }

        /// <summary>
        /// Strips leading "RE:" prefixes first, then "FW:" prefixes, ignoring case and dropping the
        /// whitespace after each. Example: "Re: RE:  fw: Plan" becomes "fw: Plan" after the RE loop
        /// and "Plan" after the FW loop. Because the RE loop finishes before the FW loop, "FW: RE:
        /// Plan" ends as "RE: Plan". "FWD:" is not removed.
        /// </summary>
        public static string NormalizeEmailSubject(string emailSubject)
        {
            //to handle nulls
            if (String.IsNullOrEmpty(emailSubject)) { return String.Empty; }

            string mySubject = emailSubject;
            if (mySubject.Length >= 3)
            {
                while (mySubject.Substring(0, 3).ToUpper().CompareTo("RE:") == 0)
                {
                    mySubject = mySubject.Substring(3).TrimStart();
                    // Stops once fewer than three characters remain, since Substring(0, 3) needs
                    // at least three.
                    if (mySubject.Length < 3) { break; }
                }
            }

            if (mySubject.Length >= 3)
            {
                while (mySubject.Substring(0, 3).ToUpper().CompareTo("FW:") == 0)
                {
                    mySubject = mySubject.Substring(3).TrimStart();
                    if (mySubject.Length < 3) { break; }
                }
            }

            return mySubject;
        }

        public static string RemoveTitleTagFromHtml(string html)
        {
            // The count of 1 removes only the first title element.
            return HtmlTitleRegEx.Replace(html, string.Empty, 1);
        }

        /// <summary>
        /// Decodes only soft line breaks, "=20" before a line break, "=3D" and one trailing "=00".
        /// On Windows, "a=\r\nb=3Dc" becomes "ab=c".
        /// </summary>
        public static string DecodeQuotedPrintable(string text)
        {
            if (string.IsNullOrEmpty(text)) { return text; }

            text = text.Replace("=" + Environment.NewLine, "");
            text = text.Replace("=20" + Environment.NewLine, Environment.NewLine);
            text = text.Replace("=3D", "=");
            if (text.EndsWith("=00"))
            {
                text = text.Substring(0, text.Length - 3);
            }

            return text;
        }

        /// <summary>
        /// Needs a content id or content location, neither of which may be the literal "none", plus
        /// a MIME type starting with "image/". For example, "image/png" with a content id is
        /// inline, but the same type with no id and no location is not.
        /// </summary>
        public static bool IsInlineImage(string mimeTag, string contentId, string contentLocation)
        {
            if (string.IsNullOrWhiteSpace(contentId) && string.IsNullOrWhiteSpace(contentLocation)) { return false; }
            if (contentId == "none") { return false; }
            if (contentLocation == "none") { return false; }
            return (mimeTag ?? "").Trim().StartsWith(ImageMimeTagPrefix, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool IsPgpSignatureFile(string mimeType, string fileName)
        {
            return (mimeType ?? "").Trim().Equals("application/pgp-signature");
        }

        /// <summary>
        /// With neither id nor location, the image counts as referenced. Otherwise the key is
        /// "cid:" plus the content id, or the location when the id is null or empty, with NUL
        /// characters removed. If the HTML body contains the key (ignoring case), the result is
        /// whether any collected tag contains it, and RTF is not checked. Otherwise an RTF body
        /// containing the key (case-sensitive) gives true.
        /// </summary>
        public static bool BodyContainsImageReference(string contentId, string bodyHtml, string bodyRtf,
            string contentLocation, List<string> imgList)
        {
            if (string.IsNullOrWhiteSpace(contentId) && string.IsNullOrWhiteSpace(contentLocation)) { return true; }

            string compareString = (contentId?.Length ?? 0) > 0 ? "cid:" + contentId : contentLocation;
            compareString = compareString.Replace("\0", "");

            if (!string.IsNullOrWhiteSpace(bodyHtml) && bodyHtml.Contains(compareString, StringComparison.CurrentCultureIgnoreCase))
                return IsImageEmbedded(imgList, compareString);
            
            if (!string.IsNullOrWhiteSpace(bodyRtf) && bodyRtf.Contains(compareString))
                return true;

            return false;
        }

        private static bool IsImageEmbedded(List<string> imgList, string compareString)
        {
            return imgList.Any(x => x.Contains(compareString, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Body tags are added first, then img and v:imagedata tags, each as the full opening-tag
        /// text. Null or empty HTML gives an empty list.
        /// </summary>
        public static List<string> LoadImageSourcesFromHtml(string htmlContent)
        {
            List<string> list = new List<string>();

            if (!string.IsNullOrEmpty(htmlContent))
            {
                LoadMatchingContent(BodyRegEx.Matches(htmlContent), list);
                LoadMatchingContent(ImgRegEx.Matches(htmlContent), list);
            }
            return list;
        }

        private static void LoadMatchingContent(MatchCollection matches, List<string> imgList)
        {
            if (matches.Count > 0)
                foreach (Match m in matches)
                    imgList.Add(m.Value);
        }

        public static string GetShortContentId(string cid)
        {
            if (string.IsNullOrWhiteSpace(cid)) { return ""; }
            string id = cid.Replace("cid:", "");
            var pos = id.IndexOf('@');
            if (pos > 0) id = id.Substring(0, pos);
            if (id.StartsWith("http://"))
            {
                id = id.Split(new [] { '/' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
            }
            return id;
        }
    }
}
