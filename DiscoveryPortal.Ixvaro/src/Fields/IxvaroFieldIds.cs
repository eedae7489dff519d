/*
 * Holds one shared IxvaroFieldId for each export document column. Each is built once from its
 * string literal through the implicit string conversion when the class is first used. Callers read
 * these fields instead of repeating the strings, and every identifier keeps its literal exactly as
 * written.
 */
namespace DiscoveryPortal.Ixvaro.Fields;

/// <summary>
/// Identifiers of the export document fields. Most are "IxvaroExportDocument." plus a short column
/// name. These strings are matched exactly, so spelling, case and punctuation must stay as they
/// are, even where they differ from the member name.
/// </summary>
public static class IxvaroFieldIds
{
    /// <summary>
    /// Accessed through Sent form a group of eight bare names. The Date and Time fields further
    /// down are separate identifiers with their own strings, and some of those use different
    /// abbreviations.
    /// </summary>
    public static readonly IxvaroFieldId Accessed =
        "IxvaroExportDocument.Accessed";

    /// <summary>
    /// The string uses "Appt", while the Date and Time variants use "App". So a Date identifier
    /// cannot be built by prefixing this one: "ApptEnd" pairs with "DateAppEnd", not "DateApptEnd".
    /// </summary>
    public static readonly IxvaroFieldId AppointmentEnd =
        "IxvaroExportDocument.ApptEnd";

    public static readonly IxvaroFieldId AppointmentStart =
        "IxvaroExportDocument.ApptStart";

    public static readonly IxvaroFieldId Created =
        "IxvaroExportDocument.Created";

    /// <summary>
    /// Stored as "LastMod", the same abbreviation that DateLastModified and TimeLastModified use.
    /// </summary>
    public static readonly IxvaroFieldId LastModified =
        "IxvaroExportDocument.LastMod";

    /// <summary>
    /// Stored as "LastPrint", but the Date and Time variants end in "LastPrnt", so the two
    /// spellings must not be made the same.
    /// </summary>
    public static readonly IxvaroFieldId LastPrinted =
        "IxvaroExportDocument.LastPrint";

    /// <summary>
    /// Spelled in full as "Received", while DateReceived and TimeReceived use "Rcvd".
    /// </summary>
    public static readonly IxvaroFieldId Received =
        "IxvaroExportDocument.Received";

    public static readonly IxvaroFieldId Sent =
        "IxvaroExportDocument.Sent";

    /// <summary>
    /// DocCat through PsOleX have a leading underscore after the prefix. The underscore is part of
    /// the matched name, so "IxvaroExportDocument.DocCat" would not match.
    /// </summary>
    public static readonly IxvaroFieldId DocCat =
        "IxvaroExportDocument._DocCat";

    /// <summary>
    /// The string ends in upper-case "ID" while the member ends in "Id"; the member name's casing
    /// does not carry into the string.
    /// </summary>
    public static readonly IxvaroFieldId DupId =
        "IxvaroExportDocument._DupID";

    public static readonly IxvaroFieldId DupMethod =
        "IxvaroExportDocument._DupMethod";

    public static readonly IxvaroFieldId FtIndex =
        "IxvaroExportDocument._FTIndex";

    public static readonly IxvaroFieldId Guid =
        "IxvaroExportDocument._GUID";

    /// <summary>
    /// The seven _PS_ names are fully upper-case, with underscores on both sides of PS and a
    /// trailing X.
    /// </summary>
    public static readonly IxvaroFieldId PsArcX =
        "IxvaroExportDocument._PS_ARCX";

    public static readonly IxvaroFieldId PsAttX =
        "IxvaroExportDocument._PS_ATTX";

    public static readonly IxvaroFieldId PsDigestX =
        "IxvaroExportDocument._PS_DIGESTX";

    public static readonly IxvaroFieldId PsEmbedX =
        "IxvaroExportDocument._PS_EMBEDX";

    public static readonly IxvaroFieldId PsMdX =
        "IxvaroExportDocument._PS_MDX";

