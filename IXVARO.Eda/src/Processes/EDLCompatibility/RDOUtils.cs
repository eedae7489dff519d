/*
 * Builds one long text string that describes an Outlook item read through Redemption RDO objects,
 * so that identical items give identical strings. GetHashString drives the work in a fixed order.
 * HashNonEmail adds item-type fields and may set parameters.IsRecurringParent. Recipients come
 * from the MAPI recipient table with fallbacks. The body comes from the plain, MAPI or HTML
 * sources, and the sender, message ID and subject follow. Attachment names are gathered next, and
 * each accepted attachment is saved to a temp file and recorded in ValidAttachments.
 * GetAttachmentContentHash reads that list before GetHashString clears it. Signed or encrypted
 * items instead have their first attachment saved, optionally decrypted and unwrapped, then
 * imported into a new item so its body and attachment names can be read.
 */
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;
using IXVARO.Dps;
using IXVARO.Dps.FormatHelpers;
using IXVARO.Dps.Mail.Mime;
using IXVARO.Dps.Mail.Outlook;
using IXVARO.EdaCommon;
using mshtml;
using Redemption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace IXVARO.Eda.Processes.EDLCompatibility
{
    /// <summary>
    /// Keeps per-call state in ValidAttachments, which GetHashString fills through the attachment
    /// scan and clears before returning, so one instance handles one GetHashString call at a time.
    /// </summary>
    internal class RDOUtils
    {
        /// <summary>
        /// CleanAttachmentName replaces each of these strings in list order with the replacement
        /// text; "\r\n" comes before "\r" and "\n", so a CRLF pair becomes one replacement rather
        /// than two.
        /// </summary>
        static readonly List<string> InvalidAttachmentCharsList = new List<string> { ":", "\"", "*", "?", "<", ">", "|", "\r\n", "\r", "\n" };

        /// <summary>
        /// UnpackOleAttachment upper-cases both sides and accepts a structured-storage OLE
        /// attachment when its ProgID contains any of these prefixes as a substring; for example, a
        /// ProgID containing "EXCEL.S" passes.
        /// </summary>
        static readonly List<string> ValidOleAttachProgIds = new List<string> { "Word.Doc", "Excel.S", "PowerPo", "AcroExc", "SnapSho", "Package", "Outlook.FileAttach", "MSProje", "MSPub", "Visio.D" };

        /// <summary>
        /// Filled by AppendAllButEmbeddedImagesAttachmentNames in attachment order, read by
        /// GetAttachmentContentHash, and cleared at the end of GetHashString; the temp files it
        /// points to are left on disk.
        /// </summary>
        private List<AttachmentInfo> ValidAttachments { get; set; } = new List<AttachmentInfo>();

        /// <summary>
        /// GetBody skips the dtSearch fallback for these classes. Matching is whole-string and
        /// case-insensitive, so a longer class such as "IPM.Appointment.Custom" is not excluded,
        /// unlike the prefix checks in GetRefinedHtml.
        /// </summary>
        private readonly HashSet<string> ExcludedMessageClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                                                                    {
                                                                        "IPM.APPOINTMENT", "IPM.SCHEDULE.MEETING", "IPM.ACTIVITY", "IPM.JOURNAL",
                                                                        "IPM.TASK", "IPM.CONTACT", "IPM.DISTLIST", "IPM.STICKYNOTE", "IPM.MEETING",
                                                                        "REPORT.IPM.NOTE.DR", "REPORT.IPM.NOTE.NDR", "REPORT.IPM.NOTE.IPNRN", "REPORT.IPM.NOTE.IPNNRN"
                                                                    };

        /// <summary>
        /// The format code for saving embedded messages in SaveEmbeddedMessageAttachment; the
        /// constructor sets it from the Outlook major version.
        /// </summary>
        private int Save_As_Type;

        /// <summary>
        /// Supplies every temp path used here: saved attachments, S/MIME files and re-serialized
        /// MIME files. Nothing in this class deletes them.
        /// </summary>
        readonly TemporaryFileManager tempFileManager;

        /// <summary>
        /// If true, preserve X400 addresses, else will attempt to convert to smtp
        /// </summary>
        readonly bool PreserveX400 = false;
        /// <summary>
        /// If true, get SMTP from X400 field, else will generate in x400=>smtp format
        /// </summary>
        readonly bool IsX400Legacy = false;
        /// <summary>
        /// The constructor overwrites this initializer, so the default true only matters if another
        /// constructor is added.
        /// </summary>
        readonly bool HashAttachments = true;
        /// <summary>
        /// Read only by the constructor, to choose Save_As_Type.
        /// </summary>
        readonly int OutlookMajorVersion;
        /// <summary>
        /// MAPI property tags carry the property ID in the high 16 bits and the type in the low 16
        /// bits: 0x001F is a Unicode string, 0x001E an ANSI string, 0x0003 a 32-bit integer and
        /// 0x000B a boolean. The _A/_W pairs read the same property in either string form.
        /// </summary>
        const int PR_ATTACH_CONTENT_ID_W = 0x3712001F;
        const int PR_ATTACH_CONTENT_LOCATION_W = 0x3713001F;
        const int PR_ATTACH_FILENAME_A = 0x3704001E;
        const int PR_ATTACH_FILENAME_W = 0x3704001F;
        const int PR_ATTACH_LONG_FILENAME_A = 0x3707001E;  // used by MAPI
        const int PR_ATTACH_LONG_FILENAME_W = 0x3707001F;  // used by MAPI
        const int PR_ATTACH_PATHNAME_A = 0x3708001E;       // used by MAPI
        const int PR_ATTACH_PATHNAME_W = 0x3708001F;       // used by MAPI
        const int PR_BODY_A = 0x1000001E;
        const int PR_BODY_W = 0x1000001F;
        const int PR_TRANSPORT_MESSAGE_HEADERS = 0x7D001E;
        const int PR_INTERNET_MESSAGE_ID = 0x1035001E;
        const int PR_DISPLAY_NAME = 0x3001001E;
        const int PR_DISPLAY_NAME_W = 0x3001001F;
        const int PR_EMAIL_ADDRESS = 0x3003001E;
        const int PR_EMAIL_ADDRESS_W = 0x3003001F;
        const int PR_RECIPIENT_TYPE = 0x0C150003;
        const int PR_SMTP_ADDRESS = 0x39FE001E;
        const int PR_ORIGINAL_EMAIL_ADDRESS = 0x403E001E;
        const int PR_ADDRESS_TYPE = 0x3002001E;
        const int PR_ATTACH_METHOD = 0x37050003;
        /// <summary>
        /// GetAttachmentName, AppendEmbeddedMsgInfo, BlockSecureEmailAttachment and
        /// ValidForSmimeProcessing compare against these names case-insensitively, so the exact
        /// spelling matters for matching.
        /// </summary>
        const string UntitledAttachment = "Untitled Attachment";
        const string MsgExt = ".msg";
        const string UntitledAttachmentMsg = "Untitled Attachment.msg";
        const int PR_RTF_IN_SYNC = 0x0E1F000B;
        const int PR_ATTACH_LONG_PATHNAME = 0x370D001E;
        const int PR_DISPLAY_TO = 0x0E04001E;
        const int PR_DISPLAY_CC = 0x0E03001E;
        const int PR_DISPLAY_BCC = 0x0E02001E;
        public const string CHILKAT_UNLOCK_CODE = "CHILKAT_UNLOCK_CODE_PLACEHOLDER";
        /// <summary>
        /// Threshold in characters: a decoded S/MIME body replaces the plain body only when it is
        /// longer than this, and GetBody blanks whitespace-only bodies no longer than this.
        /// </summary>
        const int EDL_BODY_LIMIT = 64;
        /// <summary>
        /// A recipient address equal to this text is treated as having no address in
        /// GetRecipientAddressesEx.
        /// </summary>
        const string TAG_MISSING = "-2147221233";
        const int TIME_OUT = 30000; // timeout for html->text conversions (ms)

        /// <summary>
        /// Attachment types and save formats passed as casts to Redemption enums; CDO_OLE and
        /// CDO_FILE_LINK are checked next to the named rdoAttachmentType values.
        /// </summary>
        const int CDO_FILE_LINK = 2;
        const int CDO_OLE = 3;
        const int OLMSG_UNICODE = 9;
        const int OLMSG = 3;
        const int MAILFMT_RFC822 = 1024;

        /// <summary>
        /// Values of the PR_RECIPIENT_TYPE column; rows with any other value, including an
        /// unparseable one read as 0, go into no recipient list.
        /// </summary>
        const int MAPI_TO = 1;
        const int MAPI_CC = 2;
        const int MAPI_BCC = 3;

        /// <summary>
        /// Values for Sensitivity and BodyFormat comparisons; only OL_PRIVATE maps to "1" in the
        /// type-specific hashes.
        /// </summary>
        const int OL_PRIVATE = 2;
        const int OL_FORMAT_PLAIN = 1;
        const int OL_FORMAT_HTML = 2;

        /// <summary>
        /// Passed unchanged to the dtSearch Options and FileConverter in
        /// ExtractTextFromHtmlBodyUsingDtSearch.
        /// </summary>
        const int DTSEARCH_FIELD_FLAGS = 0x603;
        const int DTSEARCH_OUTPUT_FORMAT = 238;
        const int DTSEARCH_INPUT_TYPE = 226;

        /// <summary>
        /// Stores the settings and picks the embedded-message save format: a major version of 11 or
        /// higher gives OLMSG_UNICODE (9), anything lower OLMSG (3). For example, 16 gives 9 and 10
        /// gives 3.
        /// </summary>
        public RDOUtils(TemporaryFileManager tempFileManager, bool preserveX400, bool isX400Legacy, bool hashAttachments, int outlookMajorVersion)
        {
            this.tempFileManager = tempFileManager;
            PreserveX400 = preserveX400;
            IsX400Legacy = isX400Legacy;
            HashAttachments = hashAttachments;
            OutlookMajorVersion = outlookMajorVersion;
            Save_As_Type = OutlookMajorVersion >= 11 ? OLMSG_UNICODE : OLMSG;
        }

        /// <summary>
        /// Appends bcc, body, cc, sender, message ID, subject, to, attachment names, type-specific
        /// text and, when enabled, the attachment content hash, in that order. Any change to that
        /// order or to a helper's output changes the string for every item.
        /// </summary>
        internal string GetHashString(Parameters parameters, RDOSession rdoSession)
        {
            StringBuilder hashStringBuilder = new StringBuilder();
            StringBuilder msgSpecificProperties = new StringBuilder();

            // Runs first because HashAppointment, HashMeeting and HashTask may set
            // parameters.IsRecurringParent, which the non-S/MIME attachment scan below reads. Its
            // text is held back and appended near the end.
            HashNonEmail(parameters, msgSpecificProperties);
            string attachmentNames = string.Empty;
            (string to, string cc, string bcc) = GetRecipientAddressesEx(parameters.GetMessageRef());
            (to, cc, bcc) = FixRecipients((to, cc, bcc), parameters.GetMessageRef());
            // Bcc goes first; the other recipient lists are appended later, after the body and
            // between other fields.
            hashStringBuilder.Append(bcc);

            string body = GetBody(parameters.GetMessageRef());

            // The S/MIME route is taken only when the caller flags the item and its first
            // attachment is named like an S/MIME part or is untitled.
            if (parameters.IsSignedOrEncrypted && ValidForSmimeProcessing(parameters.GetMessageRef()))
            {
                (bool result, string decodedBody, string decodedAttachmentNames) = ProcessSmimeEmail(parameters, rdoSession);

                // A decoded body of 64 characters or fewer leaves the outer body in place; for
                // example, a 40-character decoded body is ignored, but a 200-character one
                // replaces it.
                if (!string.IsNullOrEmpty(decodedBody) && decodedBody.Length > EDL_BODY_LIMIT)
                {
                    body = decodedBody ?? "";
                }

                // Names from the decoded message always replace the outer names, even when empty.
                // That scan has already added the decoded message's attachments to
                // ValidAttachments.
                attachmentNames = decodedAttachmentNames ?? "";
            }
            else
            {
                // Names go into a separate builder so they can be appended after the subject and
                // recipients rather than where they are gathered.
                StringBuilder hashStringBuilderNames = new StringBuilder();

                GenerateAttachmentNamesString(parameters.GetMessageRef(), hashStringBuilderNames, parameters.IsSecureEmail, parameters.IsRecurringParent);

                attachmentNames = hashStringBuilderNames.ToString();
            }

            hashStringBuilder.Append(body);
            hashStringBuilder.Append(cc);
            hashStringBuilder.Append(GetSenderEmailAddress(parameters.GetMessageRef()));
            hashStringBuilder.Append(GetCleanIntMsgID(parameters.GetMessageRef()));
            hashStringBuilder.Append(SafeGet(() => { return parameters.GetMessageRef().Subject; }));
            hashStringBuilder.Append(to);

            if (!string.IsNullOrEmpty(attachmentNames))
            {
                hashStringBuilder.Append(attachmentNames);
            }

            // The type-specific text gathered at the start is placed after the attachment names.
            hashStringBuilder.Append(msgSpecificProperties);

            if (HashAttachments)
            {
                // The return value is not used; the method appends the combined MD5 itself, or
                // nothing when there is no attachment data or any attachment is unusable.
                GetAttachmentContentHash(hashStringBuilder);
            }

            // Cleared so the next call starts with an empty list; the paths are dropped but the
            // temp files stay.
            ValidAttachments.Clear();
            return hashStringBuilder.ToString();
        }

        /// <summary>
        /// Fills each empty list independently: first from the item's To/CC/BCC property, then from
        /// the matching PR_DISPLAY_* field; non-empty inputs are kept as given. Null inputs become
        /// empty strings, and an exception keeps whatever was resolved before it.
        /// </summary>
        internal (string to, string cc, string bcc) FixRecipients((string to, string cc, string bcc) tuple, RDOMail item)
        {
            string toList = tuple.to ?? string.Empty;
            string ccList = tuple.cc ?? string.Empty;
            string bccList = tuple.bcc ?? string.Empty;

            try
            {
                if (toList.Length == 0)
                {
                    if (item.To?.Length > 0)
                        toList = item.To;

                    if (toList.Length == 0)
                        toList = TryGetField(item, PR_DISPLAY_TO);
                }

                if (ccList.Length == 0)
                {
                    if (item.CC?.Length > 0)
                        ccList = item.CC;

                    if (ccList.Length == 0)
                        ccList = TryGetField(item, PR_DISPLAY_CC);
                }

                if (bccList.Length == 0)
                {
                    if (item.BCC?.Length > 0)
                        bccList = item.BCC;

                    if (bccList.Length == 0)
                        bccList = TryGetField(item, PR_DISPLAY_BCC);
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error($"Error resolving recipients.\n{ex.ToLogMessage()}");
            }

            return (toList, ccList, bccList);
        }

        /// <summary>
        /// Byte overloads hash the data as given and return upper-case hex: 32 characters for MD5,
        /// 40 for SHA-1.
        /// </summary>
        internal string GetMD5HashString(byte[] content)
        {
            return GetHexStringFromBytes(GetMD5HashBytes(content));
        }

        internal string GetSHA1HashString(byte[] content)
        {
            return GetHexStringFromBytes(GetSHA1HashBytes(content));
        }

        /// <summary>
        /// String overloads hash the UTF-16LE bytes (Encoding.Unicode), so "ab" hashes 4 bytes and
        /// gives a different result than hashing its UTF-8 form.
        /// </summary>
        internal string GetMD5HashString(string hashString)
        {
            return GetHexStringFromBytes(GetMD5HashBytes(Encoding.Unicode.GetBytes(hashString)));
        }

        internal string GetSHA1HashString(string hashString)
        {
            return GetHexStringFromBytes(GetSHA1HashBytes(Encoding.Unicode.GetBytes(hashString)));
        }

        /// <summary>
        /// Works on attachment 1 of the item. An item whose class equals the SMIME_Encrypted name
        /// is decrypted first and continues only if decryption succeeds; any other item goes
        /// straight to unwrapping and import. The result is (false, "", "") on any failure or
        /// failed decryption.
        /// </summary>
        internal (bool result, string bodyText, string attachmentNames) ProcessSmimeEmail(Parameters parameters, RDOSession rdoSession)
        {
            RDOAttachment rdoAttachment = null;
            (bool result, string bodyText, string attachmentNames) decodedTuple = (false, "", "");

            try
            {
                // This local shadows the field, so the embedded message is saved with format 9
                // whatever the Outlook version.
                int Save_As_Type = 9;
                // Compares the message class with the enum member's name as text, so it must match
                // exactly and case-sensitively.
                bool isProbablyNDREmbedded = parameters.MessageClass == MessageSecurityTypes.SMIME_Encrypted.ToString();
                bool signedContentDecryted = false;

                // Redemption collections are 1-based, so index 1 is the first attachment;
                // ValidForSmimeProcessing has checked that at least one exists.
                rdoAttachment = parameters.GetMessageRef().Attachments[1];

                string fileToDecrypt = ".eml";
                string tempFilePath = tempFileManager.GetTempFileName(fileToDecrypt);

                // A plain attachment is saved as raw file content; an embedded message is saved
                // through SaveAs so its MIME form can be decrypted or unwrapped.
                if (rdoAttachment.EmbeddedMsg == null)
                {
                    rdoAttachment.SaveAsFile(tempFilePath);
                }
                else
                {
                    rdoAttachment.EmbeddedMsg.SaveAs(tempFilePath, Save_As_Type);
                }

                var decryptFilePath = tempFileManager.GetTempFileName(fileToDecrypt);

                // Released as soon as the file is written; the finally block covers an exception
                // thrown before this point.
                ComHelper.ReleaseComObject(ref rdoAttachment);

                if (isProbablyNDREmbedded)
                {
                    (bool decryptionOutcome, string decryptedFile) = DecryptP7M(tempFilePath, decryptFilePath);

                    if (decryptionOutcome)
                    {
                        tempFilePath = decryptedFile;
                        signedContentDecryted = true;
                    }
                }

                // When decryption succeeded, DecryptP7M has already unwrapped the envelope, so the
                // last argument is false to avoid unwrapping a second time.
                if (!isProbablyNDREmbedded || signedContentDecryted)
                {
                    decodedTuple = ExtractP7MAttachments(rdoSession, parameters.IsSecureEmail, tempFilePath, !signedContentDecryted);
                }

                return (decodedTuple.result, decodedTuple.bodyText, decodedTuple.attachmentNames);
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error($"Unexpected error decrypting smime email.\n{ex.ToLogMessage()}");
            }
            finally
            {
                ComHelper.ReleaseComObject(ref rdoAttachment);
            }

            return decodedTuple;
        }

        /// <summary>
        /// Returns true when there is at least one attachment and the first one's file name starts
        /// with "smime" in any case (for example "smime.p7m") or equals "Untitled Attachment". An
        /// error reading the attachments returns false.
        /// </summary>
        public bool ValidForSmimeProcessing(RDOMail rdoMail)
        {
            bool validForSmimeProcessing = false;

            try
            {
                if (rdoMail.Attachments.Count > 0)
                {
                    var fileName = SafeGet(() => { return rdoMail.Attachments[1].FileName; });

                    if (fileName.ToLower().StartsWith("smime"))
                    {
                        validForSmimeProcessing = true;
                    }
                    else if (fileName.ToLower() == UntitledAttachment.ToLower())
                    {
                        //sometimes the file name is untitled
                        validForSmimeProcessing = true;
                    }
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error($"smime check failed. \n{ex.ToLogMessage()}");
            }

            return validForSmimeProcessing;
        }

        /// <summary>
        /// Decrypts the PKI file with Chilkat Crypt2 into decryptFileName, then unwraps the S/MIME
        /// envelope into a third temp file with the same extension. It returns that file's path, or
        /// the decrypted path if unwrapping fails, and returns (false, "") if decryption fails or
        /// throws.
        /// </summary>
        internal (bool result, string mimeFile) DecryptP7M(string fileToDecrypt, string decryptFileName)
        {
            Chilkat.Crypt2 cypt = null;

            try
            {
                cypt = new Chilkat.Crypt2();
                cypt.UnlockComponent(CHILKAT_UNLOCK_CODE);
                cypt.CryptAlgorithm = "pki";

                if ((cypt.CkDecryptFile(fileToDecrypt, decryptFileName)))
                {
                    var unWrappedFile = tempFileManager.GetTempFileName(Path.GetExtension(fileToDecrypt));
                    var signedFile = DecodeSmimeAttachment(decryptFileName, unWrappedFile);
                    return (true, signedFile);
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error($"Error occured decrypting smime.\n{ex.ToLogMessage()}");
            }
            finally
            {
                cypt.Dispose();
            }

            return (false, "");
        }

        /// <summary>
        /// Returns the unwrapped path on success and the input path otherwise, so callers always
        /// get a file they can import.
        /// </summary>
        internal string DecodeSmimeAttachment(string fileToDecode, string unWrappedFile)
        {
            if (Dps.Mail.Smime.UnwrapSmimeEnvelopeToFile(fileToDecode, unWrappedFile))
            {
                return unWrappedFile;
            }

            return fileToDecode;
        }

        /// <summary>
        /// Optionally unwraps the file, imports it into a new RDOMail, then gathers attachment
        /// names (adding entries to ValidAttachments) and the body. The recurrence flag comes from
        /// the imported item's own type. An import that returns null still yields true with empty
        /// strings; an exception yields (false, "", "").
        /// </summary>
        internal (bool result, string bodyText, string attachmentNames) ExtractP7MAttachments(RDOSession rdoSession, bool isSecureEmail, string currentFilePath, bool decodeSmimeFile)
        {
            RDOMail rdoMail = null;
            StringBuilder hashStringBuilder = new StringBuilder();
            string body = string.Empty;

            try
            {
                if (decodeSmimeFile)
                {
                    var unWrappedFile = tempFileManager.GetTempFileName(Path.GetExtension(currentFilePath));
                    var signedFile = DecodeSmimeAttachment(currentFilePath, unWrappedFile);

                    currentFilePath = signedFile;
                }

                rdoMail = ConvertMimeToMsg(rdoSession, currentFilePath);

                if (rdoMail != null)
                {
                    var isRecurringItem = IsRecurringItem(rdoMail);

                    GenerateAttachmentNamesString(rdoMail, hashStringBuilder, isSecureEmail, isRecurringItem);
                    body = GetBody(rdoMail);
                }

                return (true, body, hashStringBuilder.ToString());
            }
            catch (Exception ex)
            {
            }
            finally
            {
                ComHelper.ReleaseComObject(ref rdoMail);
            }
            return (false, "", "");
        }

        /// <summary>
        /// Only appointment, meeting and task items carry a recurrence flag; any other object type
        /// is reported as non-recurring.
        /// </summary>
        private bool IsRecurringItem(object msg)
        {
            switch (msg)
            {
                case RDOAppointmentItem appItem:
                    return appItem.IsRecurring;

                case RDOMeetingItem meetingItem:
                    return meetingItem.IsRecurring;

                case RDOTaskItem taskItem:
                    return taskItem.IsRecurring;
            }

            return false;
        }

        /// <summary>
        /// Only a file containing a "=\n" soft line break is loaded into Chilkat Mime and written
        /// back out as a new .eml temp file. Otherwise, or if that re-serialization throws, the
        /// original path is returned unchanged.
        /// </summary>
        internal string PreprocessMimeFile(string mimeFilePath)
        {
            using (var mime = new Chilkat.Mime())
            {
                mime.UnlockComponent(CHILKAT_UNLOCK_CODE);

                string fixedFile = mimeFilePath;

                if (QuotedPrintableSoftReturnExist(mimeFilePath))
                {
                    try
                    {
                        mime.LoadMimeFile(mimeFilePath);

                        fixedFile = tempFileManager.GetTempFileName(".eml");

                        using (var fileStream = new FileStream(fixedFile, FileMode.Create, System.IO.FileAccess.ReadWrite))
                        {
                            var mimeBytes = mime.GetMimeBytes();
                            fileStream.Write(mimeBytes, 0, mimeBytes.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        VELMELIA.Logging.Log.Error($"Error while pre-processing mime file. Trying to process from original file.\n{ex.ToLogMessage()}");
                        fixedFile = mimeFilePath;
                    }
                }

                return fixedFile;
            }
        }

        /// <summary>
        /// Preprocesses the file, creates a new item in the Deleted Items folder and imports the
        /// RFC822 file into it. An item with HTML but a plain body format is switched to HTML,
        /// ATT*.DAT names are renumbered, and the item is marked sent when SentOn holds a real
        /// date. The folder is released when the using block ends; the returned item belongs to the
        /// caller, who must release it.
        /// </summary>
        public RDOMail ConvertMimeToMsg(RDOSession rdoSession, string filePath)
        {
            filePath = PreprocessMimeFile(filePath);

            using (var folderWrapper = new ComObjectWrapper<RDOFolder>(rdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems)))
            {
                var rdoMailItem = folderWrapper.Object.Items.Add();
                rdoMailItem.Import(filePath, (rdoSaveAsType)MAILFMT_RFC822);


                try
                {
                    // Reading HTMLBody can throw on some items; the format switch is then skipped
                    // and the import still succeeds.
                    if (rdoMailItem.HTMLBody.Length > 0 && rdoMailItem.BodyFormat == OL_FORMAT_PLAIN)
                        rdoMailItem.BodyFormat = OL_FORMAT_HTML;

                }
                catch (Exception ex)
                {
                }

                NormalizeDATAttacmentNames(rdoMailItem);

                // Placeholder dates leave Sent unchanged, so only items with a real send time are
                // marked as sent.
                if (!IsOutlookNullDate(rdoMailItem.SentOn))
                    rdoMailItem.Sent = true;

                return rdoMailItem;
            }
        }

        /// <summary>
        /// Renames each attachment whose display name looks like ATT…DAT to "ATT" plus a running
        /// count plus ".dat", zero-padded to the display name's length minus 7 (at least 1 digit).
        /// For example, "ATT00002.dat" (12 characters) pads to 5 digits, so the first match becomes
        /// "ATT00001.dat"; "ATT.DAT" gives "ATT1.dat". An attachment that throws is skipped.
        /// </summary>
        private void NormalizeDATAttacmentNames(RDOMail rdoMail)
        {
            int atachcount = 0;

            using (var attachmentsWrapper = new ComObjectWrapper<RDOAttachments>(TryGetAttachments(rdoMail)))
            {
                RDOAttachments attachments = attachmentsWrapper.Object;
                if (attachments == null)
                    return;

                for (int i = 1; i <= attachments.Count; i++)
                {
                    RDOAttachment attachment = null;

                    try
                    {
                        attachment = attachments[i];
                        var DisplayName =   SafeGet(()  => { return attachment.DisplayName; } );

                        if (IsDATAttachment(DisplayName))
                        {
                            // Only matching attachments advance the counter, so numbering follows
                            // their order among ATT*.DAT attachments, not their overall index.
                            atachcount++;
                            var preserveLen = DisplayName.Length - 7;
                            var fallBackStr = new String('0', Math.Max(1, preserveLen));
                            var newName = "ATT" + atachcount.ToString(fallBackStr) + ".dat";

                            attachment.DisplayName = newName;
                            attachment.FileName = newName;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(ref attachment);
                    }
                }
            }
  }

        /// <summary>
        /// Case-insensitive prefix and suffix check on the upper-cased name, so "att5.dat" matches;
        /// null or empty does not.
        /// </summary>
        private bool IsDATAttachment(string displayName)
        {
            if (string.IsNullOrEmpty(displayName))
                return false;

            var upperStr = displayName.ToUpper();
            return upperStr.StartsWith("ATT") && upperStr.EndsWith(".DAT");
        }

        /// <summary>
        /// True when the date is at or after PstUtil.OutlookNullDate, or its year equals the year
        /// of PstUtil.OutlookNullDateTime or PstUtil.OutlookEmptyDate.
        /// </summary>
        private bool IsOutlookNullDate(DateTime dt)
        {
            if (dt >= PstUtil.OutlookNullDate)
                return true;
            if (dt.Year == PstUtil.OutlookNullDateTime.Year)
                return true;
            if (dt.Year == PstUtil.OutlookEmptyDate.Year)
                return true;

            return false;
        }
        /// <summary>
        /// Reads the file in 8192-character chunks as UTF-16 when it has a UTF-16 byte-order mark
        /// and as UTF-8 otherwise. The last 3 characters of each chunk are carried into the next
        /// search, so "=" at the end of one chunk and "\n" at the start of the next are still
        /// found. Only '=' directly followed by LF matches, so "=\r\n" does not; a read error
        /// returns false.
        /// </summary>
        private bool QuotedPrintableSoftReturnExist(string filePath)
        {
            StringBuilder buffer = new StringBuilder();

            try
            {
                Encoding encoding1 = Encoding.UTF8;

                if (FileIsUnicode(filePath))
                {
                    encoding1 = Encoding.Unicode;
                }

                using (StreamReader sr = new StreamReader(filePath, encoding1))
                {
                    char[] part = new char[8192];
                    int read;
                    while ((read = sr.Read(part, 0, 8192)) > 0)
                    {
                        string str = new string(part, 0, read);
                        buffer.Append(str);

                        if (buffer.ToString().Contains("=\n"))
                        {
                            return true;
                        }
                        buffer.Clear();
                        buffer.Append(str.Substring(Math.Max(0, str.Length - 3)));
                    }
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Error checking if quoted printable soft return exist in the mime file:\n{ex.ToLogMessage()}");
            }

            return false;
        }

        /// <summary>
        /// Checks the first two bytes for a UTF-16 byte-order mark, FF FE (little-endian) or FE FF
        /// (big-endian). A file shorter than 2 bytes or one that can't be opened counts as not
        /// Unicode.
        /// </summary>
        private bool FileIsUnicode(string filePath)
        {
            try
            {
                using (FileStream fs = System.IO.File.OpenRead(filePath))
                {
                    byte[] bom = new byte[2];
                    return fs.Read(bom, 0, 2) == 2
                           && ((bom[0] == 0xFF && bom[1] == 0xFE) || (bom[0] == 0xFE && bom[1] == 0xFF));
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Error checking if file is unicode: {ex.ToLogMessage()}");
                return false;
            }
        }

        /// <summary>
        /// Walks ValidAttachments in order. An embedded message contributes its stored hash, and an
        /// existing non-empty file contributes the MD5 hex of its bytes. A missing file is skipped,
        /// while an empty hash or a zero-length file abandons the whole hash with nothing appended.
        /// The concatenated hex is hashed again as UTF-16; for example, two files with digests A
        /// and B give MD5(UTF-16(A+B)).
        /// </summary>
        private string GetAttachmentContentHash(StringBuilder hashStringBuilder)
        {
            AttachmentInfo attachmentInfo = null;

            try
            {
                StringBuilder attachmentHashBuilder = new StringBuilder();

                for (int i = 0; i < ValidAttachments.Count; i++)
                {
                    attachmentInfo = ValidAttachments[i];

                    if (attachmentInfo.EmbeddedHashRequired)
                    {
                        //hash generated earlier here
                       if (string.IsNullOrEmpty(attachmentInfo.EmbeddedMsgHash))
                            return string.Empty;    // bad message - don't hash

                        attachmentHashBuilder.Append(attachmentInfo.EmbeddedMsgHash);
                    }
                    else if (System.IO.File.Exists(attachmentInfo.AttachedFileName))
                    {
                        if (new FileInfo(attachmentInfo.AttachedFileName).Length > 0)
                        {
                            byte[] content = System.IO.File.ReadAllBytes(attachmentInfo.AttachedFileName);

                            attachmentHashBuilder.Append(GetMD5HashString(content));
                        }
                        else
                            return string.Empty;    // bad message - don't hash
                    }
                }

                if (attachmentHashBuilder.Length == 0)
                    return string.Empty;    // no attachments to hash

                string finalHash = GetMD5HashString(attachmentHashBuilder.ToString());

                hashStringBuilder.Append(finalHash);

                return finalHash;
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Error getting attachment hash of {attachmentInfo?.Name}: {ex.ToLogMessage()}");
            }

            return string.Empty;
        }

        /// <summary>
        /// Two upper-case hex digits per byte, for example {0x0A, 0xFF} becomes "0AFF".
        /// </summary>
        private string GetHexStringFromBytes(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var b in bytes)
            {
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }

        private byte[] GetMD5HashBytes(byte[] inputBytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(inputBytes);
            }
        }

        private byte[] GetSHA1HashBytes(byte[] inputBytes)
        {
            using (SHA1 sha1= SHA1.Create())
            {
                return sha1.ComputeHash(inputBytes);
            }
        }

        /// <summary>
        /// Uses the same field order as GetHashString up to the recipients, without attachment
        /// names or type-specific text. The body is read without the dtSearch fallback.
        /// </summary>
        private string GetEmbeddedMsgHashString(RDOMail message)
        {
            StringBuilder embeddedMsgProps = new StringBuilder();

            (string toString, string ccString, string bccString) = GetRecipientAddressesEx(message);

            (toString, ccString, bccString) = FixRecipients((toString, ccString, bccString), message);

            embeddedMsgProps.Append(bccString);
            embeddedMsgProps.Append(GetBody(message, false));
            embeddedMsgProps.Append(ccString);
            embeddedMsgProps.Append(GetSenderEmailAddress(message));
            embeddedMsgProps.Append(GetCleanIntMsgID(message));
            embeddedMsgProps.Append(SafeGet(() => { return message.Subject; }));
            embeddedMsgProps.Append(toString);

            return embeddedMsgProps.ToString();
        }

        /// <summary>
        /// Hashes the message's property string (UTF-16) followed by the raw bytes of its
        /// attachments, stopping at the first attachment that is itself a message. A single
        /// attachment that fails is logged and skipped; any other failure returns an empty string,
        /// which GetAttachmentContentHash treats as a reason to drop the whole content hash.
        /// </summary>
        private string GetEmbeddedMsgHash(RDOMail message, MemoryStream hashBytes = null)
        {
            RDOAttachments subAttachments = null;

            try
            {
                if (hashBytes == null)
                    hashBytes = new MemoryStream();

                var current = Encoding.Unicode.GetBytes(GetEmbeddedMsgHashString(message));
                hashBytes.Write(current, 0, current.Length);

                subAttachments = TryGetAttachments(message);
                var numAttachs = subAttachments.Count;

                if (subAttachments != null)
                {
                    for (int i = 1; i <= numAttachs; i++)
                    {
                        RDOAttachment attachment = null;

                        try
                        {
                            attachment = subAttachments[i];
                            var embedMsg = TryGetEmbeddedMsg(attachment);

                            if (embedMsg != null)
                            {
                                hashBytes.Close();
                                hashBytes.Dispose();

                                if (hashBytes == null)
                                    hashBytes = new MemoryStream();

                                break;  // no more attachments allowed
                            }
                            else
                            {
                                byte[] bytes = (byte[])attachment.AsArray;
                                hashBytes.Write(bytes, 0, bytes.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            VELMELIA.Logging.Log.Warning($"Attachment {i} skipped: {ex.ToLogMessage()}");
                        }
                        finally
                        {
                            ComHelper.ReleaseComObject(ref attachment);
                        }
                    }
                }

                // MemoryStream.ToArray still returns the written bytes after Close, so the hash
                // covers everything written before the loop stopped.
                return GetMD5HashString(hashBytes.ToArray());

            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Error getting embedded message hash: {ex.ToLogMessage()}");
                return string.Empty;
            }
            finally
            {
                ComHelper.ReleaseComObject(ref subAttachments);
            }
        }

        /// <summary>
        /// Trims spaces and then strips every leading '&lt;' and trailing '&gt;', for example "
        /// &lt;abc@host&gt; " becomes "abc@host"; a missing field gives an empty string.
        /// </summary>
        private string GetCleanIntMsgID(RDOMail message)
        {
            string intMsgID = TryGetField(message, PR_INTERNET_MESSAGE_ID).Trim(' ');

            if (!string.IsNullOrEmpty(intMsgID))
            {
                return intMsgID.TrimStart('<').TrimEnd('>');
            }
            return string.Empty;
        }

        /// <summary>
        /// Picks the plain body from the Body property, then PR_BODY_W, then PR_BODY_A. It then
        /// converts the HTML body to text and uses that when it is richer. When the body is still
        /// empty, it can extract text with dtSearch. Any unexpected exception returns whatever body
        /// was found so far.
        /// </summary>
        private string GetBody(RDOMail message, bool extractBodyusingFallBackApproach = true)
        {
            string body = string.Empty;

            try
            {
                var bodyFormat = message.BodyFormat;

                try
                {
                    // Body can be null here; the null-checks below move on to the MAPI fields in
                    // that case.
                    body = message.Body?.Trim(' ');
                }
                catch (Exception)
                {
                    //ignoring, will try the next approach
                }

                if (string.IsNullOrEmpty(body))
                    body = TryGetField(message, PR_BODY_W).Trim(' ');

                if (string.IsNullOrEmpty(body))
                    body = TryGetField(message, PR_BODY_W).Trim(' ');

                if (string.IsNullOrEmpty(body))
                    body = TryGetField(message, PR_BODY_A).Trim(' ');

                // Only short whitespace-only bodies are blanked; a whitespace-only body longer
                // than 64 characters is kept as is.
                if (body != null && body.Length <= EDL_BODY_LIMIT &&
                    string.IsNullOrWhiteSpace(body))
                    body = string.Empty;

                // SafeGet turns a null or failing HTMLBody into an empty string, so Trim is safe
                // here.
                string htmlbody = SafeGet(() => { return message.HTMLBody; }).Trim(' ');

                //fix issue to start with unicode format instead of Arabic UTF8 marker for code pages(CP1252)
                try
                {
                    if (htmlbody.StartsWith("ï¿½ï¿½"))
                    {
                        string tempHtmlBody_1 = htmlbody.Substring(2);
                        byte[] htmlBodyBytes = System.Text.Encoding.Unicode.GetBytes(tempHtmlBody_1);
                        htmlbody = System.Text.Encoding.Default.GetString(htmlBodyBytes);
                    }
                }
                catch (Exception ex)
                {
                }

                if (!string.IsNullOrEmpty(htmlbody))
                {
                    string bodyFromHtml = HtmlToText(htmlbody);

                    // Non-whitespace lengths are compared so formatting differences don't decide.
                    // For example, a body "Hi" (2) against HTML text "Hi there" (7) takes the HTML
                    // text.
                    if (LengthWithoutWhitespace(bodyFromHtml) >
                        LengthWithoutWhitespace(body))
                    {
                        body = GetRefinedHtml(message, htmlbody, bodyFromHtml);
                    }
                    else if (!RTFInSync(message) &&
                             (LengthWithoutWhitespace(bodyFromHtml) >= LengthWithoutWhitespace(HtmlToText(body))))
                    {
                        body = GetRefinedHtml(message, htmlbody, bodyFromHtml);
                    }
                }

                // DTSE-32
                if (extractBodyusingFallBackApproach &&
                    !ExcludedMessageClasses.Contains(message.MessageClass) &&
                    string.IsNullOrEmpty(body) &&
                    !string.IsNullOrEmpty(htmlbody))
                {
                    body = ExtractTextFromHtmlBodyUsingDtSearch(htmlbody);
                }

            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Error getting message body: {ex.ToLogMessage()}");
            }

            return body;
        }

        /// <summary>
        /// Removes the first &lt;TITLE&gt;…&lt;/TITLE&gt; block (found case-insensitively, then
        /// removed by exact text, including any identical copies) so the title isn't taken as body
        /// text. The rest of the HTML is converted to a string by dtSearch's FileConverter. Any
        /// error returns an empty string.
        /// </summary>
        private string ExtractTextFromHtmlBodyUsingDtSearch(string htmlBody)
        {
            string titleStart = "<TITLE>";
            string titleEnd = "</TITLE>";

            string extractedBodyText = string.Empty;

            try
            {
                int titleIndex = htmlBody.IndexOf(titleStart, StringComparison.OrdinalIgnoreCase);
                if (titleIndex >= 0)
                {

                    int titleEndIndex = htmlBody.IndexOf(titleEnd, titleIndex, StringComparison.OrdinalIgnoreCase);

                    if (titleEndIndex >= 0)
                    {
                        // Length spans from the opening tag through the end of the closing tag;
                        // for "<title>X</title>" starting at index 10, the end tag is at 18 and
                        // the length is 18 + 8 - 10 = 16.
                        int titleLength = titleEndIndex + titleEnd.Length - titleIndex;
                        string title = htmlBody.Substring(titleIndex, titleLength);
                        if (!String.IsNullOrEmpty(title))
                        {
                            htmlBody = htmlBody.Replace(title, String.Empty);
                        }
                    }
                }

                using (var fileConverter = new dtSearch.Engine.FileConverter())
                {
                    using (var op = new dtSearch.Engine.Options())
                    {
                        op.FieldFlags = (dtSearch.Engine.FieldFlags)DTSEARCH_FIELD_FLAGS;
                        op.Save();

                        fileConverter.InputText = htmlBody;
                        fileConverter.OutputToString = true;
                        fileConverter.OutputFormat = (dtSearch.Engine.OutputFormats)DTSEARCH_OUTPUT_FORMAT;
                        fileConverter.InputTypeId = DTSEARCH_INPUT_TYPE;
                        fileConverter.Execute();
                        extractedBodyText = fileConverter.OutputString;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return extractedBodyText;
        }

        /// <summary>
        /// Counts characters left after removing all whitespace; null counts as 0 and "a b\n c"
        /// counts 3.
        /// </summary>
        private int LengthWithoutWhitespace(string text)
        {
            return Regex.Replace(text ?? string.Empty, @"\s+", string.Empty).Length;
        }

        /// <summary>
        /// A missing property or a read error counts as in sync, so GetBody's second HTML branch
        /// runs only when the flag is explicitly false.
        /// </summary>
        private bool RTFInSync(RDOMail message)
        {
            try
            {
                return message.Fields[PR_RTF_IN_SYNC] == null ? true : (bool)message.Fields[PR_RTF_IN_SYNC];
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Renders the HTML in an MSHTML document on a thread-pool task and reads the body's
        /// innerText. A null or empty result gives an empty string.
        /// </summary>
        private string HtmlToText(string html)
        {
            if (html == null)
                return string.Empty;

            string body = string.Empty;

            var task = System.Threading.Tasks.Task.Run<string>(new Func<string>(() =>
            {
                using (var wrapper = new ComObjectWrapper<IHTMLDocument2>(new HTMLDocumentClass() as IHTMLDocument2))
                {
                    IHTMLDocument2 htmlDoc = wrapper.Object;
                    // Open the document for writing before computing BodyText
                    htmlDoc.write("<!DOCTYPE html><html><head></head><body><p></p></body></html>");
                    htmlDoc.body.innerHTML = html;
                    return htmlDoc.body.innerText?.ToString();
                }
            })); // eliminates COM threading race condition that can cause Body extraction process to hang
            // Waits up to TIME_OUT (30 s). On timeout it logs, returns an empty string and leaves
            // the task running. If the task faults, Wait rethrows the failure as an
            // AggregateException to the caller.
            if (task.Wait(TIME_OUT))
            {
                if (!string.IsNullOrEmpty(task.Result))
                    body = task.Result;
            }
            else
            {
                VELMELIA.Logging.Log.Error($"Timed out waiting to extract text from html.\n{task.Exception?.ToLogMessage()}");
            }

            return body;
        }

        /**
        *
        * null all <style></style> tags since they add to a real length, but for detection purposes they are the same as unrefined html body
        *
        **/
        private string GetRefinedHtml(RDOMail message, string html, string bodyFromHtml)
        {
            /*
            * NOTE: there is an exception that all object messages don't have any
            * <style></style> tags
            *
            * It turns out that getting the length of the text is not
            * enough because CS <style></style> tags sometimes is problematic.
            */
            var msgClass = SafeGet(() => { return message.MessageClass; });

            // Items whose class starts with any of the non-mail prefixes below keep the text
            // already converted from HTML. For other items, style blocks are removed and the HTML
            // is converted again, so style text doesn't inflate the length GetBody compares.
            if (!string.IsNullOrEmpty(msgClass))
            {
                if (msgClass.StartsWith("IPM.APPOINTMENT", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("IPM.SCHEDULE", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("IPM.MEETING", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("IPM.ACTIVITY", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("IPM.JOURNAL", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("IPM.TASK", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("IPM.CONTACT", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("IPM.DISTLIST", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("IPM.STICKYNOTE", StringComparison.InvariantCultureIgnoreCase) ||

                    msgClass.StartsWith("REPORT.IPM.NOTE.DR", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("REPORT.IPM.NOTE.NDR", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("REPORT.IPM.NOTE.IPNRN", StringComparison.InvariantCultureIgnoreCase) ||
                    msgClass.StartsWith("REPORT.IPM.NOTE.IPNNRN", StringComparison.InvariantCultureIgnoreCase)
                    )
                {
                    return bodyFromHtml;
                }
            }

            // The pattern is case-sensitive and '.' stops at line breaks, so it removes from the
            // first "<STYLE" to the last "</STYLE>" on the same line; lower-case or multi-line
            // style blocks stay.
            string refinedHtml = RemoveStyleTags(html);

            // C# string inequality compares content, so when nothing was removed the existing text
            // is reused and a second HTML conversion is avoided.
            if (refinedHtml != html)
            {
                return HtmlToText(refinedHtml);
            }

            return bodyFromHtml;
        }

        private string RemoveStyleTags(string htmlString)
        {
            return Regex.Replace(htmlString, @"<STYLE.*</STYLE>", string.Empty);
        }

        /// <summary>
        /// Reads the recipients' MAPI table and builds "; "-separated To, CC and Bcc lists of
        /// entries shaped like "Name &lt;address&gt;". Errors stop the scan but keep rows already
        /// added; the table and recipients are released in finally.
        /// </summary>
        private (string toString, string ccString, string bccString) GetRecipientAddressesEx(RDOMail item)
        {
            var toList = new List<string>();
            var ccList = new List<string>();
            var bccList = new List<string>();

            RDORecipients recips = null;
            MAPITable mapiData = null;

            try
            {
                recips = item.Recipients;
                mapiData = recips.MAPITable;

                // Column order fixes the row indices used below: 0 and 1 are the Unicode and ANSI
                // display names, 2 the email address, 3 the recipient type, 4 the address type
                // (not read), 5 the SMTP address, 6 the original address and 7 the Unicode email
                // address.
                mapiData.Columns = new int[]
                {
                    PR_DISPLAY_NAME_W, PR_DISPLAY_NAME, PR_EMAIL_ADDRESS, PR_RECIPIENT_TYPE,
                    PR_ADDRESS_TYPE, PR_SMTP_ADDRESS, PR_ORIGINAL_EMAIL_ADDRESS, PR_EMAIL_ADDRESS_W
                };

                mapiData.GoToFirst();

                int numRows = mapiData.RowCount;
                int count = 0;

                do
                {
                    // GetRow returns null after the last row, which ends the scan.
                    object[] row = (object[])mapiData.GetRow();
                    if (row == null) break;

                    string name = string.Empty;
                    try
                    {
                        name = row[0]?.ToString();
                    }
                    catch
                    {
                    }

                    // The ANSI display name is used only when the Unicode one is missing or empty.
                    if (string.IsNullOrEmpty(name))
                    {
                        name = row[1]?.ToString();
                    }

                    name = CleanAddressEntry(name);

                    string addr = string.Empty;
                    string rowSmtpAddress = string.Empty;
                    string rowSmtpAddress2 = string.Empty;
                    string rowSmtpAddress3 = string.Empty;
                    string rowAddress = string.Empty;

                    try
                    {
                        rowSmtpAddress = row[7]?.ToString();
                    }
                    catch
                    {
                    }

                    try
                    {
                        rowSmtpAddress2 = row[5]?.ToString();
                    }
                    catch
                    {
                    }

                    try
                    {
                        rowSmtpAddress3 = row[6]?.ToString();
                    }
                    catch
                    {
                    }

                    try
                    {
                        rowAddress = row[2]?.ToString();
                    }
                    catch
                    {
                    }

                    // The first of columns 7, 5 and 6 that contains '@' wins; otherwise the plain
                    // email address is used unless it is an error text or the missing-tag value.
                    if (!string.IsNullOrEmpty(rowSmtpAddress) && rowSmtpAddress.Contains("@"))
                    {
                        addr = rowSmtpAddress;
                    }
                    else if (!string.IsNullOrEmpty(rowSmtpAddress2) && rowSmtpAddress2.Contains("@"))
                    {
                        addr = rowSmtpAddress2;
                    }
                    else if (!string.IsNullOrEmpty(rowSmtpAddress3) && rowSmtpAddress3.Contains("@"))
                    {
                        addr = rowSmtpAddress3;
                    }
                    else
                    {
                        addr = rowAddress;
                        if (addr.StartsWith("Error ") || addr == TAG_MISSING)
                            addr = "";
                    }

                    // X400 addresses are converted to SMTP form here unless PreserveX400 is set.
                    addr = FormatEmailAddress(addr);

                    // Combines name and address unless the name already contains the address in
                    // any case; for example, "Ann" and "ann@host" give "Ann <ann@host>", while a
                    // name of "ann@host" stays as is.
                    if (string.IsNullOrEmpty(name))
                        name = addr;
                    else if (!string.IsNullOrEmpty(addr) && !name.ToUpper().Contains(addr.ToUpper()))
                        name = $"{name} <{addr}>";

                    var recType = 0;
                    try
                    {
                        // Unparseable or missing types become 0, which matches no case in the
                        // switch below.
                        int.TryParse(row[3] != null ? row[3].ToString() : "0", out recType);
                    }
                    catch
                    {
                    }

                    switch (recType)
                    {
                        case MAPI_TO:
                            toList.Add(name);
                            break;

                        case MAPI_CC:
                            ccList.Add(name);
                            break;

                        case MAPI_BCC:
                            bccList.Add(name);
                            break;
                    }

                    count++;

                } while (count <= numRows);
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error($"Error occurred while setting recipient list. \n {ex.ToLogMessage()}");
            }
            finally
            {
                ComHelper.ReleaseComObject(ref mapiData);
                ComHelper.ReleaseComObject(ref recips);
            }

            // An empty list joins to an empty string.
            return (string.Join("; ", toList), string.Join("; ", ccList), string.Join("; ", bccList));
        }

        /// <summary>
        /// Turns a null result or any exception into an empty string, so callers can chain Trim,
        /// ToLower or Equals without checks.
        /// </summary>
        private string SafeGet(Func<string> getter)
        {
            try
            {
                return getter() ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the sender as "Name &lt;address&gt;", or "Unspecified Sender" when both parts
        /// are empty. When SentOnBehalfOfName is set and differs (case-sensitively) from
        /// SenderName, the result takes the form "Sender &lt;addr&gt; - on behalf of - Represented
        /// &lt;addr&gt;". X400 addresses are resolved through the message headers or the sender's
        /// SMTP address, depending on IsX400Legacy.
        /// </summary>
        private string GetSenderEmailAddress(RDOMail item)
        {
            string senderName = string.Empty;
            string senderOnBehalfOfName = string.Empty;
            string senderEmailAddress = string.Empty;
            string x400 = string.Empty;

            try
            {
                var onBehalfName     = SafeGet(() => { return item.SentOnBehalfOfName; });
                var senderNameVal = SafeGet(() => { return item.SenderName; });
                var senderEmailVal = SafeGet(() => { return item.SenderEmailAddress; });
                
                if (!string.IsNullOrEmpty(onBehalfName) && !senderNameVal.Equals(onBehalfName))
                {
                    var onBehalfEmail = SafeGet(() => { return item.SentOnBehalfOfEmailAddress; });

                    senderName = CleanAddressEntry(onBehalfName);
                    senderEmailAddress = FormatEmailAddress(onBehalfEmail);

                    // For an X400 address, the "from" header may supply the SMTP address of the
                    // represented party.
                    x400 = GetSmtpAddress(item, senderEmailAddress, "from");
                    if (!string.IsNullOrEmpty(x400))
                        senderEmailAddress = x400;

                    if (!string.IsNullOrEmpty(senderEmailAddress) && !string.IsNullOrEmpty(senderName) && (senderName.IndexOf(senderEmailAddress, StringComparison.InvariantCultureIgnoreCase) < 0))
                        senderName = $"{senderName} <{senderEmailAddress}>";

                    senderOnBehalfOfName = CleanAddressEntry(senderNameVal);
                    senderEmailAddress = FormatEmailAddress(senderEmailVal);
                    // The sending party is resolved from the "sender" header instead of "from".
                    x400 = GetSmtpAddress(item, senderEmailAddress, "sender");

                    if (!string.IsNullOrEmpty(x400))
                        senderEmailAddress = x400;

                    if (!string.IsNullOrEmpty(senderEmailAddress) && !string.IsNullOrEmpty(senderOnBehalfOfName) && (senderOnBehalfOfName.IndexOf(senderEmailAddress, StringComparison.InvariantCultureIgnoreCase) < 0))
                        senderOnBehalfOfName = $"{senderOnBehalfOfName} <{senderEmailAddress}>";

                    // For example, SenderName "Bob" and SentOnBehalfOfName "Alice" give "Bob
                    // <bob@host> - on behalf of - Alice <alice@host>".
                    if (!string.IsNullOrEmpty(senderOnBehalfOfName))
                        senderName = $"{senderOnBehalfOfName} - on behalf of - {senderName}";
                }
                else
                {
                    senderName = senderNameVal;
                    senderEmailAddress = CleanAddressEntry(senderEmailVal);

                    if (!string.IsNullOrEmpty(senderEmailAddress))
                    {
                        // Non-legacy mode tries the From header first; the sender object's
                        // SMTPAddress is the fallback in both modes.
                        if (IsX400Address(senderEmailAddress))
                        {
                            if (!IsX400Legacy)
                            {
                                x400 = ExtractSenderFromHeadersEx(item);
                            }

                            //fall back to the sender's address entry
                            if (string.IsNullOrEmpty(x400))
                            {
                                x400 = GetSmtpAddressFromProxy(item);
                            }

                            if (!string.IsNullOrEmpty(x400))
                                senderEmailAddress = x400;
                        }
                    }
                    else
                    {
                        // With no sender address at all, the From header is the only remaining
                        // source.
                        senderEmailAddress = ExtractSenderFromHeadersEx(item);
                    }
                }

                // Leftover X400 text is converted or kept per PreserveX400 before it is merged
                // into the name.
                senderEmailAddress = FormatEmailAddress(senderEmailAddress);

                if (string.IsNullOrEmpty(senderName))
                {
                    if (!string.IsNullOrEmpty(senderEmailAddress))
                        senderName = senderEmailAddress;
                    else
                        senderName = "Unspecified Sender";
                }
                else if (!string.IsNullOrEmpty(senderEmailAddress) && !string.IsNullOrEmpty(senderName) && (senderName.IndexOf(senderEmailAddress, StringComparison.InvariantCultureIgnoreCase) < 0))
                    senderName = $"{senderName} <{senderEmailAddress}>";

            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Error getting sender email address: {ex.ToLogMessage()}");
            }

            return senderName;
        }

        /// <summary>
        /// Collects names in a separate builder so nothing is appended when no attachment
        /// qualifies.
        /// </summary>
        private void GenerateAttachmentNamesString(RDOMail item, StringBuilder hashStringBuilder, bool isSecureEmail, bool isRecurringParent)
        {
            StringBuilder attachmentHashBuilder = new StringBuilder();

            AppendAllButEmbeddedImagesAttachmentNames(item, attachmentHashBuilder, isSecureEmail, isRecurringParent);

            if (attachmentHashBuilder.Length > 0)
                hashStringBuilder.Append(attachmentHashBuilder.ToString());
        }

        /// <summary>
        /// Skips empty text and puts ";" only between entries, for example "a.doc;b.pdf".
        /// </summary>
        private void AppendWithSemicolon(StringBuilder stringBuilder, string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            if (stringBuilder.Length != 0)
                stringBuilder.Append(";");

            stringBuilder.Append(text);
        }

        /// <summary>
        /// Scans the attachments in 1-based order and records each one that isn't skipped,
        /// appending its cleaned name and adding an AttachmentInfo to ValidAttachments. Skipped
        /// attachments are the untitled lone attachment of a secure email, recurrence exceptions,
        /// missing linked files, inline images used by the HTML body, and rejected OLE objects. A
        /// failing attachment is logged and skipped, and the collection is released in finally.
        /// </summary>
        private void AppendAllButEmbeddedImagesAttachmentNames(RDOMail item, StringBuilder hashStringBuilder, bool isSecureEmail, bool isRecurringParent)
        {
            if (item == null)
                return;

            RDOAttachments attachments = TryGetAttachments(item);

            if (attachments == null)
                return;

            try
            {
                var htmlBody = SafeGet(() => { return item.HTMLBody; });

                // Image src values from the HTML body decide below which content-ID attachments
                // count as inline images.
                IEnumerable<string> imageSources = GetImageSources(htmlBody ?? string.Empty);

                var numAttachs = attachments.Count;

                for (int i = 1; i <= numAttachs; i++)
                {
                    RDOAttachment attachment = null;
                    bool isOleAttachment = false;
                    bool attachIsLink = false;
                    bool isValidAttach = true;
                    string attachedFile = string.Empty;
                    string tempAttachmentName = string.Empty;
                    bool isEmbeddedMsg = false;

                    try
                    {
                        attachment = attachments[i];

                        var attachmentName = GetAttachmentName(attachment);

                        if (isSecureEmail && BlockSecureEmailAttachment(attachment, numAttachs))
                            continue;

                        //if recurrsive appointment/meeting/task then skip all IPM.OLE.CLASS.{...} attachments
                        if (isRecurringParent && IsReccuranceException(attachment))
                            continue;

                        // GetAttachmentName returns "Untitled Attachment" for unnamed attachments,
                        // so an empty name here means reading the name failed.
                        if (!string.IsNullOrEmpty(attachmentName))
                        {
                            isOleAttachment =
                                                (attachment.Type == rdoAttachmentType.olOLE) ||
                                                (attachment.Type == (rdoAttachmentType)CDO_OLE);

                            attachIsLink = (attachment.Type == (rdoAttachmentType)CDO_FILE_LINK) ||
                                           (attachment.Type == rdoAttachmentType.olByReference);

                            if (attachIsLink)
                            {
                                attachedFile = GetAttachLink(attachment);
                                // A link whose target file doesn't exist is left out of both the
                                // names and the content hash.
                                if (!System.IO.File.Exists(attachedFile))
                                    continue;
                            }

                            string contentID = GetContentId(attachment);
                            bool contentExistsInHtmlBody = !string.IsNullOrEmpty(contentID);

                            if (contentExistsInHtmlBody)
                            {
                                // The full "cid:…" form is compared with each src
                                // case-insensitively. Next, the short form is tried, "cid:" and
                                // everything from '@' removed, so "cid:image001.png@01AB" also
                                // matches a src of "image001.png".
                                contentExistsInHtmlBody = imageSources.Any(p => p.ToUpper().Equals(contentID.ToUpper()));
                                if (!contentExistsInHtmlBody)
                                {
                                    string shortContentId = GetShortContentId(contentID);
                                    contentExistsInHtmlBody = imageSources.Any(p => p.ToUpper().Equals(shortContentId.ToUpper()));
                                }

                                // Only attachments with an image MIME type, or none, count as
                                // inline; for example, a PDF referenced by a cid stays in the
                                // list.
                                contentExistsInHtmlBody = contentExistsInHtmlBody && IsAllowedMimeType(attachment);
                            }

                            isValidAttach = !contentExistsInHtmlBody;

                            // Linked attachments are not saved; attachedFile already holds the
                            // linked path, and that file is what the content hash reads.
                            if (isValidAttach && !attachIsLink)
                            {
                                (attachedFile, tempAttachmentName, isEmbeddedMsg) = GenPathAndSaveAttachment(ref attachment);

                                if (isOleAttachment)
                                {
                                    // A saved OLE attachment stays valid only if
                                    // UnpackOleAttachment accepts its ProgID or visibility.
                                    isValidAttach = UnpackOleAttachment(attachment, attachedFile);
                                }
                            }

                            if (isValidAttach)
                            {
                                AppendWithSemicolon(hashStringBuilder, attachmentName);

                                var attachmentInfo = new AttachmentInfo(i, attachmentName, attachedFile);
                                ValidAttachments.Add(attachmentInfo);

                                // For embedded messages, the second tuple value from
                                // GenPathAndSaveAttachment holds the message hash, which
                                // GetAttachmentContentHash uses instead of the file bytes.
                                if (isEmbeddedMsg)
                                {
                                    attachmentInfo.EmbeddedHashRequired = isEmbeddedMsg;
                                    attachmentInfo.EmbeddedMsgHash = tempAttachmentName;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        VELMELIA.Logging.Log.Warning($"Attachment {i} skipped: {ex.ToLogMessage()}");
                    }
                    finally
                    {
                        ComHelper.ReleaseComObject(ref attachment);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Error getting attachments: {ex.ToLogMessage()}");
                return;
            }
            finally
            {
                ComHelper.ReleaseComObject(ref attachments);
            }
           }

        /// <summary>
        /// Saves a plain attachment to a new .msg temp path. An embedded message is saved through
        /// SaveEmbeddedMessageAttachment, which may return an .eml path or an empty string, and its
        /// hash is computed. Errors are logged and the values set so far are returned.
        /// </summary>
        private (string attachedFile, string attachedFileName, bool isEmbeddedMsg) GenPathAndSaveAttachment(ref RDOAttachment attachment)
        {
            string tempFile = string.Empty;
            string embeddedMsgHash = string.Empty;
            bool isEmbeddedMsg = false;
            RDOMail embedMsg = null;

            try
            {
                tempFile = tempFileManager.GetTempFileName(MsgExt);
                embedMsg = TryGetEmbeddedMsg(attachment);

                if (embedMsg == null)
                {
                    attachment.SaveAsFile(tempFile);
                }
                else
                {
                    isEmbeddedMsg = true;
                    tempFile = SaveEmbeddedMessageAttachment(ref embedMsg, tempFile);
                    embeddedMsgHash = GetEmbeddedMsgHash(embedMsg);
                }

                return (tempFile, embeddedMsgHash, isEmbeddedMsg);
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error($"Failed while saving ole attachment.\n{ex.ToLogMessage()}");
            }
            finally { ComHelper.ReleaseComObject(ref embedMsg); }

            return (tempFile, embeddedMsgHash, isEmbeddedMsg);
        }

        /// <summary>
        /// The first attempt (retryLimit 0) saves with Save_As_Type to the given path. If that
        /// throws, it calls itself once with retryLimit 1 to save RFC822 text to a new .eml path. A
        /// second failure is logged and returns an empty string.
        /// </summary>
        private string SaveEmbeddedMessageAttachment(ref RDOMail embedMsg, string tempFile, int retryLimit = 0)
        {
            string embeddedFileName = string.Empty;

            try
            {
                if (retryLimit == 0)
                {
                    embedMsg.SaveAs(tempFile, Save_As_Type);
                    embeddedFileName = tempFile;
                }
                else
                {
                    string alternateFile = tempFileManager.GetTempFileName(".eml");

                    embedMsg.SaveAs(alternateFile, MAILFMT_RFC822);
                    embeddedFileName = alternateFile;
                }
            }
            catch (Exception ex)
            {
                if (retryLimit == 0)
                {
                    retryLimit += 1;
                    return SaveEmbeddedMessageAttachment(ref embedMsg, tempFile, retryLimit);
                }
                else
                {
                    VELMELIA.Logging.Log.Error($"Failed to save embedded message.\n{ex.ToLogMessage()}");
                }
            }

            return embeddedFileName;
        }

        /// <summary>
        /// Reads the long path name and falls back to the short ANSI path name; both missing gives
        /// an empty string, which fails the File.Exists check in the caller.
        /// </summary>
        private string GetAttachLink(RDOAttachment attachment)
        {
            string attachLink = string.Empty;
            try
            {
                attachLink = TryGetField(attachment, PR_ATTACH_LONG_PATHNAME);
                if (string.IsNullOrEmpty(attachLink))
                    attachLink = TryGetField(attachment, PR_ATTACH_PATHNAME_A);
            }
            catch (Exception)
            {
                attachLink = string.Empty;
            }

            return attachLink;
        }

        /// <summary>
        /// A file that isn't structured storage is valid only if the attachment isn't hidden. A
        /// structured-storage file is valid only when its CompObj ProgID matches
        /// ValidOleAttachProgIds. A missing ProgID or any error gives false.
        /// </summary>
        private bool UnpackOleAttachment(RDOAttachment attachment, string attachedFile)
        {
            bool isValidAttach = false;

            try
            {
                if (!OleHelper.IsStructuredStorage(attachedFile))
                    return !attachment.Hidden;

                string progId = string.Empty;

                using (Stream stream = attachedFile.OpenRead(default(byte[]), 8096))
                    progId = OleHelper.GetProgIdFromCompObj(stream);

                if (!string.IsNullOrEmpty(progId))
                {
                    progId = progId.ToUpper();
                    isValidAttach = ValidOleAttachProgIds.Any(x => progId.Contains(x.ToUpper()));
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Error($"Error while unpacking ole attachment.\n{ex.ToLogMessage()}");
            }

            return isValidAttach;
        }

        private string GetShortContentId(string contentId)
        {
            try
            {
                string shortContentId = contentId.ToLower().Replace("cid:", "");
                int atIndex = shortContentId.IndexOf("@", StringComparison.OrdinalIgnoreCase);
                if (atIndex > 0)
                    shortContentId = shortContentId.Substring(0, atIndex);

                if (shortContentId.Trim(' ').ToLower().StartsWith("http://"))
                    shortContentId = GetFileTitle(shortContentId, true);

                return shortContentId;
            }
            catch
            {
                return contentId;
            }
        }

        private string GetFileTitle(string sFilename, bool RemoveZipSource = false)
        {
            if (RemoveZipSource)
                sFilename = sFilename.Replace("/", @"\");

            if (sFilename.EndsWith(@"\"))
                sFilename = sFilename.Substring(0, sFilename.Length - 1);

            if (RemoveZipSource)
            {
                int n2 = sFilename.IndexOf("?");

                if (n2 != -1)
                {
                    int n3 = sFilename.LastIndexOf(@"\", n2 - 1);
                    if (n3 != -1)
                    {
                        sFilename = sFilename.Substring(n3 + 1).Trim(' ');
                    }
                    sFilename = sFilename.Replace("?", "^");
                    sFilename = sFilename.Replace(@"\", "_");
                    return sFilename;
                }
            }

            int n1 = sFilename.LastIndexOf(@"\");
            if (n1 != -1)
            {
                return sFilename.Substring(n1 + 1);
            }
            else
            {
                return sFilename;
            }
        }

        /// <summary>
        /// Uses the content ID or, failing that, the content location, strips surrounding angle
        /// brackets and prefixes "cid:" when absent; for example, "&lt;img1@host&gt;" becomes
        /// "cid:img1@host".
        /// </summary>
        private string GetContentId(RDOAttachment attachment)
        {
            string contentId = string.Empty;
            try
            {
                contentId = TryGetField(attachment, PR_ATTACH_CONTENT_ID_W);

                if (string.IsNullOrEmpty(contentId))
                    contentId = TryGetField(attachment, PR_ATTACH_CONTENT_LOCATION_W);

                if (!string.IsNullOrEmpty(contentId))
                {
                    if (contentId.StartsWith("<"))
                        contentId = contentId.TrimStart('<').TrimEnd('>');

                    if (!contentId.ToLower().StartsWith("cid:"))
                        contentId = "cid:" + contentId;
                }
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Unable to fetch contentId.\n{ex.ToLogMessage()}");
            }

            return contentId;
        }

        /// <summary>
        /// Blocks only when the attachment has a parent, the item has exactly one attachment and
        /// its display name is "Untitled Attachment" in any case.
        /// </summary>
        private bool BlockSecureEmailAttachment(RDOAttachment attachment, int attachmentCount)
        {
            if (attachment.Parent == null)
                return false;

            return (attachmentCount == 1 && SafeGet(()=> { return attachment.DisplayName; }).ToLower() == UntitledAttachment.ToLower());
        }

        /// <summary>
        /// Only hidden attachments qualify, and then only when the display name is exactly
        /// "untitled" (any case) or the embedded message class starts with "IPM.OLE.CLASS.".
        /// </summary>
        private bool IsReccuranceException(RDOAttachment attachment)
        {
            if (attachment.Hidden)
            {
                //sometimes recurring exceptions are Untitled attachments
                //and sometimes the hidden attachment is a ole binder, so 
                //we check the embeded msg type
                if (SafeGet(()=> { return attachment.DisplayName; }).ToLower() == "untitled" ||
                    SafeGet(()=> { return attachment.EmbeddedMsg.MessageClass; }).ToUpper().StartsWith("IPM.OLE.CLASS."))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A missing MIME tag is allowed; otherwise the tag must start with "image/" in lower case
        /// after trimming spaces.
        /// </summary>
        private bool IsAllowedMimeType(RDOAttachment attachment)
        {
            string mimeTag = SafeGet(()=> { return attachment.MimeTag; }).Trim(' ');

            if (string.IsNullOrEmpty(mimeTag))
                return true;

            return mimeTag.StartsWith("image/");
        }

        /// <summary>
        /// Returns the raw name, or "Untitled Attachment" when it is empty and "Untitled
        /// Attachment.msg" when it is only ".msg". Embedded messages get a ".msg" name, or subject
        /// and size when untitled, and the result is stripped of path parts and invalid characters
        /// by default. An error returns an empty string, which makes the caller skip the
        /// attachment.
        /// </summary>
        private string GetAttachmentName(RDOAttachment attachment, bool stripInvalidChars = true)
        {
            try
            {
                //DTSE-1724 - To avoid prefix 1 on character set encoded filenames and ".msg" extensions (for embedded messages)
                var attachmentName = GetRawAttachmentName(attachment);

                if (string.IsNullOrEmpty(attachmentName))
                {
                    attachmentName = UntitledAttachment;
                }
                else if (attachmentName.Equals(MsgExt, StringComparison.OrdinalIgnoreCase))
                {
                    attachmentName = UntitledAttachmentMsg;
                }

                RDOMail embeddedMsg = TryGetEmbeddedMsg(attachment);
                if (embeddedMsg != null)
                {
                    attachmentName = AppendEmbeddedMsgInfo(attachmentName, embeddedMsg);

                    ComHelper.ReleaseComObject(ref embeddedMsg);
                }

                return stripInvalidChars ? CleanAttachmentName(attachmentName) : attachmentName;
            }
            catch (Exception ex)
            {
                VELMELIA.Logging.Log.Warning($"Error getting attachment name: {ex.ToLogMessage()}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Tries the long Unicode file name first, then the short Unicode one. If the short name is
        /// plain Windows-1252 text, the FileName property is used instead. An "Untitled Attachment"
        /// file name uses the display name instead. A "(Object)" name falls back to the display
        /// name, and to an empty string if that is also "(Object)".
        /// </summary>
        private string GetRawAttachmentName(RDOAttachment attachment)
        {
            var tempAttachmentName = SafeGet(()=> { return attachment.FileName; });

            if (string.Equals(tempAttachmentName, UntitledAttachment, StringComparison.OrdinalIgnoreCase))
            {
                return SafeGet(()=> { return attachment.DisplayName; }).Trim(' ');
            }

            tempAttachmentName = TryGetField(attachment, PR_ATTACH_LONG_FILENAME_W);

            if (string.IsNullOrEmpty(tempAttachmentName))
            {
                tempAttachmentName = TryGetField(attachment, PR_ATTACH_FILENAME_W);

                if (!string.IsNullOrEmpty(tempAttachmentName) && !IsUnicodeStr(tempAttachmentName))
                {
                    tempAttachmentName = SafeGet(()=> { return attachment.FileName; });
                }
            }

            tempAttachmentName = string.IsNullOrEmpty(tempAttachmentName)
                                     ? SafeGet(()=> { return attachment.FileName; }).Trim(' ')
                                     : tempAttachmentName.Trim(' ');

            if (string.Equals(tempAttachmentName, "(Object)", StringComparison.OrdinalIgnoreCase))
            {
                tempAttachmentName = SafeGet(()=> { return attachment.DisplayName; }).Trim(' ');

                if (string.Equals(tempAttachmentName, "(Object)", StringComparison.OrdinalIgnoreCase))
                {
                    tempAttachmentName = string.Empty;
                }
            }

            return tempAttachmentName;
        }
        /// <summary>
        /// A missing property or any COM error gives an empty string; taking _MAPIProp lets
        /// messages and attachments share this helper.
        /// </summary>
        private string TryGetField(_MAPIProp item, object fieldId)
        {
            try
            {
                var field = item.Fields[fieldId];
                return field == null ? string.Empty : field.ToString();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when the attachment has no embedded message or reading it throws, so
        /// callers can test for null.
        /// </summary>
        private RDOMail TryGetEmbeddedMsg(RDOAttachment attachment)
        {
            try
            {
                return attachment.EmbeddedMsg; //isnt always furnished by COM
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when the attachment collection can't be read; callers test for null before
        /// iterating.
        /// </summary>
        private RDOAttachments TryGetAttachments(RDOMail mail)
        {
            try
            {
                return mail.Attachments;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Ensures a ".msg" extension. When the name is exactly "Untitled Attachment.msg", it is
        /// replaced by the subject plus a size suffix, unless the subject already ends with "KB)".
        /// The size is embeddedMsg.Size divided by 1024 and rounded. For example, 5,000,000 bytes
        /// gives 4883 KB, which is over 1024 and shows as "(4.8 MB)", while 3,000 bytes shows as
        /// "(3 KB)".
        /// </summary>
        private string AppendEmbeddedMsgInfo(string name, RDOMail embeddedMsg)
        {
            if (!name.EndsWith(MsgExt, StringComparison.OrdinalIgnoreCase))
            {
                name = name + MsgExt;
            }

            //DTSE - 1724 : Always normalize name
            if (name.Equals(UntitledAttachmentMsg, StringComparison.OrdinalIgnoreCase))
            {
                string subject = SafeGet(()=> { return embeddedMsg.Subject; });

                if (!subject.EndsWith("KB)", StringComparison.OrdinalIgnoreCase))
                {
                    var SizeInKB = (float)Math.Round(embeddedMsg.Size / 1024.0);

                    subject += (SizeInKB > 1024f) ? $" ({(SizeInKB / 1024f):#,##0.0} MB)" : $" ({SizeInKB:#,##0} KB)";
                }

                name = subject + MsgExt;
            }
            return name;
        }

        /// <summary>
        /// Keeps only the text after the last '/' or '\' and replaces each invalid string with
        /// replacementChar; for example, "C:\tmp\a:b.txt" becomes "a b.txt". When testExtensions is
        /// set (it isn't at the one call here), a trailing ".#" is cut if an earlier '.' exists, so
        /// "file.txt.#" becomes "file.txt".
        /// </summary>
        private string CleanAttachmentName(string name, string replacementChar = " ", bool testExtensions = false)
        {
            int slashPos = name.LastIndexOf('/');
            int backslashPos = name.LastIndexOf('\\');

            int removePos = Math.Max(slashPos, backslashPos);
            if (removePos >= 0)
            {
                name = name.Substring(removePos + 1);
            }

            if (InvalidAttachmentCharsList.Any(name.Contains))
            {
                foreach (var s in InvalidAttachmentCharsList)
                {
                    if (name.Contains(s))
                    {
                        name = name.Replace(s, replacementChar);
                    }
                }
            }

            if (testExtensions &&
                name.EndsWith(".#", StringComparison.Ordinal) &&
                name.Length >= 2 &&
                name.LastIndexOf('.', name.Length - 3) >= 0)
            {
                name = name.Substring(0, name.Length - 2);
            }

            return name;
        }

        /// <summary>
        /// True when some character can't be encoded in code page 1252, using exception fallbacks;
        /// for example, "résumé" is false and Cyrillic text is true.
        /// </summary>
        private bool IsUnicodeStr(string text)
        {
            Encoding latin1 = Encoding.GetEncoding(1252, new EncoderExceptionFallback(), new DecoderExceptionFallback());

            try
            {
                latin1.GetBytes(text);
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Chooses a type-specific routine by case-insensitive message-class prefix. Other classes,
        /// such as ordinary mail, add nothing. Exceptions are swallowed, leaving any text already
        /// appended.
        /// </summary>
        private void HashNonEmail(Parameters parameters, StringBuilder hashStringBuilder)
        {
            try
            {
                if (parameters.MessageClass.StartsWith("IPM.APPOINTMENT", StringComparison.InvariantCultureIgnoreCase))
                {
                    HashAppointment(parameters, hashStringBuilder);
                }
                else if (parameters.MessageClass.StartsWith("IPM.SCHEDULE.MEETING", StringComparison.InvariantCultureIgnoreCase))
                {
                    HashMeeting(parameters, hashStringBuilder);
                }
                else if (parameters.MessageClass.StartsWith("IPM.ACTIVITY", StringComparison.InvariantCultureIgnoreCase) ||
                         parameters.MessageClass.StartsWith("IPM.JOURNAL", StringComparison.InvariantCultureIgnoreCase))
                {
                    HashJournal(parameters.GetMessageRef(), hashStringBuilder);
                }
                else if (parameters.MessageClass.StartsWith("IPM.TASK", StringComparison.InvariantCultureIgnoreCase))
                {
                    HashTask(parameters, hashStringBuilder);
                }
                else if (parameters.MessageClass.StartsWith("IPM.CONTACT", StringComparison.InvariantCultureIgnoreCase))
                {
                    HashContactAndDistlist(parameters.GetMessageRef(), hashStringBuilder);
                }
                else if (parameters.MessageClass.StartsWith("IPM.DISTLIST", StringComparison.InvariantCultureIgnoreCase))
                {
                    HashContactAndDistlist(parameters.GetMessageRef(), hashStringBuilder);
                }
                else if (parameters.MessageClass.StartsWith("IPM.STICKYNOTE", StringComparison.InvariantCultureIgnoreCase))
                {
                    HashNote(parameters.GetMessageRef(), hashStringBuilder);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Trims spaces, strips leading '&lt;' and trailing '&gt;' (or '[' and ']') when the text
        /// starts with them, and removes all double quotes; for example, "&lt;a@host&gt;" becomes
        /// "a@host". Null or empty input is returned unchanged.
        /// </summary>
        private string CleanAddressEntry(string address)
        {
            if (string.IsNullOrEmpty(address))
                return address;

            address = address.Trim(' ');

            if (address.StartsWith("<"))
                address = address.TrimStart('<').TrimEnd('>');

            if (address.StartsWith("["))
                address = address.TrimStart('[').TrimEnd(']');

            return address.Replace("\"", "");
        }

        private string ConvertX400Address(string address)
        {
            if (string.IsNullOrEmpty(address))
                return address;

            int i = address.LastIndexOf("/cn=", StringComparison.InvariantCultureIgnoreCase);
            if (i == -1)
            {
                i = 0;
            }
            var alias = address.Substring(i + 4).Trim().Trim(new[] { '<', '>', '\'' }).Replace("\"", "");
            if (alias.Contains('@'))
                return alias.ToLowerInvariant();

            i = address.IndexOf("/o=", StringComparison.InvariantCultureIgnoreCase);
            if (i == -1)
                return string.Empty;

            string org = address.Substring(i + 3);
            var orgIdx = org.IndexOf("/");

            if (orgIdx != -1)
                org = org.Substring(0, orgIdx);

            return (alias + "@" + org + ".com").ToLowerInvariant();
        }

        /// <summary>
        /// Loads the transport headers into Chilkat Mime and reads the named header ("from" by
        /// default, "sender" when asked). An empty header, an X400 value or one without '@' gives
        /// an empty string; otherwise the bare address is parsed out and cleaned.
        /// </summary>
        private string ExtractSenderFromHeadersEx(RDOMail item, string fieldName = "from")
        {
            string fromAddr = TryGetField(item, PR_TRANSPORT_MESSAGE_HEADERS).Trim(' ');

            if (string.IsNullOrEmpty(fromAddr))
                return string.Empty;

            using (Chilkat.Mime objMime = new Chilkat.Mime())
            {
                objMime.UnlockComponent(CHILKAT_UNLOCK_CODE);

                objMime.LoadMime(fromAddr);
                string fromField = objMime.GetHeaderField(fieldName);

                if (string.IsNullOrEmpty(fromField))
                    return string.Empty;

                if (IsX400Address(fromField))
                    return string.Empty;

                if (!fromField.Contains('@'))
                    return string.Empty;

                var result = ParseMimeFromField(fromField);

                return CleanAddressEntry(result);
            }
        }

        private string ParseMimeFromField(string from)
        {
            int i;
            int startingIndex = 0;
            int endingIndex = 0;
            int fromLength = from.Length;
            int addrIndex;
            string result = string.Empty;
            string res = string.Empty;

            // quick check for empty to address
            if (fromLength == 0)
                return string.Empty;

            // search for the @ sign
            addrIndex = from.IndexOf('@');
            if (addrIndex != -1)
            {
                i = addrIndex - 1;
                while (i >= 0)
                {
                    if (from[i] == '<' || from[i] == ':' || from[i] == ' ' ||
                        from[i] == '=' || from[i] == '[')
                    {
                        startingIndex = i + 1;
                        break;
                    }

                    i--;
                }

                if (startingIndex == 0)
                    startingIndex = 0;

                i = addrIndex + 1;
                while (i < fromLength)
                {
                    if (from[i] == '>' || from[i] == ']' || from[i] == ' ' ||  from[i] == '=' || from[i] == ':')
                    {
                        endingIndex = i - 1;
                        break;
                    }

                    i++;
                }

                if (endingIndex == 0)
                    endingIndex = fromLength - 1;

                result = TrimNull(from.Substring(startingIndex, endingIndex - startingIndex + 1));
                if (result.Contains("@"))
                {
                    res = result;
                }
            }

            return res;
        }

        /// <summary>
        /// Cuts the text at the first NUL character, for example "a@b\0junk" becomes "a@b"; null or
        /// empty is returned as is.
        /// </summary>
        public string TrimNull(string sText)
        {
            if (string.IsNullOrEmpty(sText))
                return sText;

            int n = sText.IndexOf('\0');
            if (n < 0)
                return sText;

            return (sText.Substring(0, n));
        }


        /// <summary>
        /// Non-X400 addresses are only cleaned; X400 addresses are kept when PreserveX400 is set
        /// and converted to SMTP form otherwise.
        /// </summary>
        private string FormatEmailAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
                return address;

            if (!IsX400Address(address))
                return CleanAddressEntry(address);

            if (PreserveX400)
                return address;

            return ConvertX400Address(address);
        }

        /// <summary>
        /// Flattens line breaks to spaces, finds &lt;img …&gt; and &lt;v:imagedata …&gt; tags
        /// case-insensitively and takes each tag's src value. For example, &lt;img width=1
        /// src="cid:a@b"&gt; gives "cid:a@b". The src pattern itself is case-sensitive, so an
        /// upper-case "SRC=" is not read.
        /// </summary>
        private IEnumerable<string> GetImageSources(string html)
        {
            List<string> imgSrcs = new List<string>();

            if (string.IsNullOrEmpty(html))
                return imgSrcs;

            html = html.Replace("\r\n", " ");
            html = html.Replace('\r', ' ').Replace('\n', ' ');

            var regexPicmatch = new Regex("<(img|v:imagedata)([\\w\\W]+?)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            var matches = regexPicmatch.Matches(html);

            if (matches.Count == 0)
                return imgSrcs;

            var regexExtractSrc = new Regex("src\\s*=\\s*[\"\"']?((?:.(?![\"\"']?\\s+(?:\\S+)=|[>\"\"']))+.)[\"\"']?");

            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                System.Text.RegularExpressions.Match expMatch = regexExtractSrc.Match(match.Value);

                // Regex.Match never returns null; a failed match has an empty Value, which the
                // check below skips.
                if (expMatch != null)
                {
                    string src = expMatch.Groups[expMatch.Groups.Count - 1].Value;

                    if (!string.IsNullOrEmpty(src))
                    {
                        imgSrcs.Add(src);
                    }
                }
            }

            return imgSrcs;
        }

        /// <summary>
        /// Only X400 addresses in non-legacy mode are looked up, in the named header; every other
        /// case returns an empty string.
        /// </summary>
        private string GetSmtpAddress(RDOMail item, string address, string fieldName)
        {
            string x400 = string.Empty;
            if (IsX400Address(address) && !IsX400Legacy)
            {
                x400 = ExtractSenderFromHeadersEx(item, fieldName);
            }
            return x400;
        }

        /// <summary>
        /// Any failure, including a missing Sender, returns an empty string so the caller keeps the
        /// address it has.
        /// </summary>
        private string GetSmtpAddressFromProxy(RDOMail item)
        {
            try
            {
                return item.Sender.SMTPAddress;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Appends, in order: sensitivity as "1"/"0", AllDayEvent and IsRecurring as
        /// "True"/"False", the recurrence description for recurring items, organizer, required and
        /// optional attendees, location and meeting status as a number. A recurring item also sets
        /// parameters.IsRecurringParent. Each property is guarded, so a failing one is simply left
        /// out.
        /// </summary>
        private void HashAppointment(Parameters parameters, StringBuilder hashStringBuilder)
        {
            try
            {
                RDOAppointmentItem appItem = parameters.GetMessageRef() as RDOAppointmentItem;

                try { hashStringBuilder.Append(appItem.Sensitivity == OL_PRIVATE ? "1" : "0"); } catch (System.Exception ex) { }

                try { hashStringBuilder.Append(appItem.AllDayEvent); } catch (System.Exception ex) { }
                try { hashStringBuilder.Append(appItem.IsRecurring); } catch (System.Exception ex) { }

                if (appItem.IsRecurring)
                {
                    parameters.IsRecurringParent = true;

                    try
                    {
                        using (var recPatternRef = new ComObjectWrapper<RDORecurrencePattern>(appItem.GetRecurrencePattern()))
                        {
                            hashStringBuilder.Append(recPatternRef.Object.Description);
                        }
                    }
                    catch (System.Exception ex)
                    {
                    }
                }

                try { hashStringBuilder.Append(appItem.Organizer); } catch (System.Exception ex) { }
                try { hashStringBuilder.Append(appItem.RequiredAttendees); } catch (System.Exception ex) { }
                try { hashStringBuilder.Append(appItem.OptionalAttendees); } catch (System.Exception ex) { }
                try { hashStringBuilder.Append(appItem.Location); } catch (System.Exception ex) { }
                try { hashStringBuilder.Append((int)appItem.MeetingStatus); } catch (System.Exception ex) { }
            }
            catch (Exception ex)
            {
                // suppress
            }
        }

        /// <summary>
        /// Appends name, business and home address parts, phone numbers, IDs, department, manager,
        /// two email addresses and company in a fixed order. When the item isn't an RDOContactItem,
        /// the cast gives null and each guarded append adds nothing.
        /// </summary>
        private void HashContactAndDistlist(RDOMail item, StringBuilder hashStringBuilder)
        {
            RDOContactItem distItem = null;
            try
            {
                distItem = item as RDOContactItem;
            }
            catch (Exception ex)
            {
            }

            try { hashStringBuilder.Append(distItem.FullName); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.BusinessAddressStreet); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.BusinessAddressCity); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.BusinessAddressState); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.BusinessAddressPostalCode); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.BusinessAddressCountry); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.BusinessTelephoneNumber); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.Business2TelephoneNumber); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.HomeAddressStreet); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.HomeAddressCity); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.HomeAddressState); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.HomeAddressPostalCode); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.HomeAddressCountry); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.MobileTelephoneNumber); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.GovernmentIDNumber); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.CustomerID); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.Department); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.ManagerName); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.Email1Address); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.Email2Address); } catch (System.Exception ex) { }
            try { hashStringBuilder.Append(distItem.CompanyName); } catch (System.Exception ex) { }
        }

        /// <summary>
        /// Appends sensitivity, then two literal "False" values in the slots where appointments put
        /// AllDayEvent and IsRecurring, then the journal Type and one named property read through
        /// Fields.
        /// </summary>
        private void HashJournal(RDOMail item, StringBuilder hashStringBuilder)
        {
            try
            {
                RDOJournalItem journalItem = item as RDOJournalItem;


                try
                {
                    hashStringBuilder.Append(journalItem.Sensitivity == OL_PRIVATE ? "1" : "0");
                }
                catch (Exception ex)
                {
                }

                hashStringBuilder.Append("False");
                hashStringBuilder.Append("False");

                try
                {
                    hashStringBuilder.Append(journalItem.Type);
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append(journalItem.Fields["http://schemas.microsoft.com/mapi/id/{0006200A-0000-0000-C000-000000000046}/8712001F"]);
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends sensitivity, AllDayEvent and IsRecurring from the meeting item, then empty
        /// strings and a constant "0" around the location. The item's own Location is read after
        /// GetAssociatedAppointment(true) has been called; that call's return value is discarded. A
        /// recurring meeting sets parameters.IsRecurringParent.
        /// </summary>
        private void HashMeeting(Parameters parameters, StringBuilder hashStringBuilder)
        {
            try
            {
                RDOMeetingItem meetingItem = parameters.GetMessageRef() as RDOMeetingItem;

                // Ensures we have the most recent location info
                try
                {
                    meetingItem.GetAssociatedAppointment(true);
                }
                catch (Exception ex)
                {
                }

                // Appointment/Meeting Common Properties
                try
                {
                    hashStringBuilder.Append(meetingItem.Sensitivity == OL_PRIVATE ? "1" : "0");
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append(meetingItem.AllDayEvent);
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append(meetingItem.IsRecurring);
                }
                catch (Exception ex)
                {
                }

                if (meetingItem.IsRecurring)
                {
                    parameters.IsRecurringParent = true;

                    hashStringBuilder.Append("");
                }

                try
                {
                    hashStringBuilder.Append("");
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append("");
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append(meetingItem.Location);
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append("0");
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends nothing, so sticky notes contribute no type-specific text.
        /// </summary>
        private void HashNote(RDOMail item, StringBuilder hashStringBuilder)
        {
        }

        /// <summary>
        /// Appends sensitivity ("0" on error), a literal "False", IsRecurring, the recurrence
        /// description for recurring tasks, then TeamTask, Complete, Delegator, Owner and Status.
        /// For an exact "IPM.TaskRequest" class, a failing TeamTask, Complete or Status read
        /// appends its default ("False" or "0") instead, so those positions stay filled.
        /// </summary>
        private void HashTask(Parameters parameters, StringBuilder hashStringBuilder)
        {
            try
            {
                RDOTaskItem taskItem = null;

                try
                {
                    taskItem = parameters.GetMessageRef() as RDOTaskItem;
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append(taskItem.Sensitivity == OL_PRIVATE ? "1" : "0");
                }
                catch (Exception ex)
                {
                    hashStringBuilder.Append("0");
                }

                hashStringBuilder.Append("False");

                try
                {
                    hashStringBuilder.Append(taskItem.IsRecurring);
                    parameters.IsRecurringParent = true;
                }
                catch (Exception ex)
                {
                    hashStringBuilder.Append("False");
                }

                try
                {
                    if (taskItem.IsRecurring)
                        hashStringBuilder.Append(taskItem.GetRecurrencePattern().Description);
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append(taskItem.TeamTask);
                }
                catch (Exception ex)
                {
                    if (parameters.MessageClass == "IPM.TaskRequest")
                    {
                        hashStringBuilder.Append("False");
                    }
                }

                try
                {
                    hashStringBuilder.Append(taskItem.Complete);
                }
                catch (Exception ex)
                {
                    if (parameters.MessageClass == "IPM.TaskRequest")
                    {
                        hashStringBuilder.Append("False");
                    }
                }

                try
                {
                    hashStringBuilder.Append(taskItem.Delegator);
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append(taskItem.Owner);
                }
                catch (Exception ex)
                {
                }

                try
                {
                    hashStringBuilder.Append((int)taskItem.Status);
                }
                catch (Exception ex)
                {
                    if (parameters.MessageClass == "IPM.TaskRequest")
                    {
                        hashStringBuilder.Append("0");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// True when the text contains "/cn=" or "_cn=" in any case, for example
        /// "/O=ORG/OU=X/CN=RECIPIENTS/CN=USER"; null or empty is false.
        /// </summary>
        private bool IsX400Address(string address)
        {
            if (string.IsNullOrEmpty(address))
                return false;

            return address.LastIndexOf("/cn=", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                   address.LastIndexOf("_cn=", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
