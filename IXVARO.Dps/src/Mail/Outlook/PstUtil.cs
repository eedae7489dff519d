/*
 * Helpers that turn Outlook PST and MSG messages into DpsEmail records: sender recovery from raw
 * Internet headers, folder path cleanup, classification of secure messages, verb and date mapping,
 * and choice of body text. GetSecurityType has one overload per message type (Aspose MapiMessage,
 * Independentsoft Msg and the processor's own Email). Each overload finds the first S/MIME-named
 * attachment and hands its name and the message class to the string overload, which holds the
 * rules. SetContentFromTextBody uses TextFromHtml to render an HTML body as text and compares that
 * with the plain body before storing one of them.
 */
using Aspose.Email.Mapi;
using Chilkat;
using HtmlAgilityPack;
using VELMELIA.Logging;
using IXVARO.Dps;

using IXVARO.PstMsgProcessor.Output;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Web;

namespace IXVARO.Dps.Mail.Outlook
{
    public static class PstUtil
    {
        public static readonly DateTime OutlookNullDate = new DateTime(4501, 1, 1);
        /// <summary>
        /// ToValidatedUniversalTime maps this value to default(DateTime).
        /// </summary>
        public static readonly DateTime OutlookNullDateTime = new DateTime(1601, 1, 1);
        public static readonly DateTime OutlookEmptyDate = new DateTime(1899, 1, 1);
        /// <summary>
        /// A new list is built on every access, so a caller that changes it does not affect later
        /// reads; the entries are lower case to match the lower-casing done in GetSecurityType.
        /// </summary>
        public static List<string> SecureAttachNamesList => new List<string>
        {
            SecureAttachNames.Smimep7m,
            SecureAttachNames.Smimep7s,
            SecureAttachNames.SmimeTxt
        };

        private const string ChilkatBundleKey = "CHILKAT_UNLOCK_CODE_PLACEHOLDER";
        private const string PstRootFolderName = "Top of Outlook data file";
        private const string TopPstFolderName = "Top of Personal Folders";

        public static class MessageClassNames
        {
            public const string IPM_NOTE = "IPM.NOTE";
            public const string IPM_NOTE_SECURE = "IPM.NOTE.SECURE";
            public const string IPM_NOTE_SECURE_SIGNED = "IPM.NOTE.SECURE.SIGNED";
            public const string IPM_NOTE_SECURE_SIGN = "IPM.NOTE.SECURE.SIGN";
            public const string IPM_NOTE_SMIME = "IPM.NOTE.SMIME";
            public const string IPM_NOTE_SMIME_SIGNED = "IPM.NOTE.SMIME.SIGNED";
            public const string IPM_NOTE_SMIME_MULTIPARTSIGNED = "IPM.NOTE.SMIME.MULTIPARTSIGNED";
        }

        public static class SecureAttachNames
        {
            public const string Smimep7m = "smime.p7m";
            public const string Smimep7s = "smime.p7s";
            public const string SmimeTxt = "smime.txt";
        }

        /// <summary>
        /// Reads the sender and originator names and addresses from the Internet message headers using Chilkat,
        /// for address types that are not SMTP.
        /// </summary>
        public static void ExtractSenderFieldsFromHeaders(DpsEmail doc, string fromAddressType, string originatorAddressType,
            out string smtpFromName, out string smtpFromAddress, out string smtpOriginatorName, out string smtpOriginatorAddress)
        {
            // All four outputs start empty, so every early return leaves them defined.
            smtpFromName = string.Empty;
            smtpFromAddress = string.Empty;
            smtpOriginatorName = string.Empty;
            smtpOriginatorAddress = string.Empty;

            // Nothing is read when the stored header block is empty.
            if (doc.MessageHeaders.Length <= 0)
                return;

            using (var mime = new Chilkat.Mime())
            {
                // The component is unlocked before LoadMime parses the stored headers as a MIME
                // message.
                mime.UnlockComponent(ChilkatBundleKey);
                mime.LoadMime(doc.MessageHeaders);

                string name;
                string address;

                // The From header is read only when the originator type is not SMTP; otherwise the
                // originator outputs stay empty.
                if (originatorAddressType != @"SMTP")
                {
                    var headerFrom = mime.GetHeaderField(@"from") ?? string.Empty;
                    if (!string.IsNullOrEmpty(headerFrom) && MailUtil.TryParseSmtp(headerFrom, out name, out address, true))
                    {
                        if (!string.IsNullOrEmpty(name))
                            smtpOriginatorName = name;
                        if (!string.IsNullOrEmpty(address))
                            smtpOriginatorAddress = address;
                    }
                }

                // The from values default to the originator values, so when the from type is SMTP
                // the method returns with both pairs equal.
                smtpFromName = smtpOriginatorName;
                smtpFromAddress = smtpOriginatorAddress;

                if (fromAddressType == "SMTP")
                    return;

                // Return-Path header first, then the Sender header
                var senderHeader = mime.GetHeaderField(@"return-path") ?? string.Empty;
                if (string.IsNullOrEmpty(senderHeader))
                    senderHeader = mime.GetHeaderField(@"sender") ?? string.Empty;
                // With neither header present, the from values keep the originator fallback.
                if (string.IsNullOrEmpty(senderHeader))
                    return;

                if (MailUtil.TryParseSmtp(senderHeader, out name, out address, true))
                {
                    // Only non-blank parsed parts override, so a header with an address but no
                    // display name keeps the earlier name.
                    if (!string.IsNullOrWhiteSpace(name))
                        smtpFromName = name;

                    if (!string.IsNullOrWhiteSpace(address))
                        smtpFromAddress = address;
                }
            }
        }