    public static readonly IxvaroFieldId PsNativeX =
        "IxvaroExportDocument._PS_NATIVEX";

    public static readonly IxvaroFieldId PsOleX =
        "IxvaroExportDocument._PS_OLEX";

    /// <summary>
    /// Attachmt, Attach, AttachmentRange, BegAttach, EndAttach and NumAttach are six distinct
    /// identifiers; similar names do not make them interchangeable.
    /// </summary>
    public static readonly IxvaroFieldId Attachmt =
        "IxvaroExportDocument.Attachmt";

    public static readonly IxvaroFieldId AttachmentRange =
        "IxvaroExportDocument.AttRange";

    /// <summary>
    /// "Batesrng" is lower-case after the B, unlike FolderRange's "FolderRng".
    /// </summary>
    public static readonly IxvaroFieldId BatesRange =
        "IxvaroExportDocument.Batesrng";

    public static readonly IxvaroFieldId BegAttach =
        "IxvaroExportDocument.BegAttach";

    public static readonly IxvaroFieldId BegDocNum =
        "IxvaroExportDocument.BegDocNum";

    public static readonly IxvaroFieldId Custodian =
        "IxvaroExportDocument.Custodian";

    /// <summary>
    /// EdFolder, EdSession, EdSource and EdPages keep an upper-case "ED" in their strings, while
    /// EdaId uses "Eda".
    /// </summary>
    public static readonly IxvaroFieldId EdFolder =
        "IxvaroExportDocument.EDFolder";

    public static readonly IxvaroFieldId EdSession =
        "IxvaroExportDocument.EDSession";

    public static readonly IxvaroFieldId EdSource =
        "IxvaroExportDocument.EDSource";

    public static readonly IxvaroFieldId EndAttach =
        "IxvaroExportDocument.EndAttach";

    /// <summary>
    /// The string ends in "#" ("EndDoc#"), so it does not mirror BegDocNum's "BegDocNum".
    /// </summary>
    public static readonly IxvaroFieldId EndDocNum =
        "IxvaroExportDocument.EndDoc#";

    public static readonly IxvaroFieldId FolderPath =
        "IxvaroExportDocument.FolderPath";

    public static readonly IxvaroFieldId FolderRange =
        "IxvaroExportDocument.FolderRng";

    /// <summary>
    /// The bare column "ID" is separate from DocId, EdaId, EntryId, ParentId and ParentDocId.
    /// </summary>
    public static readonly IxvaroFieldId Id =
        "IxvaroExportDocument.ID";

    public static readonly IxvaroFieldId ImportSet =
        "IxvaroExportDocument.ImportSet";

    public static readonly IxvaroFieldId MailStore =
        "IxvaroExportDocument.MailStore";

    public static readonly IxvaroFieldId NumAttach =
        "IxvaroExportDocument.NumAttach";

    public static readonly IxvaroFieldId ParentId =
        "IxvaroExportDocument.ParentID";

    /// <summary>
    /// PageCount maps to "PgCount".
    /// </summary>
    public static readonly IxvaroFieldId PageCount =
        "IxvaroExportDocument.PgCount";

    public static readonly IxvaroFieldId RecordType =
        "IxvaroExportDocument.RecordType";

    public static readonly IxvaroFieldId TimeZoneProc =
        "IxvaroExportDocument.TimeZoneProc";

    public static readonly IxvaroFieldId ApplicationName =
        "IxvaroExportDocument.ApplicationName";

    public static readonly IxvaroFieldId Attach =
        "IxvaroExportDocument.Attach";

    public static readonly IxvaroFieldId Author =
        "IxvaroExportDocument.Author";

    public static readonly IxvaroFieldId BatchStation =
        "IxvaroExportDocument.BatchStation";

    /// <summary>
    /// BCC and CC are upper-case in their strings, while the members are Bcc and Cc.
    /// </summary>
    public static readonly IxvaroFieldId Bcc =
        "IxvaroExportDocument.BCC";

    public static readonly IxvaroFieldId BookmarkName =
        "IxvaroExportDocument.BookmarkName";

