using System;
using System.Collections.Generic;

using System.Linq;
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Ixvaro.Fields;

namespace DiscoveryPortal.Ixvaro.Api
{

    /// <summary>
    /// EDS field definition utilities. Provides access to field lists including
    /// excluded fields and a standard set of indexed fields.
    /// </summary>
    internal sealed class FieldUtils
    {

        /// <summary>
        /// Gets a read-only collection containing all standard indexed EDS fields.
        /// These fields are used for document indexing, search, and categorization.
        /// </summary>
        /// <returns>
        /// A read-only collection of <see cref="IxvaroField"/> objects representing
        /// the standard indexed fields used by EDS for document management.
        /// Fields include dates, document metadata, page information and categorization fields.
        /// </returns>
        public static IReadOnlyCollection<IxvaroField> GetIxvaroFields()
        {
            // A new list is built on every call, so callers never share or change fieldList
            // through the result. The sort uses ordinal comparison that ignores case, so "EdPages"
            // and "EDPages" would count as equal. OrderBy is stable, so names that tie keep their
            // order from fieldList. Duplicates are not removed. A null entry would make f.Name
            // throw a NullReferenceException while sorting.
            return fieldList
                .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }


        /// <summary>
        /// Gets a read-only collection of EDS field names that are excluded from standard indexing and search operations.
        /// These fields are typically system-level fields that should either not be indexed/searched or require special handling.
        /// </summary>
        /// <returns>
        /// A read-only collection of string field names that are excluded from normal EDS indexing and search functionality.
        /// </returns>
        /// <remarks>
        /// The collection includes fields such as:
        /// - Attachment tracking fields (AttachLvl, AttachPID)
        /// - Session and source tracking (EDSessionID, EDSourceID)
        /// - Processing state (OcrStatus, ImageExt)
        /// - Import tracking (ImportSetId)
        /// - URL and path references (Linked, LocationURI, Path)
        /// - MIME type information (MimeType)
        /// - Native file handling (TagNatives)
        /// </remarks>
        public static IReadOnlyCollection<string> GetExludedFields()
        {
            // This returns the same shared instance on every call, not a copy, unlike
            // GetIxvaroFields. Callers must treat it as read-only, because any change made through a
            // cast would be seen by every later caller.
            return excludedFieldList;
        }