        /// <summary>
        /// Removes the personal folders and data-file root segments wherever they occur, collapses
        /// doubled backslashes and trims backslashes at both ends. For example, 'Top of Personal
        /// Folders\Inbox\Sub\' becomes 'Inbox\Sub', and 'Top of Outlook data file\Inbox' becomes
        /// '\Inbox' and then 'Inbox'.
        /// </summary>
        public static string FormatItemPath(string embeddedPath)
        {
            var itemPath = embeddedPath.Replace("Top of Personal Folders\\", string.Empty);
            itemPath = itemPath.Replace(PstRootFolderName, string.Empty);
            itemPath = itemPath.Replace("\\\\", "\\");

            if (itemPath.StartsWith("\\"))
                itemPath = itemPath.TrimStart('\\');

            if (itemPath.EndsWith("\\"))
                itemPath = itemPath.TrimEnd('\\');

            return itemPath;
        }

      public static byte[] GetBytes(string str)
        {
            // Copies the raw UTF-16 code units in machine byte order with no encoding step, two
            // bytes per char; "AB" yields four bytes.
            var bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static bool IsAppointment(this DpsEmail doc)
        {
            return doc.MessageClassMapping == MessageClassMappings.Appointment ||
                doc.MessageClassMapping == MessageClassMappings.AppointmentException ||
                doc.MessageClassMapping == MessageClassMappings.MeetingRequest ||
                doc.MessageClassMapping == MessageClassMappings.MeetingResponse;
        }

        public static MessageSecurityTypes GetSecurityType(MapiMessage message)
        {
            // Names are lower-cased before matching, so 'SMIME.P7M' is found; only the first match
            // is passed on, and no match gives an empty name.
            var attach = message.Attachments.FirstOrDefault(x => SecureAttachNamesList.Contains(x.FileName?.ToLower() ?? string.Empty));
            var attachName = attach?.FileName ?? string.Empty;

            return GetSecurityType(message.MessageClass, attachName);
        }

        public static MessageSecurityTypes GetSecurityType(Independentsoft.Msg.Message message)
        {
            var attach = message.Attachments.FirstOrDefault(x => SecureAttachNamesList.Contains(x.FileName?.ToLower() ?? string.Empty));
            var attachName = attach?.FileName ?? string.Empty;

            return GetSecurityType(message.MessageClass, attachName);

        }

        public static MessageSecurityTypes GetSecurityType(IXVARO.PstMsgProcessor.Output.Email message)
        {
            // This overload matches on DisplayName rather than FileName.
            var attach = message.Attachments.FirstOrDefault(x => SecureAttachNamesList.Contains(x.DisplayName?.ToLower() ?? string.Empty));
            var attachName = attach?.DisplayName ?? string.Empty;

            return GetSecurityType(message.MessageClass, attachName);
        }

        public static MessageSecurityTypes GetSecurityType(string messageClass, string attachmentDisplayName)
        {
            // A blank class means no security, whatever the attachments are.
            if (string.IsNullOrWhiteSpace(messageClass))
                return MessageSecurityTypes.None;

            // Upper-casing makes the class match case-insensitive, so 'ipm.note.smime' reaches the
            // SMIME case.
            messageClass = messageClass.ToUpperInvariant();
            switch (messageClass)
            {
                case MessageClassNames.IPM_NOTE_SMIME_SIGNED:
                    return MessageSecurityTypes.SMIME_Signed;
                case MessageClassNames.IPM_NOTE_SMIME_MULTIPARTSIGNED:
                    // A multipart-signed class counts as encrypted only when the attachment found
                    // is smime.p7m; any other name, including none, gives signed.
                    return string.Equals(attachmentDisplayName, SecureAttachNames.Smimep7m, StringComparison.OrdinalIgnoreCase)
                        ? MessageSecurityTypes.SMIME_Encrypted
                        : MessageSecurityTypes.SMIME_Signed;
                case MessageClassNames.IPM_NOTE_SMIME:
                    return MessageSecurityTypes.SMIME_Encrypted;
                case MessageClassNames.IPM_NOTE_SECURE_SIGNED:
                    return MessageSecurityTypes.MsOldSec_Signed;
                case MessageClassNames.IPM_NOTE_SECURE:
                    return MessageSecurityTypes.MsOldSec_Encrypted;
                // A plain note is classified by its attachment alone: smime.p7m gives encrypted,
                // smime.p7s gives signed, and anything else gives None.
                case MessageClassNames.IPM_NOTE:
                    return string.Equals(attachmentDisplayName, SecureAttachNames.Smimep7m, StringComparison.OrdinalIgnoreCase)
                        ? MessageSecurityTypes.SMIME_Encrypted
                        : string.Equals(attachmentDisplayName, SecureAttachNames.Smimep7s, StringComparison.OrdinalIgnoreCase)
                            ? MessageSecurityTypes.SMIME_Signed
                            : MessageSecurityTypes.None;
                // Classes with no case here, such as IPM.NOTE.SECURE.SIGN or classes with longer
                // suffixes, give None.
                default:
                    return MessageSecurityTypes.None;
            }
        }

        /// <summary>
        /// Codes other than 102, 103 and 104, including 0, map to "None".
        /// </summary>
        public static string MapLastVerbExecuted(long lastVerbExecuted)
        {
            switch (lastVerbExecuted)
            {
                case 102:
                    return "ReplyToSender";
                case 103:
                    return "ReplyToAll";
                case 104:
                    return "Forward";
                default:
                    return "None";
            }
        }

        public static void SetContentFromTextBody(DpsEmail doc, string body, string bodyHtml, int emailHashingVersion)
        {
            try
            {
                // A null plain body is treated as empty for the comparison.
                var textBody = body ?? string.Empty;

                if (!string.IsNullOrEmpty(bodyHtml))
                {
                    var textFromHtml = TextFromHtml(bodyHtml);
                    // if converted html to text is longer, use that - otherwise use the text that would have been imported
                    int htmlCt;
                    int textCt;
                    
                    // compare ignoring carriage return and line feeds, spaces and null characters
                    switch (emailHashingVersion) {
                        case 1:
                            htmlCt = textFromHtml.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("\0", string.Empty).Length;
                            textCt = textBody.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("\0", string.Empty).Length;
                            break;
                        case 2:
                        case 3:
                            // Versions 2 and 3 also drop non-breaking spaces, which HTML decoding
                            // produces from &nbsp;.
                            htmlCt = textFromHtml.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("\0", string.Empty).Replace("\u00A0", string.Empty).Length;
                            textCt = textBody.Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty).Replace("\0", string.Empty).Replace("\u00A0", string.Empty).Length;
                            break;
                        // An unknown version throws, and the catch below then stores the plain
                        // body, so the method does not fail.
                        default:
                            throw new Exception($"Unknown EmailHashVersion found in PstUtil [{emailHashingVersion}]");
                    }

                    // Ties go to the plain body. For example, HTML text "Hi there" counts 7
                    // characters against 2 for "Hi\r\n", so the HTML rendering is stored.
                    doc.Content = htmlCt > textCt ? textFromHtml : textBody;
                }
                else
                {
                    doc.Content = body ?? string.Empty;
                }
            }
            catch
            {
                // Any failure, including HTML parsing or an unknown hashing version, falls back to
                // the plain body.
                doc.Content = body ?? string.Empty;
            }
            finally
            {
                // Runs on every path, so ContentSize always equals the stored content's length in
                // chars.
                doc.ContentSize = (doc.Content ?? string.Empty).Length;
            }
        }

        public static string TextFromHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return "";
            }
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            //Node containing HTML 
            HtmlNode bodyNode = doc.DocumentNode.SelectSingleNode("//body");

            // Only the body element is rendered; HTML without a body element yields an empty
            // string.
            if (bodyNode != null)
            {
                // Remove script, style and comment nodes in html
                var nodesToRemove = bodyNode.DescendantNodesAndSelf().Where(n => n.Name == "script" || n.Name == "style" || n.Name == "#comment").ToList();
                // The matches are collected with ToList first, so the tree is not changed while it
                // is being enumerated.
                nodesToRemove.ForEach(n => n.Remove());

                // Entities are decoded after the text is taken, so "&amp;" becomes "&" and
                // "&nbsp;" becomes a non-breaking space.
                return HttpUtility.HtmlDecode(bodyNode.InnerText);
            }
            return "";
        }

        public static DateTime ToValidatedUniversalTime(this DateTime d)
        {
            // default(DateTime) passes through unchanged and OutlookNullDateTime maps to default;
            // any other value goes through ToUniversalTime, which treats an Unspecified kind as
            // local time.
            if (d == default(DateTime))
                return d;
            return d == OutlookNullDateTime ? default(DateTime) : d.ToUniversalTime();
        }
    }
}
