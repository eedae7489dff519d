namespace EdaIntegrationContract.Document
{
    using System;
    using EmailThreading;
    using Filters;
    using Import;
    using Tagging;

    /// <summary>
    /// Indicates which source the document was pulled from for it's metadata value.
    /// </summary>
    public enum DocDateSource : byte
    {
        /// <summary>
        /// Stored as a byte. The explicit zero means "no source", so an unset value reads as None.
        /// Later members are numbered in order, so new ones must be appended.
        /// </summary>
        None = 0,
        FileSystem,
        Parent,
        MapiProperties,
        ArchiveEntry,
        Metadata
    }

    /// <summary>
    /// Indicates type of document.
    /// </summary>
    public enum DocumentType
    {
        /// <summary>
        /// Only two kinds exist: EDocument pairs with EDocMetadata and Email pairs with
        /// EmailMetadata. Callers should check this before reading either one.
        /// </summary>
        EDocument,
        Email
    }


    /// <summary>
    /// Metadata associated with attchments.
    /// </summary>
    public interface IAttachmentMetadata
    {
        /// <summary>
        /// Export numbers and names are separate collections. Nothing in the contract ties their
        /// order together, so do not match them by index.
        /// </summary>
        System.Collections.Generic.ICollection<string> AttachmentExportNumbers { get; }

        System.Collections.Generic.ICollection<string> AttachmentNames { get; }

        /// <summary>
        /// The export number of the parent item. It lets an attachment be linked back to its family
        /// in a load file.
        /// </summary>
        string AttachmentParentExportNumber { get; }

        string AttachmentRangeExportNumbers { get; }
    }

    /// <summary>
    /// Provides details related to an item in an inventory.
    /// </summary>
    public interface IDocument
    {
        string CompositeName { get; }

        /// <summary>
        /// Int64, like Size and TextSize, so large containers and archives do not overflow.
        /// </summary>
        Int64 CompressedSize { get; }

        string ContainerPath { get; }

        ICustodian Custodian { get; }

        /// <summary>
        /// The bounds of the date filter that applied to this document. Each is null when that side
        /// of the range is open or no filter applied.
        /// </summary>
        DateTime? DateFilterLowerBound { get; }

        DateTime? DateFilterUpperBound { get; }

        bool Decrypted { get; }

        string Directory { get; }

        string DocExtension { get; }

        DocumentType DocumentType { get; }

        IEdocMetadata EDocMetadata { get; }

        IEmailMetadata EmailMetadata { get; }

        bool Encrypted { get; }

        /// <summary>
        /// A Guid family key, while InventoryId is the int key. DocumentManager accepts lookups by
        /// either one.
        /// </summary>
        Guid FamilyParentId { get; }

        string FileName { get; }

        /// <summary>
        /// A numeric file type code. FileTypeDescription holds the readable text, and
        /// IsSuspectExtension compares the extension against that description.
        /// </summary>
        int FileType { get; }

        string FileTypeDescription { get; }

        string FileUri { get; }

        bool HasAttachments { get; }

        /// <summary>
        /// A string whose algorithm the contract does not fix. The case deduplication method (Md5
        /// or Sha1) decides what matching hashes mean.
        /// </summary>
        string Hash { get; }

        /// <summary>
        /// The Guid used by IDocumentManager.ById and by Delete(IEnumerable&lt;Guid&gt;).
        /// </summary>
        Guid Id { get; }

        DateTime? Imported { get; }

        IImportSet ImportSet { get; }

        /// <summary>
        /// The int key used by ByInventoryId, by the exception filters and by ExcludeItems.
        /// </summary>
        int InventoryId { get; }

        bool IsArchiveItem { get; }

        bool IsAttachment { get; }

        bool IsCompound { get; }

        bool IsCompoundChild { get; }

        DeduplicationStatus DedupeStatus { get; }

        bool IsEmailAttachment { get; }

        /// <summary>
        /// Indicates if the extension does not match the reported File Type Description.
        /// </summary>
        bool IsSuspectExtension { get; }

        /// <summary>
        /// Specifies if the text is stored as a file on disk.
        /// </summary>
        bool IsTextStoredOnDisk { get; }

        /// <summary>
        /// Nesting depth within the document family. It is an int with no range stated here.
        /// </summary>
        int Level { get; }

        string MimeType { get; }

        /// <summary>
        /// A Guid, while FamilyParentId is also a Guid. The two are separate values, so a direct
        /// parent and a family root are not assumed to match.
        /// </summary>
        Guid ParentId { get; }
        /// <summary>
        /// A password exposed through the document, for example for an item marked Decrypted. Avoid
        /// writing it to logs or exports.
        /// </summary>
        string Password { get; }
        /// <summary>
        /// Long, like TextSize. Compare it with CompressedSize rather than mixing the two.
        /// </summary>
        long Size { get; }

        ISource Source { get; }

        Guid SourceDocumentId { get; }

        string SourceFile { get; }

        string Text { get; }

        string TextLocation { get; }

        /// <summary>
        /// Size of the extracted text. IsTextStoredOnDisk and TextLocation say where that text
        /// lives.
        /// </summary>
        long TextSize { get; }
    }

    /// <summary>
    /// For documents in an inventory, allows access to document level details.
    /// </summary>
    public interface IDocumentManager
    {
        /// <summary>
        /// Returns information on a given document.
        /// </summary>
        /// <param name="id">The GUID for the EDA document.</param>
        /// <returns>An IDocument object.</returns>
        /// <exception cref="DocumentNotFoundException">Thrown if the document id cannot be found in the inventory.</exception>
        IDocument ById(Guid id);

        /// <summary>
        /// Returns information on a given document.
        /// </summary>
        /// <param name="documentIds">The GUID for the EDA document.</param>
        /// <returns>An IDocument object.</returns>
        /// <exception cref="DocumentNotFoundException">Thrown if the document id cannot be found in the inventory.</exception>
        System.Collections.Generic.IEnumerable<IDocument> ById(System.Collections.Generic.IEnumerable<Guid> documentIds);

        /// <summary>
        /// Returns information on a given document.
        /// </summary>
        /// <param name="inventoryId">The integer inventory ddentifier for the document.</param>
        /// <returns>An IDocument object.</returns>
        /// <exception cref="DocumentNotFoundException">Thrown if the document id cannot be found in the inventory.</exception>
        IDocument ByInventoryId(int inventoryId);

        /// <summary>
        /// Returns information on a given document.
        /// </summary>
        /// <param name="documentIds">The integer inventory ddentifier for the document.</param>
        /// <returns>An IDocument object.</returns>
        /// <exception cref="DocumentNotFoundException">Thrown if the document id cannot be found in the inventory.</exception>
        System.Collections.Generic.IEnumerable<IDocument> ByInventoryId(System.Collections.Generic.IEnumerable<int> documentIds);

        /// <summary>
        /// Irrevocably deletes documents from Explore.
        /// Only allowed in Turbo Import contexts.  Metrics are not updated resulting statistics will be inaccurate.
        /// </summary>
        /// <param name="inventoryIds">Identifiers for documents to delete from the case.</param>
        void Delete(System.Collections.Generic.IEnumerable<int> inventoryIds);

        /// <summary>
        /// <para>Irrevocably deletes documents from Explore.</para>
        /// Only allowed in Turbo Import contexts.  Metrics are not updated resulting statistics will be inaccurate.
        /// </summary>
        /// <param name="documentIds">Identifiers for documents to delete from the case.</param>
        void Delete(System.Collections.Generic.IEnumerable<Guid> documentIds);
    }

    /// <summary>
    /// Information related to the duplicate items.
    /// </summary>
    public interface IDupeMetadata
    {
        System.Collections.Generic.ICollection<string> DuplicateCustodianNames { get; }

        System.Collections.Generic.ICollection<string> DuplicateCustodianPaths { get; }

        string DuplicateParentExportNumber { get; }

        string DuplicateParentName { get; }

        string DuplicateParentPath { get; }
    }

    /// <summary>
    /// Document metadata for attachment and loose file documents.
    /// </summary>
    public interface IEdocMetadata
    {
        string Application { get; }

        string Author { get; }

        string Categories { get; }

        string Comments { get; }

        DateTime? Created { get; }

        DocDateSource DateSource { get; }

        bool HasComments { get; }

        bool HasHiddenRowsCols { get; }

        bool HasHiddenSheets { get; }

        bool HasHiddenSlides { get; }

        bool HasHiddenText { get; }

        bool HasImages { get; set; }

        bool HasSpeakerNotes { get; }

        bool HasTrackedChanges { get; }

        string Keywords { get; }

        string LastAuthor { get; }

        DateTime? LastModified { get; }

        DateTime? LastPrinted { get; }

        string Organization { get; }

        int Revision { get; }

        string Subject { get; }

        string Template { get; }

        string Title { get; }
    }

    /// <summary>
    /// Document metadata for a email.
    /// </summary>
    public interface IEmailMetadata
    {
        DateTime? AppointmentEnd { get; }

        string AppointmentLocation { get; }

        string AppointmentOptional { get; }

        string AppointmentOrganizer { get; }

        string AppointmentRequired { get; }

        DateTime? AppointmentStart { get; }

        string AppointmentType { get; }

        string Attachments { get; }

        string BCC { get; }

        string CC { get; }

        Int64 CodePage { get; }

        string ConversationId { get; }

        string ConversationIndex { get; }

        string ConversationTopic { get; }

        bool DeliveryReceipt { get; }

        string EmailClient { get; }

        string EntryId { get; }

        string From { get; }

        string FromDomain { get; }

        string Headers { get; }

        Int64 IconIndex { get; }

        int Importance { get; }

        string ImportanceValue { get; }

        string InReplyToId { get; }

        string InternetMessageId { get; }

        string MessageClass { get; }

        bool ReadReceipt { get; }

        DateTime? Received { get; }

        int Sensitivity { get; }

        string SensitivityValue { get; }

        DateTime? Sent { get; }

        string Subject { get; }

        string To { get; }

        bool UnRead { get; }

        bool UnSent { get; }
    }
}
