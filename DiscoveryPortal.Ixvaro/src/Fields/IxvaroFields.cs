/*
 * Builds a fixed set of metadata field descriptors, each pairing an identifier from IxvaroFieldIds
 * with a name string and a FieldType from the Domain.Fields namespace imported here. Every public
 * static property gets its value from one call to the private Create helper, which allocates a new
 * IxvaroField and fills in its three settable members. No state is shared beyond these instances,
 * and no call order is needed. The initializers read no other property of this class, so the order
 * in which they appear does not change any result.
 */
using DiscoveryPortal.Domain.Fields;

namespace DiscoveryPortal.Ixvaro.Fields;

/// <summary>
/// Catalogue of the fixed metadata fields. Each property is initialised once, when the type is
/// first used, and then returns that same IxvaroField instance on every read. IxvaroField's Id, Name and
/// Type can be set through an object initializer, so a caller that changes a returned field changes
/// it for every other user of this catalogue. Build a new IxvaroField instead of editing one of these.
/// </summary>
public class IxvaroFields {
    /// <summary>
    /// Create is the only factory the properties below use. It returns a fresh object on each call,
    /// so every property owns a separate instance even when two of them share a FieldType. The
    /// arguments are stored as given, with no check, so a null name or a repeated id would be kept
    /// unchanged.
    /// </summary>
    private static IxvaroField Create(IxvaroFieldId id, string name, FieldType type = FieldType.String) {
        // Only Id, Name and Type are assigned here. Any other member of IxvaroField keeps whatever
        // value its constructor gives it.
        return new IxvaroField {
            Id = id,
            Name = name,
            Type = type
        };
    }
    
