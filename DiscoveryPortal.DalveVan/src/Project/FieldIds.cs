/*
 * Declares the fixed set of metadata field identifiers used by the project, one FieldId per
 * document property such as author, dates, e-mail headers, hashes, file paths and extracted text.
 * Each identifier is built once, when the class is first used, from its own property name, so the
 * text inside each FieldId matches the C# name exactly. Fields pairs every one of these
 * identifiers with the CLR type its values carry. This class only supplies the keys.
 */
#nullable enable

using VELMELIA.Communicator;
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.DalveVan.Project;

/// <summary>
/// Property names double as identifier strings through nameof, so renaming a property here renames
/// the field itself, and any stored data or mapping keyed by the old name would no longer match.
/// </summary>
public static class FieldIds
{
    /// <summary>
    /// Get-only auto-properties with initializers are evaluated once during static initialization,
    /// so each read returns the same FieldId instance rather than a new one.
    /// </summary>
    public static FieldId ApplicationName { get; } = Create(nameof(ApplicationName));
    public static FieldId Comments { get; } = Create(nameof(Comments));
    public static FieldId ContainerPath { get; } = Create(nameof(ContainerPath));
    public static FieldId CustodianName { get; } = Create(nameof(CustodianName));
    public static FieldId Decrypted { get; } = Create(nameof(Decrypted));
    public static FieldId DocAuthor { get; } = Create(nameof(DocAuthor));
    public static FieldId DocCreated { get; } = Create(nameof(DocCreated));
    public static FieldId DocExtension { get; } = Create(nameof(DocExtension));
    public static FieldId DocFileSize { get; } = Create(nameof(DocFileSize));
    public static FieldId DocGUID { get; } = Create(nameof(DocGUID));
    public static FieldId DocLastAuthor { get; } = Create(nameof(DocLastAuthor));
    public static FieldId DocLastModified { get; } = Create(nameof(DocLastModified));
    public static FieldId DocLastPrinted { get; } = Create(nameof(DocLastPrinted));
    public static FieldId DocOriginalFileName { get; } = Create(nameof(DocOriginalFileName));
    public static FieldId DocSubject { get; } = Create(nameof(DocSubject));
    public static FieldId DocTitle { get; } = Create(nameof(DocTitle));
    public static FieldId DocumentNumber { get; } = Create(nameof(DocumentNumber));
    public static FieldId EmailAppointmentEnd { get; } = Create(nameof(EmailAppointmentEnd));
    public static FieldId EmailAppointmentStart { get; } = Create(nameof(EmailAppointmentStart));
    public static FieldId EmailBCC { get; } = Create(nameof(EmailBCC));
    public static FieldId EmailCC { get; } = Create(nameof(EmailCC));
    public static FieldId EmailConversationIndex { get; } = Create(nameof(EmailConversationIndex));
    public static FieldId EmailDeliveryReceipt { get; } = Create(nameof(EmailDeliveryReceipt));
    public static FieldId EmailEntryID { get; } = Create(nameof(EmailEntryID));
    public static FieldId EmailFrom { get; } = Create(nameof(EmailFrom));
    public static FieldId EmailHeaders { get; } = Create(nameof(EmailHeaders));
    public static FieldId EmailImportance { get; } = Create(nameof(EmailImportance));
    public static FieldId EmailInReplyToID { get; } = Create(nameof(EmailInReplyToID));
    public static FieldId EmailIntMsgID { get; } = Create(nameof(EmailIntMsgID));
    public static FieldId EmailReadReceipt { get; } = Create(nameof(EmailReadReceipt));
    public static FieldId EmailReceived { get; } = Create(nameof(EmailReceived));
    public static FieldId EmailSensitivity { get; } = Create(nameof(EmailSensitivity));
    public static FieldId EmailSent { get; } = Create(nameof(EmailSent));
    public static FieldId EmailSubject { get; } = Create(nameof(EmailSubject));
    public static FieldId EmailTo { get; } = Create(nameof(EmailTo));
    public static FieldId Encrypted { get; } = Create(nameof(Encrypted));
    /// <summary>
    /// FamilyDocID and ParentDocID are typed as nullable Guids in Fields, whereas DocGUID is
    /// declared as a non-nullable Guid, so the parent and family links can hold null but the
    /// document's own GUID field cannot.
    /// </summary>
    public static FieldId FamilyDocID { get; } = Create(nameof(FamilyDocID));
    public static FieldId FileCategory { get; } = Create(nameof(FileCategory));
    public static FieldId FileType { get; } = Create(nameof(FileType));
    public static FieldId FileTypeDescription { get; } = Create(nameof(FileTypeDescription));
    public static FieldId FolderPath { get; } = Create(nameof(FolderPath));
    public static FieldId HasComments { get; } = Create(nameof(HasComments));
    public static FieldId HasHiddenRowsCols { get; } = Create(nameof(HasHiddenRowsCols));
    public static FieldId HasHiddenSheets { get; } = Create(nameof(HasHiddenSheets));
    public static FieldId HasSpeakerNotes { get; } = Create(nameof(HasSpeakerNotes));
    public static FieldId HasTrackedChanges { get; } = Create(nameof(HasTrackedChanges));
    public static FieldId IsEmail { get; } = Create(nameof(IsEmail));
    /// <summary>
    /// Languages and Tags are the only identifiers whose values are declared in Fields as
    /// collections of strings (IEnumerable&lt;string&gt;); every other field holds a single value.
    /// </summary>
    public static FieldId Languages { get; } = Create(nameof(Languages));
    public static FieldId MD5Hash { get; } = Create(nameof(MD5Hash));
    public static FieldId NativeFileName { get; } = Create(nameof(NativeFileName));
    public static FieldId NativeFilePath { get; } = Create(nameof(NativeFilePath));
    public static FieldId Organization { get; } = Create(nameof(Organization));
    public static FieldId ParentDocID { get; } = Create(nameof(ParentDocID));
    public static FieldId Password { get; } = Create(nameof(Password));
    public static FieldId Revision { get; } = Create(nameof(Revision));
    public static FieldId Sha1Hash { get; } = Create(nameof(Sha1Hash));
    public static FieldId SourceFile { get; } = Create(nameof(SourceFile));
    public static FieldId Tags { get; } = Create(nameof(Tags));
    /// <summary>
    /// Text carries the extracted document content as an ExtractedText value, while TextFileName,
    /// TextFilePath and TextFileSize describe a text file by name, path and size.
    /// </summary>
    public static FieldId Text { get; } = Create(nameof(Text));
    public static FieldId TextFileName { get; } = Create(nameof(TextFileName));
    public static FieldId TextFilePath { get; } = Create(nameof(TextFilePath));
    public static FieldId TextFileSize { get; } = Create(nameof(TextFileSize));
    /// <summary>
    /// Declared last, out of alphabetical order, and likewise the last entry in Fields.Definitions.
    /// </summary>
    public static FieldId NativeFileFullPath { get; } = Create(nameof(NativeFileFullPath));
    
    /// <summary>
    /// All identifiers go through this factory, which passes the name straight to the FieldId
    /// constructor with no prefix or change of case.
    /// </summary>
    static FieldId Create(string name) => new(name);
}
