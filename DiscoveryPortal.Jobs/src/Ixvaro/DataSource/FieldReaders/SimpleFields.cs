/*
 * Builds the fixed set of field readers that export jobs use to pull simple values out of each
 * exported document. Each reader ties one IxvaroFields identifier to a lambda that returns a
 * single property of an IxvaroExportDocument. The whole set is built when the type first
 * initializes. Every list entry goes through the generic factory, which turns the IxvaroField into
 * a FieldId with ToFieldId and then wraps that id, the lambda and the lambda's result type in a
 * FieldReader<T>. All then exposes one snapshot of those readers, and every caller gets the same
 * reader instances.
 */
namespace DiscoveryPortal.Jobs.Ixvaro.DataSource.FieldReaders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DiscoveryPortal.Ixvaro;
    using DiscoveryPortal.Ixvaro.Document;
    using DiscoveryPortal.Ixvaro.Fields;
    using VELMELIA.Communicator;

    /// <summary>
    /// Because the class is static and its only state comes from two auto-property initializers,
    /// all of the work happens in the type initializer: more than a hundred factory calls, then one
    /// copy. If any call in that initializer throws, the first access to All surfaces a
    /// TypeInitializationException instead of the original exception. Every later access to
    /// SimpleFields in the same process fails the same way, because a type initializer is not
    /// retried. A bad entry therefore disables every simple field reader at once, not just its own.
    /// </summary>
    internal static class SimpleFields
    {
        /// <summary>
        /// The whole set of readers that export jobs receive through All. Each entry pairs one
        /// IxvaroFields member with the IxvaroExportDocument property it reads; the case argument is
        /// ignored by every entry here, so each value depends on the document alone. Order is kept
        /// as written when copied into All, so anything that lays out columns by list position
        /// follows this sequence. Adding a field means adding one line here with the matching
        /// property; the value type is taken from the lambda, so a property that changes type
        /// changes the reader's declared type with it. Listing the same IxvaroFields member twice is
        /// not rejected here and would yield two readers with the same field id.
        /// </summary>
        private static IEnumerable<FieldReader> IxvaroFieldList { get; } = new FieldReader[]
                {
                    CreateDocumentField(IxvaroFields.Accessed, (document, _) => document.Accessed),
                    CreateDocumentField(IxvaroFields.AppointmentEnd, (document, _) => document.AppointmentEnd),
                    CreateDocumentField(IxvaroFields.AppointmentStart, (document, _) => document.AppointmentStart),
                    CreateDocumentField(IxvaroFields.Created, (document, _) => document.Created),
                    CreateDocumentField(IxvaroFields.LastModified, (document, _) => document.LastModified),
                    CreateDocumentField(IxvaroFields.LastPrinted, (document, _) => document.LastPrinted),
                    CreateDocumentField(IxvaroFields.Received, (document, _) => document.Received),
                    CreateDocumentField(IxvaroFields.Sent, (document, _) => document.Sent),
                    CreateDocumentField(IxvaroFields.DocCat, (document, _) => document.DocCat),
                    CreateDocumentField(IxvaroFields.DupId, (document, _) => document.DupId),
                    CreateDocumentField(IxvaroFields.DupMethod, (document, _) => document.DupMethod),
                    CreateDocumentField(IxvaroFields.FtIndex, (document, _) => document.FtIndex),
                    CreateDocumentField(IxvaroFields.Guid, (document, _) => document.Guid),
                    CreateDocumentField(IxvaroFields.PsArcX, (document, _) => document.PsArcX),
                    CreateDocumentField(IxvaroFields.PsAttX, (document, _) => document.PsAttX),
                    CreateDocumentField(IxvaroFields.PsDigestX, (document, _) => document.PsDigestX),
                    CreateDocumentField(IxvaroFields.PsEmbedX, (document, _) => document.PsEmbedX),
                    CreateDocumentField(IxvaroFields.PsMdX, (document, _) => document.PsMdX),
                    CreateDocumentField(IxvaroFields.PsNativeX, (document, _) => document.PsNativeX),
                    CreateDocumentField(IxvaroFields.PsOleX, (document, _) => document.PsOleX),
                    CreateDocumentField(IxvaroFields.Attachmt, (document, _) => document.Attachmt),
                    CreateDocumentField(IxvaroFields.AttachmentRange, (document, _) => document.AttachmentRange),
                    CreateDocumentField(IxvaroFields.BatesRange, (document, _) => document.BatesRange),
                    CreateDocumentField(IxvaroFields.BegAttach, (document, _) => document.BegAttach),
                    CreateDocumentField(IxvaroFields.BegDocNum, (document, _) => document.BegDocNum),
                    CreateDocumentField(IxvaroFields.Custodian, (document, _) => document.Custodian),
                    CreateDocumentField(IxvaroFields.EdFolder, (document, _) => document.EdFolder),
                    CreateDocumentField(IxvaroFields.EdSession, (document, _) => document.EdSession),
                    CreateDocumentField(IxvaroFields.EdSource, (document, _) => document.EdSource),
                    CreateDocumentField(IxvaroFields.EndAttach, (document, _) => document.EndAttach),
                    CreateDocumentField(IxvaroFields.EndDocNum, (document, _) => document.EndDocNum),
                    CreateDocumentField(IxvaroFields.FolderPath, (document, _) => document.FolderPath),
                    CreateDocumentField(IxvaroFields.FolderRange, (document, _) => document.FolderRange),
                    CreateDocumentField(IxvaroFields.Id, (document, _) => document.Id),
                    CreateDocumentField(IxvaroFields.ImportSet, (document, _) => document.ImportSet),
                    CreateDocumentField(IxvaroFields.MailStore, (document, _) => document.MailStore),
                    CreateDocumentField(IxvaroFields.NumAttach, (document, _) => document.NumAttach),
                    CreateDocumentField(IxvaroFields.ParentId, (document, _) => document.ParentId),
                    CreateDocumentField(IxvaroFields.PageCount, (document, _) => document.PageCount),
                    CreateDocumentField(IxvaroFields.RecordType, (document, _) => document.RecordType),
                    CreateDocumentField(IxvaroFields.TimeZoneProc, (document, _) => document.TimeZoneProc),
                    CreateDocumentField(IxvaroFields.ApplicationName, (document, _) => document.ApplicationName),
                    CreateDocumentField(IxvaroFields.Attach, (document, _) => document.Attach),
                    CreateDocumentField(IxvaroFields.Author, (document, _) => document.Author),
                    CreateDocumentField(IxvaroFields.BatchStation, (document, _) => document.BatchStation),
                    CreateDocumentField(IxvaroFields.Bcc, (document, _) => document.Bcc),
                    CreateDocumentField(IxvaroFields.BookmarkName, (document, _) => document.BookmarkName),
                    CreateDocumentField(IxvaroFields.Categories, (document, _) => document.Categories),
                    CreateDocumentField(IxvaroFields.Cc, (document, _) => document.Cc),
                    CreateDocumentField(IxvaroFields.Comments, (document, _) => document.Comments),
                    CreateDocumentField(IxvaroFields.Conversation, (document, _) => document.Conversation),
                    CreateDocumentField(IxvaroFields.ConversationIndex, (document, _) => document.ConversationIndex),
                    CreateDocumentField(IxvaroFields.DateAccessed, (document, _) => document.DateAccessed),
                    CreateDocumentField(IxvaroFields.DateAppointmentEnd, (document, _) => document.DateAppointmentEnd),
                    CreateDocumentField(IxvaroFields.DateAppointmentStart, (document, _) => document.DateAppointmentStart),
                    CreateDocumentField(IxvaroFields.DateCreated, (document, _) => document.DateCreated),
                    CreateDocumentField(IxvaroFields.DateLastModified, (document, _) => document.DateLastModified),
                    CreateDocumentField(IxvaroFields.DateLastPrinted, (document, _) => document.DateLastPrinted),
                    CreateDocumentField(IxvaroFields.DateReceived, (document, _) => document.DateReceived),
                    CreateDocumentField(IxvaroFields.DateSent, (document, _) => document.DateSent),
                    CreateDocumentField(IxvaroFields.DeliveryReceipt, (document, _) => document.DeliveryReceipt),
                    CreateDocumentField(IxvaroFields.DocExtension, (document, _) => document.DocExtension),
                    CreateDocumentField(IxvaroFields.DocId, (document, _) => document.DocId),
                    CreateDocumentField(IxvaroFields.DupCustodianNames, (document, _) => document.DupCustodianNames),
                    CreateDocumentField(IxvaroFields.DupCustodianPaths, (document, _) => document.DupCustodianPaths),
                    CreateDocumentField(IxvaroFields.DupParentName, (document, _) => document.DupParentName),
                    CreateDocumentField(IxvaroFields.DupParentPath, (document, _) => document.DupParentPath),
                    CreateDocumentField(IxvaroFields.DupStatus, (document, _) => document.DupStatus),
                    CreateDocumentField(IxvaroFields.EdaId, (document, _) => document.EdaId),
                    CreateDocumentField(IxvaroFields.EdPages, (document, _) => document.EdPages),
                    CreateDocumentField(IxvaroFields.EmailClient, (document, _) => document.EmailClient),
                    CreateDocumentField(IxvaroFields.EmailSubject, (document, _) => document.EmailSubject),
                    CreateDocumentField(IxvaroFields.EntryId, (document, _) => document.EntryId),
                    CreateDocumentField(IxvaroFields.ErrorMessage, (document, _) => document.ErrorMessage),
                    CreateDocumentField(IxvaroFields.FileAccuracy, (document, _) => document.FileAccuracy),
                    CreateDocumentField(IxvaroFields.FileDescription, (document, _) => document.FileDescription),
                    CreateDocumentField(IxvaroFields.FileName, (document, _) => document.FileName),
                    CreateDocumentField(IxvaroFields.FileSize, (document, _) => document.FileSize),
                    CreateDocumentField(IxvaroFields.FileType, (document, _) => document.FileType),
                    CreateDocumentField(IxvaroFields.From, (document, _) => document.From),
                    CreateDocumentField(IxvaroFields.HasAnnotations, (document, _) => document.HasAnnotations),
                    CreateDocumentField(IxvaroFields.HasBookmarks, (document, _) => document.HasBookmarks),
                    CreateDocumentField(IxvaroFields.HasExtProps, (document, _) => document.HasExtProps),
                    CreateDocumentField(IxvaroFields.HasPageLimit, (document, _) => document.HasPageLimit),
                    CreateDocumentField(IxvaroFields.HasRedaction, (document, _) => document.HasRedaction),
                    CreateDocumentField(IxvaroFields.Headers, (document, _) => document.Headers),
                    CreateDocumentField(IxvaroFields.HiddenText, (document, _) => document.HiddenText),
                    CreateDocumentField(IxvaroFields.ImageFilePaths, (document, _) => document.ImageFilePaths),
                    CreateDocumentField(IxvaroFields.ImageFileSizes, (document, _) => document.ImageFileSizes),
                    CreateDocumentField(IxvaroFields.Importance, (document, _) => document.Importance),
                    CreateDocumentField(IxvaroFields.ImportStation, (document, _) => document.ImportStation),
                    CreateDocumentField(IxvaroFields.InReplyToId, (document, _) => document.InReplyToId),
                    CreateDocumentField(IxvaroFields.IntMsgId, (document, _) => document.IntMsgId),
                    CreateDocumentField(IxvaroFields.Keywords, (document, _) => document.Keywords),
                    CreateDocumentField(IxvaroFields.Language, (document, _) => document.Language),
                    CreateDocumentField(IxvaroFields.LastAuthor, (document, _) => document.LastAuthor),
                    CreateDocumentField(IxvaroFields.Md5Hash, (document, _) => document.Md5Hash),
                    CreateDocumentField(IxvaroFields.MessageClass, (document, _) => document.MessageClass),
                    CreateDocumentField(IxvaroFields.NativeFile, (document, _) => document.NativeFile),
                    CreateDocumentField(IxvaroFields.NativeFilePath, (document, _) => document.NativeFilePath),
                    CreateDocumentField(IxvaroFields.OcrAccuracy, (document, _) => document.OcrAccuracy),
                    CreateDocumentField(IxvaroFields.Organization, (document, _) => document.Organization),
                    CreateDocumentField(IxvaroFields.OrigExt, (document, _) => document.OrigExt),
                    CreateDocumentField(IxvaroFields.ParentDocId, (document, _) => document.ParentDocId),
                    CreateDocumentField(IxvaroFields.PlaceholderName, (document, _) => document.PlaceholderName),
                    CreateDocumentField(IxvaroFields.PreviousErrorMessage, (document, _) => document.PreviousErrorMessage),
                    CreateDocumentField(IxvaroFields.PrintJobName, (document, _) => document.PrintJobName),
                    CreateDocumentField(IxvaroFields.ReadReceipt, (document, _) => document.ReadReceipt),
                    CreateDocumentField(IxvaroFields.Revision, (document, _) => document.Revision),
                    CreateDocumentField(IxvaroFields.Sensitivity, (document, _) => document.Sensitivity),
                    CreateDocumentField(IxvaroFields.Sha1Hash, (document, _) => document.Sha1Hash),
                    CreateDocumentField(IxvaroFields.SourceApp, (document, _) => document.SourceApp),
                    CreateDocumentField(IxvaroFields.SourceFile, (document, _) => document.SourceFile),
                    CreateDocumentField(IxvaroFields.Subject, (document, _) => document.Subject),
                    CreateDocumentField(IxvaroFields.SuspectExt, (document, _) => document.SuspectExt),
                    CreateDocumentField(IxvaroFields.SuspectOle, (document, _) => document.SuspectOle),
                    CreateDocumentField(IxvaroFields.Template, (document, _) => document.Template),
                    CreateDocumentField(IxvaroFields.Text, (document, _) => document.Text),
                    CreateDocumentField(IxvaroFields.TextFilePath, (document, _) => document.TextFilePath),
                    CreateDocumentField(IxvaroFields.TextPStatus, (document, _) => document.TextPStatus),
                    CreateDocumentField(IxvaroFields.TextXStatus, (document, _) => document.TextXStatus),
                    CreateDocumentField(IxvaroFields.ThreadId, (document, _) => document.ThreadId),
                    CreateDocumentField(IxvaroFields.TiffStatus, (document, _) => document.TiffStatus),
                    CreateDocumentField(IxvaroFields.TimeAccessed, (document, _) => document.TimeAccessed),
                    CreateDocumentField(IxvaroFields.TimeAppointmentEnd, (document, _) => document.TimeAppointmentEnd),
                    CreateDocumentField(IxvaroFields.TimeAppointmentStart, (document, _) => document.TimeAppointmentStart),
                    CreateDocumentField(IxvaroFields.TimeCreated, (document, _) => document.TimeCreated),
                    CreateDocumentField(IxvaroFields.TimeLastModified, (document, _) => document.TimeLastModified),
                    CreateDocumentField(IxvaroFields.TimeLastPrinted, (document, _) => document.TimeLastPrinted),
                    CreateDocumentField(IxvaroFields.TimeReceived, (document, _) => document.TimeReceived),
                    CreateDocumentField(IxvaroFields.TimeSent, (document, _) => document.TimeSent),
                    CreateDocumentField(IxvaroFields.Title, (document, _) => document.Title),
                    CreateDocumentField(IxvaroFields.To, (document, _) => document.To),
                    CreateDocumentField(IxvaroFields.Unread, (document, _) => document.Unread)
                };

        /// <summary>
        /// Initializer order matters: static auto-property initializers run in textual order, so
        /// IxvaroFieldList must stay declared above this line or All would copy a null sequence and
        /// the type initializer would throw. ToList takes a single snapshot of the readers, so
        /// callers see a fixed list that later code cannot grow through this property, and the list
        /// is built once per process on first access to SimpleFields.
        /// </summary>
        internal static IReadOnlyCollection<FieldReader> All { get; } = IxvaroFieldList.ToList();

        /// <summary>
        /// This is the overload that every list entry calls. T is never written out and is inferred
        /// from the lambda's return type. For example, (document, _) =&gt; document.PageCount makes
        /// T the declared type of PageCount, so the returned FieldReader&lt;T&gt; is typed to match
        /// the property exactly. The result is returned as FieldReader&lt;T&gt;, but the array
        /// above stores it as the non-generic FieldReader, so the generic type is only visible here
        /// and in the reader's own Type value.
        /// </summary>
        private static FieldReader<T> CreateDocumentField<T>(IxvaroField field, Func<IxvaroExportDocument, IxvaroCase, T> reader)
        {
            // The conversion from IxvaroField to FieldId happens once per reader, while the type
            // is initializing, not each time a document is read. The id that ToFieldId produces is
            // the one stored in the reader, so two IxvaroFields members that convert to the same
            // FieldId would give readers that cannot be told apart by id.
            return CreateDocumentField(field.ToFieldId(), reader);
        }

        /// <summary>
        /// This overload takes a FieldId that is already converted and does the actual
        /// construction. In this class it is reached only through the IxvaroField overload above,
        /// so every reader in All passes through it exactly once. Because it is private, readers
        /// built for ids that no IxvaroField converts to cannot be added from outside this class.
        /// </summary>
        private static FieldReader<T> CreateDocumentField<T>(FieldId fieldId, Func<IxvaroExportDocument, IxvaroCase, T> reader)
        {
            // typeof(T) passes along the compile-time result type of the lambda, not the runtime
            // type of any value it later returns. If a property is declared as DateTime?, the
            // reader records Nullable<DateTime> rather than DateTime. If a property is declared as
            // object, the reader records object even when the value read is a string. The lambda
            // is handed to the constructor as given, with no extra wrapping added here.
            return new FieldReader<T>(fieldId, reader, typeof(T));
        }
    }
}
