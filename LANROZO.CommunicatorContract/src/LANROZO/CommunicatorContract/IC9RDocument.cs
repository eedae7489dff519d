/*
 * Describes one document record handed to an importer's PushDocument. It carries identity, hashes,
 * file and text locations, office metadata, encryption details and email fields, plus optional
 * links to a parent and a family document.
 */
using System;
using System.Collections.Generic;

namespace LANROZO.CommunicatorContract
{
    public interface IC9RDocument
    {
        Guid DocGUID { get; set; }
        string DocumentNumber { get; set; }
        string ApplicationName { get; set; }
        /// <summary>
        /// The category and type fields are plain integer codes, not enums.
        /// </summary>
        int FileCategory { get; set; }
        int FileType { get; set; }
        string FileTypeDescription { get; set; }
        bool IsEmail { get; set; }
        int OfficeCategory { get; set; }
        string ContainerPath { get; set; }
        string CustodianName { get; set; }
        List<string> Languages { get; set; }
        /// <summary>
        /// Both hashes are kept as strings.
        /// </summary>
        string MD5Hash { get; set; }
        string Sha1Hash { get; set; }
        string FolderPath { get; set; }
        string SourceFile { get; set; }
        string DocOriginalFileName { get; set; }
        string NativeFileName { get; set; }
        string NativeFilePath { get; set; }
        string TextFileName { get; set; }
        string TextFilePath { get; set; }
        /// <summary>
        /// TextFileSize is a long, so text files larger than two gigabytes still fit.
        /// </summary>
        int TextSource { get; set; }
        long TextFileSize { get; set; }
        string Comments { get; set; }
        string DocAuthor { get; set; }
        /// <summary>
        /// Nullable, so an unknown date stays null instead of falling back to DateTime.MinValue.
        /// </summary>
        DateTime? DocCreated { get; set; }
        string DocExtension { get; set; }
        long DocFileSize { get; set; }
        string DocLastAuthor { get; set; }
        DateTime? DocLastModified { get; set; }
        DateTime? DocLastPrinted { get; set; }
        string DocSubject { get; set; }
        string DocTitle { get; set; }
        bool HasComments { get; set; }
        bool HasHiddenRowsCols { get; set; }
        bool HasHiddenSheets { get; set; }
        bool HasSpeakerNotes { get; set; }
        bool HasTrackedChanges { get; set; }
        string Organization { get; set; }
        int Revision { get; set; }
        /// <summary>
        /// Encrypted and Decrypted are separate flags, so either can be set without the other.
        /// </summary>
        bool Encrypted { get; set; }
        bool Decrypted { get; set; }
        string Password { get; set; }
        DateTime? EmailAppointmentEnd { get; set; }
        DateTime? EmailAppointmentStart { get; set; }
        string EmailBCC { get; set; }
        string EmailCC { get; set; }
        string EmailConversationIndex { get; set; }
        bool EmailDeliveryReceipt { get; set; }
        string EmailEntryID { get; set; }
        string EmailFrom { get; set; }
        string EmailHeaders { get; set; }
        /// <summary>
        /// Importance and sensitivity are integer codes.
        /// </summary>
        int EmailImportance { get; set; }
        string EmailInReplyToID { get; set; }
        string EmailIntMsgID { get; set; }
        bool EmailReadReceipt { get; set; }
        DateTime? EmailReceived { get; set; }
        int EmailSensitivity { get; set; }
        DateTime? EmailSent { get; set; }
        string EmailSubject { get; set; }
        string EmailTo { get; set; }

        /// <summary>
        /// Unlike DocGUID, these links are nullable and can be left empty.
        /// </summary>
        Guid? ParentDocID { get; set; }

        Guid? FamilyDocID { get; set; }
    }
}
