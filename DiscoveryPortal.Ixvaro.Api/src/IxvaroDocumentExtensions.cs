/*
 * Extension methods that flatten a ConcreteIxvaroDocument, plus precomputed, missing and
 * calculated field sets, into one IxvaroExportDocument for export. ToIxvaroExportDocument is the
 * entry point: it copies most values directly and calls private helpers for derived fields. Those
 * helpers format dates, classify the record type from the document and its parent, locate the mail
 * store, and read the extracted text file. When the text itself is wanted, it is read with a
 * detected encoding and prefixed with an e-mail style header. Two heuristics decide whether a
 * document counts as e-mail: message fields first, then a fixed list of file type ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DiscoveryPortal.Common;
using DiscoveryPortal.Ixvaro.Document;
using DiscoveryPortal.Ixvaro.Fields;
using VELMELIA.Logging;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.Document;
using IXVARO.IxvaroInterop.EdSources;

namespace DiscoveryPortal.Ixvaro.Api
{
    internal static class IxvaroDocumentExtensions
    {
        /// <summary>
        /// File type ids that make IsEmail return true when a document has none of the message
        /// fields it checks first; IsEmail is the only reader of this list.
        /// </summary>
        private static readonly int[] MicrosoftOutlookFileTypeIds = new int[]
        {
            148,
            536,
            538,
            539,
            542,
            545,
            546,
            571,
            574,
            575,
            577,
            578,
            703,
            933,
            1262,
            1263,
            1810,
            1811,
            2072,
            2604,
            2605,
            2606,
            3563
        };

        /// <summary>
        /// Returns the part of Filename after both the last '?' and the last backslash. For
        /// "C:\a\b.pst?x\y.msg" the backslash index is larger, giving "y.msg"; for "a\b.pst?msg1"
        /// the '?' is last, giving "msg1". A null document gives an empty string.
        /// </summary>
        public static string GetFileName(this IxvaroDocument document)
        {
            if (document == null)
            {
                return string.Empty;
            }

            // A null Filename also yields -1 here, so the next branch returns it unchanged, null
            // included.
            var idx = document.Filename?.IndexOf('?') ?? -1; // not all RPC paths have the ?
            if (idx == -1)
            {
                return document.Filename;
            }

            var slash = document.Filename.LastIndexOf('\\');
            return document.Filename.Substring(Math.Max(idx, slash) + 1);
        }

        /// <summary>
        /// Builds the export record. document may be null and then yields null, but exportableDoc,
        /// missingFields and calculatedFields are dereferenced unconditionally and must be
        /// non-null. parentDocument and parentExportableDoc are only passed on to GetRecordType.
        /// The ToDictionary calls throw ArgumentException if extendedFields or tagFields contain
        /// the same FieldId twice.
        /// </summary>
        public static IxvaroExportDocument ToIxvaroExportDocument(this ConcreteIxvaroDocument document,
                                                            ConcreteIxvaroDocument parentDocument,
                                                            IxvaroExportableDocument exportableDoc,
                                                            IxvaroExportableDocument parentExportableDoc,
                                                            FieldsNotInIxvaroDocument missingFields,
                                                            CalculatedIxvaroFields calculatedFields,
                                                            IReadOnlyCollection<(IxvaroFieldId FieldId, string Value)> extendedFields,
                                                            IReadOnlyCollection<(IxvaroFieldId FieldId, bool? Value)> tagFields,
                                                            IXVARO.IxvaroInterop.IxvaroCase ixvaroCase,
                                                            string importSet,
                                                            bool includeTextFile)
        {
            if (document == null)
            {
                return null;
            }

            // With includeTextFile the Text property carries the text file's path; otherwise it
            // carries the file contents with any e-mail header prepended. TextFilePath below gets
            // the path in both cases.
            var text = includeTextFile
                ? exportableDoc.GetTextFilePathString()
                : document.GetText(exportableDoc);

            // Each date appears three ways: a full date-time string, a time-only string, and the
            // raw nullable DateTime. Null dates become empty strings in the string forms. Missing
            // DupId and EdaId become -1 and a missing Filesize becomes 0.
            return new IxvaroExportDocument
            {
                Accessed = document.LastAccessed.AsDateTimeString(),
                AppointmentEnd = document.AppointmentEnd.AsDateTimeString(),
                AppointmentStart = document.AppointmentStart.AsDateTimeString(),
                Created = document.FileCreated.AsDateTimeString(),
                LastModified = document.LastModified.AsDateTimeString(),
                LastPrinted = document.LastPrinted.AsDateTimeString(),
                Received = document.Received.AsDateTimeString(),
                Sent = document.Sent.AsDateTimeString(),
                DocCat = document._DocCat,
                DupId = document._DupID ?? -1,
                DupMethod = document._DupMethod != null ? (short)document._DupMethod : (short?)null,
                FtIndex = missingFields.FtIndex,
                Guid = document._GUID,
                PsArcX = missingFields.PsArcX,
                PsAttX = missingFields.PsAttX,
                PsDigestX = missingFields.PsDigestX,
                PsEmbedX = missingFields.PsEmbedX,
                PsMdX = missingFields.PsMdX,
                PsNativeX = missingFields.PsNativeX,
                PsOleX = missingFields.PsOleX,
                Attachmt = calculatedFields.Attachmt,
                AttachmentRange = calculatedFields.AttachmentRange,
                BatesRange = calculatedFields.BatesRange,
                BegAttach = calculatedFields.BegAttach,
                BegDocNum = document.BegDocNum,
                Custodian = document.Custodian,
                EdFolder = document.EdFolder?.Name,
                EdSession = document.EdSession?.Title,
                EdSource = document.EdSource?.SourceName,
                EndAttach = calculatedFields.EndAttach,
                EndDocNum = missingFields.EndDocNum,
                FolderPath = document.RecordPath,
                FolderRange = calculatedFields.FolderRange,
                Id = document.Id,
                ImportSet = importSet,
                MailStore = document.GetMailStore(),
                NumAttach = calculatedFields.NumAttach,
                ParentId = calculatedFields.ParentId,
                PageCount = missingFields.PageCount,
                RecordType = document.GetRecordType(parentDocument, parentExportableDoc, ixvaroCase),
                TimeZoneProc = document.GetTimeZoneInfo().ToString(),
                ApplicationName = document.ApplicationName,
                Attach = document.Attach,
                Author = document.Author,
                BatchStation = document.BatchStation,
                Bcc = document.Bcc,
                BookmarkName = document.BookmarkName,
                Categories = document.Categories,
                Cc = document.Cc,
                Comments = document.Comments,
                Conversation = document.Conversation,
                ConversationIndex = document.ConversationIndex,
                DateAccessed = document.LastAccessed,
                DateAppointmentEnd = document.AppointmentEnd,
                DateAppointmentStart = document.AppointmentStart,
                DateCreated = document.FileCreated,
                DateLastModified = document.LastModified,
                DateLastPrinted = document.LastPrinted,
                DateReceived = document.Received,
                DateSent = document.Sent,
                DeliveryReceipt = document.DelivReceipt,
                DocExtension = document.DocExt,
                DocId = document.DocID,
                DupCustodianNames = string.IsNullOrWhiteSpace(document.DupCustNames) ? new List<string>() : (ICollection<string>)document.DupCustNames.Split(';'),
                DupCustodianPaths = string.IsNullOrWhiteSpace(document.DupCustPaths) ? new List<string>() : (ICollection<string>)document.DupCustPaths.Split(';'),
                DupParentName = document.DupParentName,
                DupParentPath = document.DupParentPath,
                DupStatus = document.DupStatus,
                EdaId = document.EdaId ?? -1,
                EdPages = document.EdPages,
                EmailClient = document.EMailClient,
                EmailSubject = document.EmailSubject,
                EntryId = document.EntryId,
                ErrorMessage = document.ErrorMessage,
                FileAccuracy = document.FileAccuracy,
                FileDescription = document.FileDescription,
                FileName = document.Filename.StripContainerInfo(),
                FileSize = document.Filesize ?? 0,
                FileType = document.FileType,
                From = document.From,
                HasAnnotations = document.HasAnnotations,
                HasBookmarks = document.HasBookmarks,
                HasExtProps = document.HasExtProps,
                HasPageLimit = document.HasPageLimit,
                HasRedaction = document.HasRedaction,
                Headers = document.Headers,
                HiddenText = missingFields.HiddenText == null ? (bool?)null : missingFields.HiddenText == 1,
                Importance = document.Importance,
                ImportStation = document.ImportStation,
                InReplyToId = document.InReplyToId,
                IntMsgId = document.IntMsgId,
                Keywords = document.Keywords,
                Language = !string.IsNullOrEmpty(document.Language) ? new List<string> { document.Language } : Enumerable.Empty<string>(),
                LastAuthor = document.LastAuthor,
                Md5Hash = document.MD5Hash,
                MessageClass = document.MsgClass,
                NativeFile = document.NativeFile,
                OcrAccuracy = document.OcrAccuracy,
                Organization = document.Organization,
                OrigExt = document.OrigExt,
                PlaceholderName = missingFields.PlaceholderName,
                PreviousErrorMessage = document.PreviousErrorMessage,
                PrintJobName = document.PrintJobName,
                ReadReceipt = document.ReadReceipt,
                Revision = document.Revision,
                Sensitivity = document.Sensitivity,
                Sha1Hash = document.Sha1Hash,
                SourceApp = document.SourceApp,
                SourceFile = document.SourceFile,
                Subject = document.Subject,
                SuspectExt = document.SuspectExt,
                SuspectOle = document.SuspectOLE,
                Template = document.Template,
                TextFilePath = exportableDoc.GetTextFilePathString(),
                TextPStatus = document.TextPStatus,
                TextXStatus = document.TextXStatus,
                ThreadId = document.ThreadId,
                TiffStatus = document.TiffStatus,
                TimeAccessed = document.LastAccessed.AsTimeString(),
                TimeAppointmentEnd = document.AppointmentEnd.AsTimeString(),
                TimeAppointmentStart = document.AppointmentStart.AsTimeString(),
                TimeCreated = document.FileCreated.AsTimeString(),
                TimeLastModified = document.LastModified.AsTimeString(),
                TimeLastPrinted = document.LastPrinted.AsTimeString(),
                TimeReceived = document.Received.AsTimeString(),
                TimeSent = document.Sent.AsTimeString(),
                Title = document.Title,
                To = document.To,
                Unread = document.Unread,
                Text = text,
                ExtendedFields = extendedFields.ToDictionary(d => d.FieldId, d => d.Value),
                TagFields = tagFields.ToDictionary(d => d.FieldId, d => d.Value),
                ParentDocId = calculatedFields.ParentDocId,
                ImageFilePaths = exportableDoc.GetImageFilePathStrings(),
                ImageFileSizes = exportableDoc.GetImageFileSizes(),
                NativeFilePath = exportableDoc.GetNativeFilePathString()
            };
        }

        /// <summary>
        /// Formats a nullable date as month/day/year with a 24-hour time; null gives an empty
        /// string rather than null.
        /// </summary>
        private static string AsDateTimeString(this DateTime? dateField)
        {
            return dateField?.ToString(@"MM/dd/yyyy HH:mm:ss") ?? string.Empty;
        }

        /// <summary>
        /// Time-of-day part only, 24-hour clock; null gives an empty string.
        /// </summary>
        private static string AsTimeString(this DateTime? dateField)
        {
            return dateField?.ToString(@"HH:mm:ss") ?? string.Empty;
        }

        /// <summary>
        /// Builds the header block prepended to extracted text. It is produced only when MsgClass
        /// is set, otherwise it is an empty builder, so non-mail documents get their text
        /// unchanged.
        /// </summary>
        private static StringBuilder GetEmailHeaderText(this IxvaroDocument document)
        {
            if (string.IsNullOrEmpty(document.MsgClass))
            {
                return new StringBuilder();
            }

            var stream = new StringBuilder();

            stream.AppendLine("From: " + document.From);
            // Sent uses the default DateTime formatting of the current culture, not
            // AsDateTimeString; a null Sent leaves the value after "Sent: " empty.
            stream.AppendLine($"Sent: {document.Sent}");
            stream.AppendLine("To: " + document.To);
            // CC and BCC lines are omitted entirely when empty, while From, To and Subject are
            // always written, even with empty values.
            if (!string.IsNullOrEmpty(document.Cc))
            {
                stream.AppendLine("CC: " + document.Cc);
            }
            if (!string.IsNullOrEmpty(document.Bcc))
            {
                stream.AppendLine("BCC: " + document.Bcc);
            }

            stream.AppendLine("Subject: " + document.Subject);

            if (!string.IsNullOrWhiteSpace(document.Attach))
            {
                stream.AppendLine("Attachments: " + document.Attach);
            }

            // The trailing blank line separates the header from the body text appended by GetText.
            stream.AppendLine(string.Empty);

            return stream;
        }

        /// <summary>
        /// Detects a text file's encoding from its byte order mark. Without a mark, or for an empty
        /// file, the reader keeps Encoding.Default, which is then returned.
        /// </summary>
        private static Encoding GetEncoding(string filename)
        {
            using (var reader = new StreamReader(filename, Encoding.Default, true))
            {
                // StreamReader only inspects the byte order mark once it reads from the stream, so
                // CurrentEncoding would otherwise report the fallback encoding.
                if (reader.Peek() >= 0) // you need this!
                {
                    reader.Read();
                }

                return reader.CurrentEncoding;
            }
        }

        /// <summary>
        /// Gives the full path of the mail store file only for documents whose source is an Outlook
        /// mail folder or mail store and has a non-empty SourceFilename. Every other case gives an
        /// empty string.
        /// </summary>
        private static string GetMailStore(this IxvaroDocument document)
        {
            if (document.EdSource?.SourceType == IXVARO.IxvaroInterop.EdSources.EdSourceType.OutlookMailFolder || document.EdSource?.SourceType == IXVARO.IxvaroInterop.EdSources.EdSourceType.OutlookMailStore)
            {
                if (!string.IsNullOrEmpty(document.EdSource.SourceFilename))
                {
                    return PathUtils.Combine(document.EdSource.SourcePath, document.EdSource.SourceFilename);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Classifies the document into one of the RECORDTYPE strings. A document with no native
        /// file path is "IMAGE" before any attachment or e-mail test. Attachments are then labelled
        /// by their parent's kind, and the "(E-MAIL)" suffix marks an attachment that is itself
        /// e-mail. A "loose" e-mail is one whose source has no SourceFilename, so it did not come
        /// from a mail store file.
        /// </summary>
        private static string GetRecordType(this ConcreteIxvaroDocument document,
                                            ConcreteIxvaroDocument parentDocument,
                                            IxvaroExportableDocument parentExportableDoc,
                                            IXVARO.IxvaroInterop.IxvaroCase ixvaroCase)
        {
            if (string.IsNullOrEmpty(ixvaroCase.Documents.GetNativeFilePathForDocument(document)))
            {
                return "IMAGE";
            }

            var isAttachment = document.IsAttachment;

            var isEmail = document.IsEmail();
            var isLooseEmail = isEmail && string.IsNullOrEmpty(document.EdSource?.SourceFilename);

            if (isAttachment)
            {
                // A null parentDocument makes IsEmail false, so both e-mail tests fail and
                // classification falls through to the image or e-doc branches.
                var parentIsEmail = parentDocument.IsEmail();
                var parentIsLooseEmail = parentIsEmail && string.IsNullOrEmpty(parentDocument.EdSource?.SourceFilename);
                // True when a parent export document exists and the parent has no native file
                // path, matching the "IMAGE" rule above. This is only evaluated against the parent
                // path when parentExportableDoc is non-null.
                var parentHasImage = parentExportableDoc != null && string.IsNullOrEmpty(ixvaroCase.Documents.GetNativeFilePathForDocument(parentDocument));
                // Loose e-mail is tested before plain e-mail because every loose e-mail parent
                // also satisfies parentIsEmail. For example, an e-mail attached to an e-mail whose
                // source has an empty filename gives "LOOSE E-MAIL ATTACHMENT (E-MAIL)".
                if (parentIsLooseEmail)
                {
                    if (!isEmail)
                    {
                        return "LOOSE E-MAIL ATTACHMENT";
                    }
                    else
                    {
                        return "LOOSE E-MAIL ATTACHMENT (E-MAIL)";
                    }
                }
                else if (parentIsEmail)
                {
                    if (!isEmail)
                    {
                        return "E-MAIL ATTACHMENT";
                    }
                    else
                    {
                        return "E-MAIL ATTACHMENT (E-MAIL)";
                    }
                }
                else if (parentHasImage)
                {
                    return "IMAGE ATTACHMENT";
                }
                else
                {
                    if (!isEmail)
                    {
                        return "E-DOC ATTACHMENT";
                    }
                    else
                    {
                        return "E-DOC ATTACHMENT (E-MAIL)";
                    }
                }
            }
            else if (isEmail)
            {
                // A non-attachment e-mail from a mail store file is "E-MAIL"; with no source
                // filename it is "LOOSE E-MAIL"; anything else falls to "E-DOC".
                if (!isLooseEmail)
                {
                    return "E-MAIL";
                }
                else
                {
                    return "LOOSE E-MAIL";
                }
            }

            return "E-DOC";
        }

        /// <summary>
        /// Reads the extracted text file and prefixes the e-mail header from GetEmailHeaderText.
        /// Without a text file path the result is empty and no header is produced.
        /// </summary>
        private static string GetText(this IxvaroDocument document, IxvaroExportableDocument exportableDoc)
        {
            var textFile = exportableDoc.GetTextFilePathString();
            if (string.IsNullOrEmpty(textFile))
            {
                return string.Empty;
            }

            // Any failure while detecting the encoding or reading the file is logged with the
            // path, and the method returns an empty string instead of throwing.
            try
            {
                var encoding = GetEncoding(textFile);
                var text = new FilePath(textFile).ReadAllText(encoding);
                return document.GetEmailHeaderText().Append(text).ToString();
            }
            catch (Exception e)
            {
                Log.Error($"Exception thrown reading text from text file '{textFile}'. Exception: {e.ToLogMessage(20)}");
            }

            return string.Empty;
        }

        /// <summary>
        /// Treats a document as e-mail if any of five message fields is non-empty. Otherwise it
        /// falls back to checking its FileType against MicrosoftOutlookFileTypeIds. A null document
        /// is never e-mail.
        /// </summary>
        private static bool IsEmail(this IxvaroDocument document)
        {
            if (document == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(document.EMailClient)
                && string.IsNullOrEmpty(document.Conversation)
                && string.IsNullOrEmpty(document.ConversationIndex)
                && string.IsNullOrEmpty(document.EntryId)
                && string.IsNullOrEmpty(document.IntMsgId))
            {
                // A null FileType is mapped to -1 so the lookup simply fails and returns false.
                return MicrosoftOutlookFileTypeIds.ToList().Contains(document.FileType ?? -1);
            }

            return true;
        }

        /// <summary>
        /// Keeps only the text after the last backslash; a name without one, or a null name, is
        /// returned as is. Unlike GetFileName it does not split on '?', so "a\b.pst?x" becomes
        /// "b.pst?x".
        /// </summary>
        private static string StripContainerInfo(this string fileName)
        {
            var backSlash = fileName?.LastIndexOf('\\') ?? -1;
            if (backSlash != -1)
            {
                return fileName.Substring(backSlash + 1);
            }

            return fileName;
        }
    }
}