    public static readonly IxvaroFieldId Categories =
        "IxvaroExportDocument.Categories";

    public static readonly IxvaroFieldId Cc =
        "IxvaroExportDocument.CC";

    public static readonly IxvaroFieldId Comments =
        "IxvaroExportDocument.Comments";

    public static readonly IxvaroFieldId Conversation =
        "IxvaroExportDocument.Conversation";

    public static readonly IxvaroFieldId ConversationIndex =
        "IxvaroExportDocument.ConversationIndex";

    /// <summary>
    /// The eight Date fields from here to DateSent pair one-to-one with the eight Time fields from
    /// TimeAccessed to TimeSent. Each pair uses the same abbreviation after Date or Time, for
    /// example "DateRcvd" and "TimeRcvd".
    /// </summary>
    public static readonly IxvaroFieldId DateAccessed =
        "IxvaroExportDocument.DateAccessed";

    public static readonly IxvaroFieldId DateAppointmentEnd =
        "IxvaroExportDocument.DateAppEnd";

    public static readonly IxvaroFieldId DateAppointmentStart =
        "IxvaroExportDocument.DateAppStart";

    public static readonly IxvaroFieldId DateCreated =
        "IxvaroExportDocument.DateCreated";

    public static readonly IxvaroFieldId DateLastModified =
        "IxvaroExportDocument.DateLastMod";

    public static readonly IxvaroFieldId DateLastPrinted =
        "IxvaroExportDocument.DateLastPrnt";

    public static readonly IxvaroFieldId DateReceived =
        "IxvaroExportDocument.DateRcvd";

    public static readonly IxvaroFieldId DateSent =
        "IxvaroExportDocument.DateSent";

    /// <summary>
    /// "DelivReceipt" is abbreviated, while ReadReceipt further down is spelled in full.
    /// </summary>
    public static readonly IxvaroFieldId DeliveryReceipt =
        "IxvaroExportDocument.DelivReceipt";

    /// <summary>
    /// DocExtension maps to "DocExt"; OrigExt and SuspectExt use the same "Ext" abbreviation.
    /// </summary>
    public static readonly IxvaroFieldId DocExtension =
        "IxvaroExportDocument.DocExt";

    /// <summary>
    /// This is the prefixed name. IxvaroField.IsIdentifier compares against the bare "DocID".
    /// </summary>
    public static readonly IxvaroFieldId DocId =
        "IxvaroExportDocument.DocID";

    /// <summary>
    /// The four DupCustodian and DupParent identifiers use "DupCust" and "DupParent" as written.
    /// DupStatus and the underscored DupId and DupMethod are separate identifiers.
    /// </summary>
    public static readonly IxvaroFieldId DupCustodianNames =
        "IxvaroExportDocument.DupCustNames";

    public static readonly IxvaroFieldId DupCustodianPaths =
        "IxvaroExportDocument.DupCustPaths";

    public static readonly IxvaroFieldId DupParentName =
        "IxvaroExportDocument.DupParentName";

    public static readonly IxvaroFieldId DupParentPath =
        "IxvaroExportDocument.DupParentPath";

    public static readonly IxvaroFieldId DupStatus =
        "IxvaroExportDocument.DupStatus";

    public static readonly IxvaroFieldId EdaId =
        "IxvaroExportDocument.EdaID";

    public static readonly IxvaroFieldId EdPages =
        "IxvaroExportDocument.EDPages";

    /// <summary>
    /// "EMailClient" has a capital M, and EmailSubject is "EMail_Subject" with an underscore, so
    /// the two strings follow different patterns.
    /// </summary>
    public static readonly IxvaroFieldId EmailClient =
        "IxvaroExportDocument.EMailClient";

    public static readonly IxvaroFieldId EmailSubject =
        "IxvaroExportDocument.EMail_Subject";

    public static readonly IxvaroFieldId EntryId =
        "IxvaroExportDocument.EntryID";

    /// <summary>
    /// Stored as "ErrorMsg", while PreviousErrorMessage is "PrevErrMsg".
    /// </summary>
    public static readonly IxvaroFieldId ErrorMessage =
        "IxvaroExportDocument.ErrorMsg";