    public static IxvaroField Accessed { get; } = Create(IxvaroFieldIds.Accessed, "@Accessed", FieldType.String);
    public static IxvaroField AppointmentEnd { get; } = Create(IxvaroFieldIds.AppointmentEnd, "@ApptEnd", FieldType.String);
    public static IxvaroField AppointmentStart { get; } = Create(IxvaroFieldIds.AppointmentStart, "@ApptStart", FieldType.String);
    public static IxvaroField Created { get; } = Create(IxvaroFieldIds.Created, "@Created", FieldType.String);
    public static IxvaroField LastModified { get; } = Create(IxvaroFieldIds.LastModified, "@LastMod", FieldType.String);
    public static IxvaroField LastPrinted { get; } = Create(IxvaroFieldIds.LastPrinted, "@LastPrint", FieldType.String);
    public static IxvaroField Received { get; } = Create(IxvaroFieldIds.Received, "@Received", FieldType.String);
    public static IxvaroField Sent { get; } = Create(IxvaroFieldIds.Sent, "@Sent", FieldType.String);
    /// <summary>
    /// Names with a leading underscore use mixed types: DocCat and DupId are Numeric, DupMethod and
    /// FtIndex are YesNo, and Guid is the only String in this group.
    /// </summary>
    public static IxvaroField DocCat { get; } = Create(IxvaroFieldIds.DocCat, "_DocCat", FieldType.Numeric);
    public static IxvaroField DupId { get; } = Create(IxvaroFieldIds.DupId, "_DupID", FieldType.Numeric);
    public static IxvaroField DupMethod { get; } = Create(IxvaroFieldIds.DupMethod, "_DupMethod", FieldType.YesNo);
    public static IxvaroField FtIndex { get; } = Create(IxvaroFieldIds.FtIndex, "_FTIndex", FieldType.YesNo);
    /// <summary>
    /// Inside this class the simple name Guid binds to this property, so any code added here that
    /// needs System.Guid must write the namespace out in full.
    /// </summary>
    public static IxvaroField Guid { get; } = Create(IxvaroFieldIds.Guid, "_GUID", FieldType.String);
    /// <summary>
    /// The seven _PS_ entries, PsArcX through PsOleX, are all typed YesNo, and each of their names
    /// ends in X.
    /// </summary>
    public static IxvaroField PsArcX { get; } = Create(IxvaroFieldIds.PsArcX, "_PS_ARCX", FieldType.YesNo);
    public static IxvaroField PsAttX { get; } = Create(IxvaroFieldIds.PsAttX, "_PS_ATTX", FieldType.YesNo);
    public static IxvaroField PsDigestX { get; } = Create(IxvaroFieldIds.PsDigestX, "_PS_DIGESTX", FieldType.YesNo);
    public static IxvaroField PsEmbedX { get; } = Create(IxvaroFieldIds.PsEmbedX, "_PS_EMBEDX", FieldType.YesNo);
    public static IxvaroField PsMdX { get; } = Create(IxvaroFieldIds.PsMdX, "_PS_MDX", FieldType.YesNo);
    public static IxvaroField PsNativeX { get; } = Create(IxvaroFieldIds.PsNativeX, "_PS_NATIVEX", FieldType.YesNo);
    public static IxvaroField PsOleX { get; } = Create(IxvaroFieldIds.PsOleX, "_PS_OLEX", FieldType.YesNo);
    /// <summary>
    /// The names in this group include the angle brackets as part of the string, and some include
    /// other symbols as well, such as the '#' in "&lt;BegDoc#&gt;" and "&lt;EndDoc#&gt;". Anything
    /// matching on these names has to use the full text, brackets included.
    /// </summary>
    public static IxvaroField Attachmt { get; } = Create(IxvaroFieldIds.Attachmt, "<Attachmt>", FieldType.String);
    public static IxvaroField AttachmentRange { get; } = Create(IxvaroFieldIds.AttachmentRange, "<AttRange>", FieldType.String);
    public static IxvaroField BatesRange { get; } = Create(IxvaroFieldIds.BatesRange, "<Batesrng>", FieldType.String);
    /// <summary>
    /// The Beg/End pairs for attachments and document numbers are Decimal. AttachmentRange,
    /// BatesRange and FolderRange, by contrast, are String, so range entries carry text, not a
    /// number.
    /// </summary>
    public static IxvaroField BegAttach { get; } = Create(IxvaroFieldIds.BegAttach, "<BegAttach>", FieldType.Decimal);
    public static IxvaroField BegDocNum { get; } = Create(IxvaroFieldIds.BegDocNum, "<BegDoc#>", FieldType.Decimal);
    public static IxvaroField Custodian { get; } = Create(IxvaroFieldIds.Custodian, "<Custodian>", FieldType.String);
    public static IxvaroField EdFolder { get; } = Create(IxvaroFieldIds.EdFolder, "<EDFolder>", FieldType.String);
    public static IxvaroField EdSession { get; } = Create(IxvaroFieldIds.EdSession, "<EDSession>", FieldType.String);
    public static IxvaroField EdSource { get; } = Create(IxvaroFieldIds.EdSource, "<EDSource>", FieldType.String);
    public static IxvaroField EndAttach { get; } = Create(IxvaroFieldIds.EndAttach, "<EndAttach>", FieldType.Decimal);
    public static IxvaroField EndDocNum { get; } = Create(IxvaroFieldIds.EndDocNum, "<EndDoc#>", FieldType.Decimal);
    public static IxvaroField FolderPath { get; } = Create(IxvaroFieldIds.FolderPath, "<FolderPath>", FieldType.String);
    public static IxvaroField FolderRange { get; } = Create(IxvaroFieldIds.FolderRange, "<FolderRng>", FieldType.String);
    /// <summary>
    /// IxvaroFields.Id is a static property, while IxvaroField also has an instance member Id. As a
    /// result, IxvaroFields.Id.Id yields the identifier IxvaroFieldIds.Id, and IxvaroFields.Id.Name
    /// yields "&lt;ID&gt;".
    /// </summary>
    public static IxvaroField Id { get; } = Create(IxvaroFieldIds.Id, "<ID>", FieldType.Numeric);
    public static IxvaroField ImportSet { get; } = Create(IxvaroFieldIds.ImportSet, "<ImportSet>", FieldType.String);
    public static IxvaroField MailStore { get; } = Create(IxvaroFieldIds.MailStore, "<MailStore>", FieldType.String);
    public static IxvaroField NumAttach { get; } = Create(IxvaroFieldIds.NumAttach, "<NumAttach>", FieldType.Numeric);
    /// <summary>
    /// ParentId is typed String even though Id above is Numeric. ParentDocId near the end of the
    /// class is also String.
    /// </summary>
    public static IxvaroField ParentId { get; } = Create(IxvaroFieldIds.ParentId, "<ParentID>", FieldType.String);
    public static IxvaroField PageCount { get; } = Create(IxvaroFieldIds.PageCount, "<PgCount>", FieldType.Numeric);
    public static IxvaroField RecordType { get; } = Create(IxvaroFieldIds.RecordType, "<RecordType>", FieldType.String);
    public static IxvaroField TimeZoneProc { get; } = Create(IxvaroFieldIds.TimeZoneProc, "<TimeZoneProc>", FieldType.String);
    /// <summary>
    /// From here on, names carry no prefix and mostly match the property names. Where they differ,
    /// the string is the shorter form; for example, MessageClass holds "MsgClass" and
    /// DeliveryReceipt holds "DelivReceipt".
    /// </summary>
    public static IxvaroField ApplicationName { get; } = Create(IxvaroFieldIds.ApplicationName, "ApplicationName", FieldType.String);
    /// <summary>
    /// Attach, To, Cc and Bcc are MultiLineText, whereas From is a plain String.
    /// </summary>
    public static IxvaroField Attach { get; } = Create(IxvaroFieldIds.Attach, "Attach", FieldType.MultiLineText);
    public static IxvaroField Author { get; } = Create(IxvaroFieldIds.Author, "Author", FieldType.String);
    public static IxvaroField BatchStation { get; } = Create(IxvaroFieldIds.BatchStation, "BatchStation", FieldType.String);
    public static IxvaroField Bcc { get; } = Create(IxvaroFieldIds.Bcc, "BCC", FieldType.MultiLineText);
    public static IxvaroField BookmarkName { get; } = Create(IxvaroFieldIds.BookmarkName, "BookmarkName", FieldType.String);
    public static IxvaroField Categories { get; } = Create(IxvaroFieldIds.Categories, "Categories", FieldType.MultiLineText);
    public static IxvaroField Cc { get; } = Create(IxvaroFieldIds.Cc, "CC", FieldType.MultiLineText);
    public static IxvaroField Comments { get; } = Create(IxvaroFieldIds.Comments, "Comments", FieldType.MultiLineText);
    public static IxvaroField Conversation { get; } = Create(IxvaroFieldIds.Conversation, "Conversation", FieldType.MultiLineText);
    public static IxvaroField ConversationIndex { get; } = Create(IxvaroFieldIds.ConversationIndex, "ConversationIndex", FieldType.MultiLineText);
    /// <summary>
    /// These eight entries, DateAccessed through DateSent, are the only ones in the class typed
    /// Date. Their names shorten words the same way the Time entries further down do, for example
    /// "DateRcvd" and "TimeRcvd".
    /// </summary>
    public static IxvaroField DateAccessed { get; } = Create(IxvaroFieldIds.DateAccessed, "DateAccessed", FieldType.Date);
    public static IxvaroField DateAppointmentEnd { get; } = Create(IxvaroFieldIds.DateAppointmentEnd, "DateAppEnd", FieldType.Date);
    public static IxvaroField DateAppointmentStart { get; } = Create(IxvaroFieldIds.DateAppointmentStart, "DateAppStart", FieldType.Date);
    public static IxvaroField DateCreated { get; } = Create(IxvaroFieldIds.DateCreated, "DateCreated", FieldType.Date);
    public static IxvaroField DateLastModified { get; } = Create(IxvaroFieldIds.DateLastModified, "DateLastMod", FieldType.Date);
    public static IxvaroField DateLastPrinted { get; } = Create(IxvaroFieldIds.DateLastPrinted, "DateLastPrnt", FieldType.Date);
    public static IxvaroField DateReceived { get; } = Create(IxvaroFieldIds.DateReceived, "DateRcvd", FieldType.Date);
    public static IxvaroField DateSent { get; } = Create(IxvaroFieldIds.DateSent, "DateSent", FieldType.Date);
    /// <summary>
    /// Only six entries in the class use YesNo outside the underscore groups: DeliveryReceipt,
    /// FileAccuracy and ReadReceipt. The other three are DupMethod, FtIndex and the _PS_ set higher
    /// up.
    /// </summary>
    public static IxvaroField DeliveryReceipt { get; } = Create(IxvaroFieldIds.DeliveryReceipt, "DelivReceipt", FieldType.YesNo);
    public static IxvaroField DocExtension { get; } = Create(IxvaroFieldIds.DocExtension, "DocExt", FieldType.String);
    public static IxvaroField DocId { get; } = Create(IxvaroFieldIds.DocId, "DocID", FieldType.String);
    public static IxvaroField DupCustodianNames { get; } = Create(IxvaroFieldIds.DupCustodianNames, "DupCustNames", FieldType.MultiLineText);
    public static IxvaroField DupCustodianPaths { get; } = Create(IxvaroFieldIds.DupCustodianPaths, "DupCustPaths", FieldType.MultiLineText);
    public static IxvaroField DupParentName { get; } = Create(IxvaroFieldIds.DupParentName, "DupParentName", FieldType.String);
    public static IxvaroField DupParentPath { get; } = Create(IxvaroFieldIds.DupParentPath, "DupParentPath", FieldType.String);
    public static IxvaroField DupStatus { get; } = Create(IxvaroFieldIds.DupStatus, "DupStatus", FieldType.String);
    /// <summary>
    /// EdaId holds "EdaID" while EdPages holds "EDPages". Capitalisation inside the names is not
    /// uniform, so each string must be used exactly as written.
    /// </summary>
    public static IxvaroField EdaId { get; } = Create(IxvaroFieldIds.EdaId, "EdaID", FieldType.Numeric);
    public static IxvaroField EdPages { get; } = Create(IxvaroFieldIds.EdPages, "EDPages", FieldType.Numeric);
    public static IxvaroField EmailClient { get; } = Create(IxvaroFieldIds.EmailClient, "EMailClient", FieldType.String);
    /// <summary>
    /// EmailSubject holds "EMail_Subject" and is MultiLineText. Subject further down holds
    /// "Subject" and is String, so the two are separate fields with different types.
    /// </summary>
    public static IxvaroField EmailSubject { get; } = Create(IxvaroFieldIds.EmailSubject, "EMail_Subject", FieldType.MultiLineText);
    public static IxvaroField EntryId { get; } = Create(IxvaroFieldIds.EntryId, "EntryID", FieldType.MultiLineText);
    public static IxvaroField ErrorMessage { get; } = Create(IxvaroFieldIds.ErrorMessage, "ErrorMsg", FieldType.MultiLineText);
    public static IxvaroField FileAccuracy { get; } = Create(IxvaroFieldIds.FileAccuracy, "FileAccuracy", FieldType.YesNo);
    public static IxvaroField FileDescription { get; } = Create(IxvaroFieldIds.FileDescription, "FileDescription", FieldType.String);
    public static IxvaroField FileName { get; } = Create(IxvaroFieldIds.FileName, "FileName", FieldType.String);
    /// <summary>
    /// FileSize is the only entry typed FieldType.FileSize, and its name is spelled "Filesize",
    /// with a lowercase s, unlike the property name.
    /// </summary>
    public static IxvaroField FileSize { get; } = Create(IxvaroFieldIds.FileSize, "Filesize", FieldType.FileSize);
    /// <summary>
    /// FileType is Numeric, although the neighbouring FileName and FileDescription are String.
    /// </summary>
    public static IxvaroField FileType { get; } = Create(IxvaroFieldIds.FileType, "FileType", FieldType.Numeric);
    public static IxvaroField From { get; } = Create(IxvaroFieldIds.From, "From", FieldType.String);
    /// <summary>
    /// All five Has entries, HasAnnotations through HasRedaction, are typed String, not YesNo.
    /// </summary>
    public static IxvaroField HasAnnotations { get; } = Create(IxvaroFieldIds.HasAnnotations, "HasAnnotations", FieldType.String);
    public static IxvaroField HasBookmarks { get; } = Create(IxvaroFieldIds.HasBookmarks, "HasBookmarks", FieldType.String);
    public static IxvaroField HasExtProps { get; } = Create(IxvaroFieldIds.HasExtProps, "HasExtProps", FieldType.String);
    public static IxvaroField HasPageLimit { get; } = Create(IxvaroFieldIds.HasPageLimit, "HasPageLimit", FieldType.String);
    public static IxvaroField HasRedaction { get; } = Create(IxvaroFieldIds.HasRedaction, "HasRedaction", FieldType.String);
    public static IxvaroField Headers { get; } = Create(IxvaroFieldIds.Headers, "Headers", FieldType.MultiLineText);
    /// <summary>
    /// HiddenText is the only entry typed FieldType.Text. The Text property further down is a
    /// String entry, so the similar names do not mean the same type.
    /// </summary>
    public static IxvaroField HiddenText { get; } = Create(IxvaroFieldIds.HiddenText, "HiddenText", FieldType.Text);
    public static IxvaroField Importance { get; } = Create(IxvaroFieldIds.Importance, "Importance", FieldType.String);
    public static IxvaroField ImportStation { get; } = Create(IxvaroFieldIds.ImportStation, "ImportStation", FieldType.String);
    public static IxvaroField InReplyToId { get; } = Create(IxvaroFieldIds.InReplyToId, "InReplyToID", FieldType.MultiLineText);
    public static IxvaroField IntMsgId { get; } = Create(IxvaroFieldIds.IntMsgId, "IntMsgID", FieldType.MultiLineText);
    public static IxvaroField Keywords { get; } = Create(IxvaroFieldIds.Keywords, "Keywords", FieldType.MultiLineText);
    public static IxvaroField Language { get; } = Create(IxvaroFieldIds.Language, "Language", FieldType.MultiLineText);
    public static IxvaroField LastAuthor { get; } = Create(IxvaroFieldIds.LastAuthor, "LastAuthor", FieldType.String);
    /// <summary>
    /// Md5Hash holds "MD5Hash" while Sha1Hash holds "Sha1Hash". The capitalisation differs between
    /// the two hash names, and both are String.
    /// </summary>
    public static IxvaroField Md5Hash { get; } = Create(IxvaroFieldIds.Md5Hash, "MD5Hash", FieldType.String);
    public static IxvaroField MessageClass { get; } = Create(IxvaroFieldIds.MessageClass, "MsgClass", FieldType.String);
    public static IxvaroField NativeFile { get; } = Create(IxvaroFieldIds.NativeFile, "NativeFile", FieldType.MultiLineText);
    /// <summary>
    /// OcrAccuracy is Numeric, whereas FileAccuracy above is YesNo.
    /// </summary>
    public static IxvaroField OcrAccuracy { get; } = Create(IxvaroFieldIds.OcrAccuracy, "OcrAccuracy", FieldType.Numeric);
    public static IxvaroField Organization { get; } = Create(IxvaroFieldIds.Organization, "Organization", FieldType.MultiLineText);
    public static IxvaroField OrigExt { get; } = Create(IxvaroFieldIds.OrigExt, "OrigExt", FieldType.String);
    /// <summary>
    /// PlaceholderName and SourceApp are the only two entries typed FullText. PlaceholderName's
    /// string also contains an underscore, "Placeholder_Name", which its property name lacks.
    /// </summary>
    public static IxvaroField PlaceholderName { get; } = Create(IxvaroFieldIds.PlaceholderName, "Placeholder_Name", FieldType.FullText);
    public static IxvaroField PreviousErrorMessage { get; } = Create(IxvaroFieldIds.PreviousErrorMessage, "PrevErrMsg", FieldType.MultiLineText);
    public static IxvaroField PrintJobName { get; } = Create(IxvaroFieldIds.PrintJobName, "PrintJobName", FieldType.String);
    /// <summary>
    /// ReadReceipt is YesNo, matching DeliveryReceipt. Sensitivity and Revision, next to it, are
    /// String.
    /// </summary>
    public static IxvaroField ReadReceipt { get; } = Create(IxvaroFieldIds.ReadReceipt, "ReadReceipt", FieldType.YesNo);
    public static IxvaroField Revision { get; } = Create(IxvaroFieldIds.Revision, "Revision", FieldType.String);
    public static IxvaroField Sensitivity { get; } = Create(IxvaroFieldIds.Sensitivity, "Sensitivity", FieldType.String);
    public static IxvaroField Sha1Hash { get; } = Create(IxvaroFieldIds.Sha1Hash, "Sha1Hash", FieldType.String);
    public static IxvaroField SourceApp { get; } = Create(IxvaroFieldIds.SourceApp, "SourceApp", FieldType.FullText);
    public static IxvaroField SourceFile { get; } = Create(IxvaroFieldIds.SourceFile, "SourceFile", FieldType.MultiLineText);
    public static IxvaroField Subject { get; } = Create(IxvaroFieldIds.Subject, "Subject", FieldType.String);
    public static IxvaroField SuspectExt { get; } = Create(IxvaroFieldIds.SuspectExt, "SuspectExt", FieldType.String);
    public static IxvaroField SuspectOle { get; } = Create(IxvaroFieldIds.SuspectOle, "SuspectOLE", FieldType.String);
    public static IxvaroField Template { get; } = Create(IxvaroFieldIds.Template, "Template", FieldType.String);
    /// <summary>
    /// The Text property shadows nothing that this class needs, because FieldType.Text is always
    /// reached through its enum name.
    /// </summary>
    public static IxvaroField Text { get; } = Create(IxvaroFieldIds.Text, "Text", FieldType.String);
    public static IxvaroField TextFilePath { get; } = Create(IxvaroFieldIds.TextFilePath, "TextFilePath", FieldType.MultiLineText);
    public static IxvaroField TextPStatus { get; } = Create(IxvaroFieldIds.TextPStatus, "TextPStatus", FieldType.String);
    public static IxvaroField TextXStatus { get; } = Create(IxvaroFieldIds.TextXStatus, "TextXStatus", FieldType.String);
    /// <summary>
    /// ThreadId is Decimal. Apart from the four Beg/End entries in the angle-bracket group, it is
    /// the only Decimal in the class.
    /// </summary>
    public static IxvaroField ThreadId { get; } = Create(IxvaroFieldIds.ThreadId, "ThreadID", FieldType.Decimal);
    public static IxvaroField TiffStatus { get; } = Create(IxvaroFieldIds.TiffStatus, "TiffStatus", FieldType.String);
    /// <summary>
    /// The eight Time entries are String and use the same shortened forms as their Date partners;
    /// for example, TimeLastPrinted holds "TimeLastPrnt".
    /// </summary>
    public static IxvaroField TimeAccessed { get; } = Create(IxvaroFieldIds.TimeAccessed, "TimeAccessed", FieldType.String);
    public static IxvaroField TimeAppointmentEnd { get; } = Create(IxvaroFieldIds.TimeAppointmentEnd, "TimeAppEnd", FieldType.String);
    public static IxvaroField TimeAppointmentStart { get; } = Create(IxvaroFieldIds.TimeAppointmentStart, "TimeAppStart", FieldType.String);
    public static IxvaroField TimeCreated { get; } = Create(IxvaroFieldIds.TimeCreated, "TimeCreated", FieldType.String);
    public static IxvaroField TimeLastModified { get; } = Create(IxvaroFieldIds.TimeLastModified, "TimeLastMod", FieldType.String);
    public static IxvaroField TimeLastPrinted { get; } = Create(IxvaroFieldIds.TimeLastPrinted, "TimeLastPrnt", FieldType.String);
    public static IxvaroField TimeReceived { get; } = Create(IxvaroFieldIds.TimeReceived, "TimeRcvd", FieldType.String);
    public static IxvaroField TimeSent { get; } = Create(IxvaroFieldIds.TimeSent, "TimeSent", FieldType.String);
    public static IxvaroField Title { get; } = Create(IxvaroFieldIds.Title, "Title", FieldType.String);
    /// <summary>
    /// To is MultiLineText, like Cc and Bcc, while Title and Unread around it are String.
    /// </summary>
    public static IxvaroField To { get; } = Create(IxvaroFieldIds.To, "To", FieldType.MultiLineText);
    public static IxvaroField Unread { get; } = Create(IxvaroFieldIds.Unread, "Unread", FieldType.String);
    /// <summary>
    /// LogicalDirectory, NativeFilePath and ParentDocId are String, with names that match their
    /// property names exactly.
    /// </summary>
    public static IxvaroField LogicalDirectory { get; } = Create(IxvaroFieldIds.LogicalDirectory, "LogicalDirectory", FieldType.String);
    public static IxvaroField NativeFilePath { get; } = Create(IxvaroFieldIds.NativeFilePath, "NativeFilePath", FieldType.String);
    public static IxvaroField ParentDocId { get; } = Create(IxvaroFieldIds.ParentDocId, "ParentDocID", FieldType.String);
    /// <summary>
    /// ImageFilePaths and ImageFileSizes are MultiLineText, whereas the single-path NativeFilePath
    /// above is String.
    /// </summary>
    public static IxvaroField ImageFilePaths { get; } = Create(IxvaroFieldIds.ImageFilePaths, "ImageFilePaths", FieldType.MultiLineText);
    public static IxvaroField ImageFileSizes { get; } = Create(IxvaroFieldIds.ImageFileSizes, "ImageFileSizes", FieldType.MultiLineText);
}
