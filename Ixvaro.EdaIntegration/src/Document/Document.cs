/*
 * Builds the document view of one inventory row by flattening an InventoryItem and its optional
 * content, e-document, email and appointment records into one object. All copying happens in a
 * single private step called from the full constructor; after that the object is a plain property
 * bag. Whether email metadata exists decides the document type, and the originator code, read as a
 * file category, decides the email-attachment and archive flags. Text is either held inline or
 * pointed to under the case home directory, never both.
 */
using EdaIntegrationContract.Document;
using EdaIntegrationContract.Filters;
using IXVARO.EdaData.Contents;
using IXVARO.EdaData.Emails;
using IXVARO.EdaData.Inventory;
using IXVARO.FileIdentification;
using System;
using System.Collections.Generic;
using System.IO;
using IXVARO.Dps;
using IXVARO.Eda;
using EdaIntegrationContract.Import;
using EdaIntegrationContract.Tagging;

namespace Ixvaro.EdaIntegration.Document
{
    internal class Document : IDocument
    {
        /// <summary>
        /// Leaves every property at its default; values come only from the other constructor or
        /// from callers using the setters.
        /// </summary>
        internal Document() { }

        /// <summary>
        /// inventoryItem is dereferenced unconditionally and must not be null; contentItem, edoc,
        /// email and appointment may each be null, and appointment is read only when email is
        /// present.
        /// </summary>
        internal Document(InventoryItem inventoryItem, ContentItem contentItem, EDocument edoc, Email email,
            EmailAppointment appointment, string caseHomeDir)
        {
            this.CopyDataFromInventoryItem(inventoryItem, contentItem, edoc, email, appointment, caseHomeDir);
        }

        public string CompositeName { get; set; }

        public long CompressedSize { get; set; }

        public string ContainerPath { get; set; }

        public ICustodian Custodian { get; set; }

        public DateTime? DateFilterLowerBound { get; set; }

        public DateTime? DateFilterUpperBound { get; set; }

        public bool Decrypted { get; set; }

        public string Directory { get; set; }

        public string DocExtension { get; set; }

        public DocumentType DocumentType { get; set; }

        public IEdocMetadata EDocMetadata { get; set; }

        public IEmailMetadata EmailMetadata { get; set; }

        public bool Encrypted { get; set; }

        public Guid FamilyParentId { get; set; }

        public string FileName { get; set; }

        public int FileType { get; set; }

        public string FileTypeDescription { get; set; }

        public string FileUri { get; set; }

        public bool HasAttachments { get; set; }

        public string Hash { get; set; }

        public Guid Id { get; set; }

        public DateTime? Imported { get; set; }

        public IImportSet ImportSet { get; set; }

        public int InventoryId { get; set; }

        public bool IsArchiveItem { get; set; }

        public bool IsAttachment { get; set; }

        public bool IsCompound { get; set; }

        public bool IsCompoundChild { get; set; }

        public DeduplicationStatus DedupeStatus { get; set; }

        public bool IsEmailAttachment { get; set; }

        public bool IsSuspectExtension { get; set; }

        public int Level { get; set; }

        public string MimeType { get; set; }

        public Guid ParentId { get; set; }

        public int ParentInventoryId { get; set; }

        public string Password { get; set; }

        public long Size { get; set; }

        public ISource Source { get; set; }

        public Guid SourceDocumentId { get; set; }

        public int SourceDocumentInventoryId { get; set; }

        public string SourceFile { get; set; }

        public IEnumerable<ITag> Tags { get; set; }

        public bool IsTextStoredOnDisk { get; set; }

        public string Text { get; set; }

        public string TextLocation { get; set; }

        public long TextSize { get; set; }

        /// <summary>
        /// These raw ids are copied from the inventory row; the public Custodian, Source,
        /// ImportSet, Tags, Directory, ParentId, FamilyParentId, SourceDocumentId and SourceFile
        /// are never set by this class.
        /// </summary>
        internal int CustodianId { get; set; }

        internal int DirectoryId { get; set; }

        internal int OriginatorId { get; set; }

        internal int SourceId { get; set; }