        /// <summary>
        /// The order of entries here does not matter: GetIxvaroFields sorts by name before returning,
        /// so new fields can be added anywhere. This list is built once, when the class is first
        /// used, from members of IxvaroFields. Each entry must be non-null for the sort in
        /// GetIxvaroFields to succeed.
        /// </summary>
        private static readonly IReadOnlyCollection<IxvaroField> fieldList = new List<IxvaroField>()
        {
            IxvaroFields.Accessed,
            IxvaroFields.AppointmentEnd,
            IxvaroFields.AppointmentStart,
            IxvaroFields.Created,
            IxvaroFields.LastModified,
            IxvaroFields.LastPrinted,
            IxvaroFields.Received,
            IxvaroFields.Sent,
            IxvaroFields.DocCat,
            IxvaroFields.DupId,
            IxvaroFields.DupMethod,
            IxvaroFields.FtIndex,
            IxvaroFields.Guid,
            IxvaroFields.PsArcX,
            IxvaroFields.PsAttX,
            IxvaroFields.PsDigestX,
            IxvaroFields.PsEmbedX,
            IxvaroFields.PsMdX,
            IxvaroFields.PsNativeX,
            IxvaroFields.PsOleX,
            IxvaroFields.Attachmt,
            IxvaroFields.AttachmentRange,
            IxvaroFields.BatesRange,
            IxvaroFields.BegAttach,
            IxvaroFields.BegDocNum,
            IxvaroFields.Custodian,
            IxvaroFields.EdFolder,
            IxvaroFields.EdSession,
            IxvaroFields.EdSource,
            IxvaroFields.EndAttach,
            IxvaroFields.EndDocNum,
            IxvaroFields.FolderPath,
            IxvaroFields.FolderRange,
            IxvaroFields.Id,
            IxvaroFields.ImportSet,
            IxvaroFields.MailStore,
            IxvaroFields.NumAttach,
            IxvaroFields.ParentId,
            IxvaroFields.PageCount,
            IxvaroFields.RecordType,
            IxvaroFields.TimeZoneProc,
            IxvaroFields.ApplicationName,
            IxvaroFields.Attach,
            IxvaroFields.Author,
            IxvaroFields.BatchStation,
            IxvaroFields.Bcc,
            IxvaroFields.BookmarkName,
            IxvaroFields.Categories,
            IxvaroFields.Cc,
            IxvaroFields.Comments,
            IxvaroFields.Conversation,
            IxvaroFields.ConversationIndex,
            IxvaroFields.DateAccessed,
            IxvaroFields.DateAppointmentEnd,
            IxvaroFields.DateAppointmentStart,
            IxvaroFields.DateCreated,
            IxvaroFields.DateLastModified,
            IxvaroFields.DateLastPrinted,
            IxvaroFields.DateReceived,
            IxvaroFields.DateSent,
            IxvaroFields.DeliveryReceipt,
            IxvaroFields.DocExtension,
            IxvaroFields.DocId,
            IxvaroFields.DupCustodianNames,
            IxvaroFields.DupCustodianPaths,
            IxvaroFields.DupParentName,
            IxvaroFields.DupParentPath,
            IxvaroFields.DupStatus,
            IxvaroFields.EdaId,
            IxvaroFields.EdPages,
            IxvaroFields.EmailSubject,
            IxvaroFields.EmailClient,
            IxvaroFields.EntryId,
            IxvaroFields.ErrorMessage,
            IxvaroFields.FileAccuracy,
            IxvaroFields.FileDescription,
            IxvaroFields.FileName,
            IxvaroFields.FileSize,
            IxvaroFields.FileType,
            IxvaroFields.From,
            IxvaroFields.HasAnnotations,
            IxvaroFields.HasBookmarks,
            IxvaroFields.HasExtProps,
            IxvaroFields.HasPageLimit,
            IxvaroFields.HasRedaction,
            IxvaroFields.Headers,
            IxvaroFields.HiddenText,
            IxvaroFields.Importance,
            IxvaroFields.ImportStation,
            IxvaroFields.InReplyToId,
            IxvaroFields.IntMsgId,
            IxvaroFields.Keywords,
            IxvaroFields.Language,
            IxvaroFields.LastAuthor,
            IxvaroFields.Md5Hash,
            IxvaroFields.MessageClass,
            IxvaroFields.NativeFile,
            IxvaroFields.OcrAccuracy,
            IxvaroFields.Organization,
            IxvaroFields.OrigExt,
            IxvaroFields.PlaceholderName,
            IxvaroFields.PreviousErrorMessage,
            IxvaroFields.PrintJobName,
            IxvaroFields.ReadReceipt,
            IxvaroFields.Revision,
            IxvaroFields.Sensitivity,
            IxvaroFields.Sha1Hash,
            IxvaroFields.SourceApp,
            IxvaroFields.SourceFile,
            IxvaroFields.Subject,
            IxvaroFields.SuspectExt,
            IxvaroFields.SuspectOle,
            IxvaroFields.Template,
            IxvaroFields.TextFilePath,
            IxvaroFields.TextPStatus,
            IxvaroFields.TextXStatus,
            IxvaroFields.ThreadId,
            IxvaroFields.TiffStatus,
            IxvaroFields.TimeAccessed,
            IxvaroFields.TimeAppointmentEnd,
            IxvaroFields.TimeAppointmentStart,
            IxvaroFields.TimeCreated,
            IxvaroFields.TimeLastModified,
            IxvaroFields.TimeLastPrinted,
            IxvaroFields.TimeReceived,
            IxvaroFields.TimeSent,
            IxvaroFields.Title,
            IxvaroFields.To,
            IxvaroFields.Unread
        };

        /// <summary>
        /// These are plain name strings, not IxvaroField objects, and nothing here sorts them. The
        /// entries are listed in name order ignoring case, which is why "EdaID_BackUp" comes before
        /// "EDFolderID", but that order is only for readability. Keep each name's exact spelling
        /// and casing as written, since callers receive these strings unchanged.
        /// </summary>
        private static readonly IReadOnlyCollection<string> excludedFieldList = new List<string>()
        {
            "AttachLvl",
            "AttachPID",
            "CustodianID",
            "CustomField",
            "CustomNum",
            "DocOrder",
            "DocType",
            "EdaID_BackUp",
            "EDFolderID",
            "EDRM_Attachmt",
            "EDRM_AttRange",
            "EDRM_BegAttach",
            "EDRM_EndAttach",
            "EDSessionID",
            "EDSourceID",
            "ImageExt",
            "ImportSetId",
            "Linked",
            "LocationURI",
            "MimeType",
            "OcrStatus",
            "Path",
            "TagNatives",
            "TimeZoneID",
            "Volume"
        };



    }
}