    public static readonly IxvaroFieldId FileAccuracy =
        "IxvaroExportDocument.FileAccuracy";

    public static readonly IxvaroFieldId FileDescription =
        "IxvaroExportDocument.FileDescription";

    /// <summary>
    /// FileName and FileSize map to "Filename" and "Filesize", with a lower-case second word,
    /// unlike FileType, FileAccuracy and FileDescription.
    /// </summary>
    public static readonly IxvaroFieldId FileName =
        "IxvaroExportDocument.Filename";

    public static readonly IxvaroFieldId FileSize =
        "IxvaroExportDocument.Filesize";

    public static readonly IxvaroFieldId FileType =
        "IxvaroExportDocument.FileType";

    public static readonly IxvaroFieldId From =
        "IxvaroExportDocument.From";

    public static readonly IxvaroFieldId HasAnnotations =
        "IxvaroExportDocument.HasAnnotations";

    public static readonly IxvaroFieldId HasBookmarks =
        "IxvaroExportDocument.HasBookmarks";

    public static readonly IxvaroFieldId HasExtProps =
        "IxvaroExportDocument.HasExtProps";

    public static readonly IxvaroFieldId HasPageLimit =
        "IxvaroExportDocument.HasPageLimit";

    public static readonly IxvaroFieldId HasRedaction =
        "IxvaroExportDocument.HasRedaction";

    public static readonly IxvaroFieldId Headers =
        "IxvaroExportDocument.Headers";

    public static readonly IxvaroFieldId HiddenText =
        "IxvaroExportDocument.HiddenText";

    public static readonly IxvaroFieldId Importance =
        "IxvaroExportDocument.Importance";

    public static readonly IxvaroFieldId ImportStation =
        "IxvaroExportDocument.ImportStation";

    /// <summary>
    /// InReplyToId and IntMsgId end in upper-case "ID" in their strings.
    /// </summary>
    public static readonly IxvaroFieldId InReplyToId =
        "IxvaroExportDocument.InReplyToID";

    public static readonly IxvaroFieldId IntMsgId =
        "IxvaroExportDocument.IntMsgID";

    public static readonly IxvaroFieldId Keywords =
        "IxvaroExportDocument.Keywords";

    public static readonly IxvaroFieldId Language =
        "IxvaroExportDocument.Language";

    public static readonly IxvaroFieldId LastAuthor =
        "IxvaroExportDocument.LastAuthor";

    /// <summary>
    /// The hash strings differ in case: "MD5Hash" has an upper-case MD, while "Sha1Hash" has "ha"
    /// in lower case.
    /// </summary>
    public static readonly IxvaroFieldId Md5Hash =
        "IxvaroExportDocument.MD5Hash";

    /// <summary>
    /// MessageClass maps to "MsgClass".
    /// </summary>
    public static readonly IxvaroFieldId MessageClass =
        "IxvaroExportDocument.MsgClass";

    public static readonly IxvaroFieldId NativeFile =
        "IxvaroExportDocument.NativeFile";

    public static readonly IxvaroFieldId OcrAccuracy =
        "IxvaroExportDocument.OcrAccuracy";

    public static readonly IxvaroFieldId Organization =
        "IxvaroExportDocument.Organization";

    public static readonly IxvaroFieldId OrigExt =
        "IxvaroExportDocument.OrigExt";

    /// <summary>
    /// The string contains an underscore, "Placeholder_Name", that the member name drops.
    /// </summary>
    public static readonly IxvaroFieldId PlaceholderName =
        "IxvaroExportDocument.Placeholder_Name";

    public static readonly IxvaroFieldId PreviousErrorMessage =
        "IxvaroExportDocument.PrevErrMsg";

    public static readonly IxvaroFieldId PrintJobName =
        "IxvaroExportDocument.PrintJobName";

    public static readonly IxvaroFieldId ReadReceipt =
        "IxvaroExportDocument.ReadReceipt";

    public static readonly IxvaroFieldId Revision =
        "IxvaroExportDocument.Revision";

