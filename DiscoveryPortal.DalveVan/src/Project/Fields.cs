/*
 * Publishes the schema for the project's document fields: a single read-only collection that binds
 * each identifier from FieldIds to the CLR type its values use. Nullable value types (DateTime?,
 * bool?, Guid?, int?) mark fields whose value can be null. Decrypted, Encrypted, IsEmail,
 * DocFileSize, TextFileSize, DocGUID, FileCategory and FileType are declared with non-nullable
 * types.
 */
#nullable enable

using System;
using System.Collections.Generic;
using VELMELIA.Communicator;
using Microsoft.Extensions.DependencyInjection;

namespace DiscoveryPortal.DalveVan.Project;

/// <summary>
/// Internal to the assembly, unlike FieldIds, so outside code can name fields but only this
/// assembly reads their type definitions.
/// </summary>
internal static class Fields
{
    /// <summary>
    /// Built once during static initialization, with exactly one FieldDefinition for each of the 63
    /// FieldIds properties. The entries follow FieldIds order, except that Tags and Text come after
    /// the TextFile entries. Exposed as IReadOnlyCollection, so callers get a count and enumeration
    /// but no Add or indexer through this type. Adding a field means adding both the FieldIds
    /// property and a matching entry here with its value type, for example typeof(DateTime?) for a
    /// date that can be null.
    /// </summary>
    public static readonly IReadOnlyCollection<FieldDefinition> Definitions = new List<FieldDefinition>
    {
        new(FieldIds.ApplicationName, typeof(string)),
        new(FieldIds.Comments, typeof(string)),
        new(FieldIds.ContainerPath, typeof(string)),
        new(FieldIds.CustodianName, typeof(string)),
        new(FieldIds.Decrypted, typeof(bool)),
        new(FieldIds.DocAuthor, typeof(string)),
        new(FieldIds.DocCreated, typeof(DateTime?)),
        new(FieldIds.DocExtension, typeof(string)),
        new(FieldIds.DocFileSize, typeof(long)),
        new(FieldIds.DocGUID, typeof(Guid)),
        new(FieldIds.DocLastAuthor, typeof(string)),
        new(FieldIds.DocLastModified, typeof(DateTime?)),
        new(FieldIds.DocLastPrinted, typeof(DateTime?)),
        new(FieldIds.DocOriginalFileName, typeof(string)),
        new(FieldIds.DocSubject, typeof(string)),
        new(FieldIds.DocTitle, typeof(string)),
        new(FieldIds.DocumentNumber, typeof(string)),
        new(FieldIds.EmailAppointmentEnd, typeof(DateTime?)),
        new(FieldIds.EmailAppointmentStart, typeof(DateTime?)),
        new(FieldIds.EmailBCC, typeof(string)),
        new(FieldIds.EmailCC, typeof(string)),
        new(FieldIds.EmailConversationIndex, typeof(string)),
        new(FieldIds.EmailDeliveryReceipt, typeof(bool?)),
        new(FieldIds.EmailEntryID, typeof(string)),
        new(FieldIds.EmailFrom, typeof(string)),
        new(FieldIds.EmailHeaders, typeof(string)),
        new(FieldIds.EmailImportance, typeof(string)),
        new(FieldIds.EmailInReplyToID, typeof(string)),
        new(FieldIds.EmailIntMsgID, typeof(string)),
        new(FieldIds.EmailReadReceipt, typeof(bool?)),
        new(FieldIds.EmailReceived, typeof(DateTime?)),
        new(FieldIds.EmailSensitivity, typeof(string)),
        new(FieldIds.EmailSent, typeof(DateTime?)),
        new(FieldIds.EmailSubject, typeof(string)),
        new(FieldIds.EmailTo, typeof(string)),
        new(FieldIds.Encrypted, typeof(bool)),
        new(FieldIds.FamilyDocID, typeof(Guid?)),
        new(FieldIds.FileCategory, typeof(int)),
        new(FieldIds.FileType, typeof(int)),
        new(FieldIds.FileTypeDescription, typeof(string)),
        new(FieldIds.FolderPath, typeof(string)),
        new(FieldIds.HasComments, typeof(bool?)),
        new(FieldIds.HasHiddenRowsCols, typeof(bool?)),
        new(FieldIds.HasHiddenSheets, typeof(bool?)),
        new(FieldIds.HasSpeakerNotes, typeof(bool?)),
        new(FieldIds.HasTrackedChanges, typeof(bool?)),
        new(FieldIds.IsEmail, typeof(bool)),
        new(FieldIds.Languages, typeof(IEnumerable<string>)),
        new(FieldIds.MD5Hash, typeof(string)),
        new(FieldIds.NativeFileName, typeof(string)),
        new(FieldIds.NativeFilePath, typeof(string)),
        new(FieldIds.Organization, typeof(string)),
        new(FieldIds.ParentDocID, typeof(Guid?)),
        new(FieldIds.Password, typeof(string)),
        new(FieldIds.Revision, typeof(int?)),
        new(FieldIds.Sha1Hash, typeof(string)),
        new(FieldIds.SourceFile, typeof(string)),
        new(FieldIds.TextFileName, typeof(string)),
        new(FieldIds.TextFilePath, typeof(string)),
        new(FieldIds.TextFileSize, typeof(long)),
        new(FieldIds.Tags, typeof(IEnumerable<string>)),
        new(FieldIds.Text, typeof(VELMELIA.Communicator.Fields.ExtractedText)),
        new(FieldIds.NativeFileFullPath, typeof(string))
    };
}