        /// <summary>
        /// Order matters: DocumentType is decided from EmailMetadata, so the email block must run
        /// before it, and the email-attachment checks need OriginatorId and Level, which are copied
        /// first.
        /// </summary>
        private void CopyDataFromInventoryItem(InventoryItem inventoryItem, ContentItem contentItem, EDocument edoc,
            Email email, EmailAppointment appointment, string caseHomeDir)
        {
            this.Id = inventoryItem.GUID;
            this.InventoryId = inventoryItem.Id;
            this.CustodianId = inventoryItem.CustodianId;
            this.SourceId = inventoryItem.SourceId;
            this.DirectoryId = inventoryItem.DirectoryId;
            this.OriginatorId = inventoryItem.Originator;
            this.CompositeName = inventoryItem.CompositeName;
            this.CompressedSize = inventoryItem.CompressedSize;
            this.ContainerPath = inventoryItem.GetContainerPath();
            this.DateFilterLowerBound = inventoryItem.DateFilterLowerBound;
            this.DateFilterUpperBound = inventoryItem.DateFilterUpperBound;
            this.Decrypted = inventoryItem.Decrypted;
            this.Encrypted = inventoryItem.Encrypted;
            this.FileName = inventoryItem.Filename;
            this.FileType = inventoryItem.FileType;
            this.FileTypeDescription = inventoryItem.FileTypeDesc;
            this.FileUri = inventoryItem.CompositeUri;
            this.DocExtension = inventoryItem.DocExt;
            // Nullable flags on the row become false when absent, as IsCompound and
            // IsCompoundChild do below.
            this.IsSuspectExtension = inventoryItem.IsSuspectExt.GetValueOrDefault();
            this.HasAttachments = inventoryItem.HasChildren;
            // Trim is called directly, so a null Hash on the row makes construction throw.
            this.Hash = inventoryItem.Hash.Trim();
            this.Imported = inventoryItem.Created;
            this.SourceDocumentInventoryId = inventoryItem.InventoryPid;
            // A row is an attachment when its family parent is another row: Id 42 with FamilyPid
            // 40 gives true, while FamilyPid 42 marks the family's top item.
            this.IsAttachment = inventoryItem.FamilyPid != inventoryItem.Id;
            this.IsCompound = inventoryItem.IsCompound.GetValueOrDefault();
            this.IsCompoundChild = inventoryItem.IsCompoundChild.GetValueOrDefault();
            // The stored number is cast straight to the enum with no range check, so an unknown
            // value passes through as an undefined DeduplicationStatus.
            this.DedupeStatus = (DeduplicationStatus)inventoryItem.DedupStatus;
            this.Level = inventoryItem.Lvl;
            this.MimeType = inventoryItem.MimeType;
            this.ParentInventoryId = inventoryItem.Pid;
            this.Password = inventoryItem.Password;
            this.Size = inventoryItem.Size;

            // With no content row, Text is empty rather than null and TextLocation stays null.
            if (contentItem == null)
            {
                this.Text = string.Empty;
                this.TextSize = 0;
            }
            else
            {
                // For disk storage Content is combined under the case home directory and Text
                // stays null; caseHomeDir "cases\c1" with Content "text\5.txt" gives
                // "cases\c1\text\5.txt", and a rooted Content is returned by Path.Combine
                // unchanged.
                if (contentItem.FileStorage)
                {
                    this.IsTextStoredOnDisk = true;
                    this.TextLocation = Path.Combine(caseHomeDir, contentItem.Content);
                    this.TextSize = contentItem.ContentSize;
                }
                else
                {
                    this.Text = contentItem.Content;
                    this.TextSize = contentItem.ContentSize;
                }
            }

            // Each trimmed e-document field must be non-null or Trim throws; flags read through
            // GetValueOrDefault fall back to false, and DateSource is cast to the contract enum by
            // numeric value.
            this.EDocMetadata = edoc != null
                ? new EdocMetadata
                {
                    Title = edoc.DocTitle.Trim(),
                    Subject = edoc.DocSubject.Trim(),
                    Categories = edoc.DocCategory.Trim(),
                    Comments = edoc.DocComments.Trim(),
                    Keywords = edoc.DocKeywords.Trim(),
                    HasComments = edoc.DocHasComments.GetValueOrDefault(),
                    HasTrackedChanges = edoc.DocHasTrackedChanges.GetValueOrDefault(),
                    HasHiddenRowsCols = edoc.DocHasHiddenRowsCols.GetValueOrDefault(),
                    HasHiddenSheets = edoc.DocHasHiddenSheets.GetValueOrDefault(),
                    HasHiddenSlides = edoc.DocHasHiddenSlides.GetValueOrDefault(),
                    HasHiddenText = edoc.DocHasHiddenText.GetValueOrDefault(),
                    HasSpeakerNotes = edoc.DocHasSpeakerNotes.GetValueOrDefault(),
                    Organization = edoc.DocOrganization.Trim(),
                    Application = edoc.DocApplicationName.Trim(),
                    Template = edoc.DocTemplate.Trim(),
                    Author = edoc.DocAuthor.Trim(),
                    LastAuthor = edoc.DocLastAuthor.Trim(),
                    Revision = edoc.DocRevision,
                    Created = edoc.DocCreated,
                    LastModified = edoc.DocLastMod,
                    DateSource = (EdaIntegrationContract.Document.DocDateSource)edoc.DateSource,
                    LastPrinted = edoc.DocLastPrint,
                    HasImages = edoc.DocHasImages
                }
                : null;

            // With no appointment the null-conditional chain yields null for every appointment
            // field, but with one its trimmed fields must be non-null; trimmed email fields must
            // be non-null too, while Attachments and the conversation fields are copied untrimmed.
            this.EmailMetadata = email != null
                ? new EmailMetadata
                {
                    AppointmentEnd = appointment?.AppointmentEnd,
                    AppointmentLocation = appointment?.Location.Trim(),
                    AppointmentOptional = appointment?.Optional.Trim(),
                    AppointmentOrganizer = appointment?.Organizer.Trim(),
                    AppointmentRequired = appointment?.Required.Trim(),
                    AppointmentStart = appointment?.AppointmentStart,
                    AppointmentType = appointment?.AppointmentType.Trim(),
                    Attachments = email.Attach,
                    BCC = email.BCC.Trim(),
                    CC = email.CC.Trim(),
                    CodePage = email.CodePage,
                    ConversationId = email.ConversationID,
                    ConversationIndex = email.ConversationIndex,
                    ConversationTopic = email.ConversationTopic,
                    DeliveryReceipt = email.DelivReceipt,
                    EmailClient = email.EmailClient.Trim(),
                    Subject = email.Subject.Trim(),
                    EntryId = email.EntryId.Trim(),
                    From = email.From.Trim(),
                    FromDomain = email.Domain.Trim(),
                    Headers = email.Headers.Trim(),
                    IconIndex = email.IconIndex,
                    Importance = email.Importance,
                    InReplyToId = email.InReplyToID.Trim(),
                    InternetMessageId = email.IntMsgId.Trim(),
                    MessageClass = email.MsgClass.Trim(),
                    ReadReceipt = email.ReadReceipt,
                    Received = email.Received,
                    Sensitivity = email.Sensitivity,
                    Sent = email.Sent,
                    To = email.To.Trim(),
                    UnRead = email.UnRead,
                    UnSent = email.UnSent
                }
                : null;

            // Any email row makes the document an Email even when an e-document row was also
            // supplied; otherwise it is an EDocument, including when neither was supplied.
            this.DocumentType = this.EmailMetadata != null ? DocumentType.Email : DocumentType.EDocument;

            if (this.DocumentType == DocumentType.Email)
            {
                // The cast cannot fail because only the EmailMetadata instance built above is ever
                // assigned here; the raw numbers stay and their text forms are added from
                // DpsEmail.
                var metadata = (EmailMetadata)this.EmailMetadata;
                metadata.ImportanceValue = DpsEmail.GetImportance(metadata.Importance, false);
                metadata.SensitivityValue = DpsEmail.GetSensitivity(metadata.Sensitivity, false);
            }

            // OriginatorId, not FileType, is read as a FileCategory to classify the item.
            var fileCategory = (FileCategory)this.OriginatorId;

            if (fileCategory.IsEmail())
            {
                this.IsEmailAttachment = true;
            }
            else if (fileCategory.IsMailStore() && this.Level > 1)
            {
                this.IsEmailAttachment = true;
            }
            else
            {
                this.IsEmailAttachment = false;
            }

            // Archive status is read from the same category and is set separately from the
            // email-attachment checks.
            this.IsArchiveItem = fileCategory.IsArchive();
        }
    }
}