    public static readonly IxvaroFieldId Sensitivity =
        "IxvaroExportDocument.Sensitivity";

    public static readonly IxvaroFieldId Sha1Hash =
        "IxvaroExportDocument.Sha1Hash";

    public static readonly IxvaroFieldId SourceApp =
        "IxvaroExportDocument.SourceApp";

    public static readonly IxvaroFieldId SourceFile =
        "IxvaroExportDocument.SourceFile";

    public static readonly IxvaroFieldId Subject =
        "IxvaroExportDocument.Subject";

    public static readonly IxvaroFieldId SuspectExt =
        "IxvaroExportDocument.SuspectExt";

    /// <summary>
    /// Ends in upper-case "OLE" while the member is SuspectOle.
    /// </summary>
    public static readonly IxvaroFieldId SuspectOle =
        "IxvaroExportDocument.SuspectOLE";

    public static readonly IxvaroFieldId Template =
        "IxvaroExportDocument.Template";

    /// <summary>
    /// This has no "IxvaroExportDocument." prefix.
    /// </summary>
    public static readonly IxvaroFieldId Text =
        "Text";

    public static readonly IxvaroFieldId TextFilePath =
        "IxvaroExportDocument.TextFilePath";

    /// <summary>
    /// TextPStatus and TextXStatus differ only in the letter before Status.
    /// </summary>
    public static readonly IxvaroFieldId TextPStatus =
        "IxvaroExportDocument.TextPStatus";

    public static readonly IxvaroFieldId TextXStatus =
        "IxvaroExportDocument.TextXStatus";

    public static readonly IxvaroFieldId ThreadId =
        "IxvaroExportDocument.ThreadID";

    public static readonly IxvaroFieldId TiffStatus =
        "IxvaroExportDocument.TiffStatus";

    public static readonly IxvaroFieldId TimeAccessed =
        "IxvaroExportDocument.TimeAccessed";

    public static readonly IxvaroFieldId TimeAppointmentEnd =
        "IxvaroExportDocument.TimeAppEnd";

    public static readonly IxvaroFieldId TimeAppointmentStart =
        "IxvaroExportDocument.TimeAppStart";

    public static readonly IxvaroFieldId TimeCreated =
        "IxvaroExportDocument.TimeCreated";

    public static readonly IxvaroFieldId TimeLastModified =
        "IxvaroExportDocument.TimeLastMod";

    public static readonly IxvaroFieldId TimeLastPrinted =
        "IxvaroExportDocument.TimeLastPrnt";

    public static readonly IxvaroFieldId TimeReceived =
        "IxvaroExportDocument.TimeRcvd";

    public static readonly IxvaroFieldId TimeSent =
        "IxvaroExportDocument.TimeSent";

    public static readonly IxvaroFieldId Title =
        "IxvaroExportDocument.Title";

    public static readonly IxvaroFieldId To =
        "IxvaroExportDocument.To";

    /// <summary>
    /// Unread is the last prefixed identifier in the class; every identifier after it is a bare
    /// name.
    /// </summary>
    public static readonly IxvaroFieldId Unread =
        "IxvaroExportDocument.Unread";

    /// <summary>
    /// These identifiers and the next three have no "IxvaroExportDocument." prefix, so a prefix-based
    /// lookup will not find them.
    /// </summary>
    public static readonly IxvaroFieldId ImageFilePaths =
        "ImageFilePaths";

    public static readonly IxvaroFieldId ImageFileSizes =
        "ImageFileSizes";

    public static readonly IxvaroFieldId LogicalDirectory =
        "LogicalDirectory";

    /// <summary>
    /// NativeFilePath is bare, unlike NativeFile, which carries the prefix.
    /// </summary>
    public static readonly IxvaroFieldId NativeFilePath =
        "NativeFilePath";

    /// <summary>
    /// The bare "ParentDocID" is distinct from ParentId, which is "IxvaroExportDocument.ParentID".
    /// </summary>
    public static readonly IxvaroFieldId ParentDocId =
        "ParentDocID";
}
