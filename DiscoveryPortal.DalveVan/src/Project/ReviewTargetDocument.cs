/*
 * Represents one document bound for review as a record. Each property reads a typed value from the
 * base class's field store by its field id. The constructor hands the project's field definitions
 * to the base, and the static FieldDefinitions exposes the same collection without needing an
 * instance. Text is the only property that can also be set. The other properties are views over
 * stored values, with nullable types where a field may be empty.
 */
using System;
using System.Collections.Generic;
using VELMELIA.Communicator;
using VELMELIA.Communicator.Fields;

namespace DiscoveryPortal.DalveVan.Project;

public sealed record ReviewTargetDocument : TargetDocument<ReviewDocumentIdentifier>
{
	/// <summary>
	/// Returns the same collection the constructor passes to the base, so a schema built from it
	/// matches every instance.
	/// </summary>
	public static IReadOnlyCollection<FieldDefinition> FieldDefinitions => Project.Fields.Definitions;

	/// <summary>
	/// The ! only silences the compiler's nullable warning and adds no runtime check, so if
	/// GetValue returns null, null reaches the caller. The same holds for every string property
	/// here.
	/// </summary>
	public string ApplicationName => GetValue<string>(FieldIds.ApplicationName)!;

	public string Comments => GetValue<string>(FieldIds.Comments)!;

	public string ContainerPath => GetValue<string>(FieldIds.ContainerPath)!;

	public string CustodianName => GetValue<string>(FieldIds.CustodianName)!;

	/// <summary>
	/// Read as a non-nullable bool, unlike the Has flags and receipt flags below. Those are read as
	/// bool?, so a null stored value stays distinct from false.
	/// </summary>
	public bool Decrypted => GetValue<bool>(FieldIds.Decrypted);

	public string DocAuthor => GetValue<string>(FieldIds.DocAuthor)!;

	/// <summary>
	/// Dates are read as DateTime?, so a document without this date yields null rather than a
	/// default date.
	/// </summary>
	public DateTime? DocCreated => GetValue<DateTime?>(FieldIds.DocCreated);

	public string DocExtension => GetValue<string>(FieldIds.DocExtension)!;

	public long DocFileSize => GetValue<long>(FieldIds.DocFileSize);

	public Guid DocGUID => GetValue<Guid>(FieldIds.DocGUID);

	public string DocLastAuthor => GetValue<string>(FieldIds.DocLastAuthor)!;

	public DateTime? DocLastModified => GetValue<DateTime?>(FieldIds.DocLastModified);

	public DateTime? DocLastPrinted => GetValue<DateTime?>(FieldIds.DocLastPrinted);

	public string DocOriginalFileName => GetValue<string>(FieldIds.DocOriginalFileName)!;

	public string DocSubject => GetValue<string>(FieldIds.DocSubject)!;

	public string DocTitle => GetValue<string>(FieldIds.DocTitle)!;

	public string DocumentNumber => GetValue<string>(FieldIds.DocumentNumber)!;

	public DateTime? EmailAppointmentEnd => GetValue<DateTime?>(FieldIds.EmailAppointmentEnd);

	public DateTime? EmailAppointmentStart => GetValue<DateTime?>(FieldIds.EmailAppointmentStart);

	public string EmailBCC => GetValue<string>(FieldIds.EmailBCC)!;

	public string EmailCC => GetValue<string>(FieldIds.EmailCC)!;

	public string EmailConversationIndex => GetValue<string>(FieldIds.EmailConversationIndex)!;

	public bool? EmailDeliveryReceipt => GetValue<bool?>(FieldIds.EmailDeliveryReceipt);

	public string EmailEntryID => GetValue<string>(FieldIds.EmailEntryID)!;

	public string EmailFrom => GetValue<string>(FieldIds.EmailFrom)!;

	public string EmailHeaders => GetValue<string>(FieldIds.EmailHeaders)!;

	public string EmailImportance => GetValue<string>(FieldIds.EmailImportance)!;

	public string EmailInReplyToID => GetValue<string>(FieldIds.EmailInReplyToID)!;

	public string EmailIntMsgID => GetValue<string>(FieldIds.EmailIntMsgID)!;

	public bool? EmailReadReceipt => GetValue<bool?>(FieldIds.EmailReadReceipt);

	public DateTime? EmailReceived => GetValue<DateTime?>(FieldIds.EmailReceived);

	public string EmailSensitivity => GetValue<string>(FieldIds.EmailSensitivity)!;

	public DateTime? EmailSent => GetValue<DateTime?>(FieldIds.EmailSent);

	public string EmailSubject => GetValue<string>(FieldIds.EmailSubject)!;

	public string EmailTo => GetValue<string>(FieldIds.EmailTo)!;

	public bool Encrypted => GetValue<bool>(FieldIds.Encrypted);

	public Guid? FamilyDocID => GetValue<Guid?>(FieldIds.FamilyDocID);

	public int FileCategory => GetValue<int>(FieldIds.FileCategory);

	public int FileType => GetValue<int>(FieldIds.FileType);

	public string FileTypeDescription => GetValue<string>(FieldIds.FileTypeDescription)!;

	public string FolderPath => GetValue<string>(FieldIds.FolderPath)!;

	public bool? HasComments => GetValue<bool?>(FieldIds.HasComments);

	public bool? HasHiddenRowsCols => GetValue<bool?>(FieldIds.HasHiddenRowsCols);

	public bool? HasHiddenSheets => GetValue<bool?>(FieldIds.HasHiddenSheets);

	public bool? HasSpeakerNotes => GetValue<bool?>(FieldIds.HasSpeakerNotes);

	public bool? HasTrackedChanges => GetValue<bool?>(FieldIds.HasTrackedChanges);

	public bool IsEmail => GetValue<bool>(FieldIds.IsEmail);

	public List<string> Languages => GetValue<List<string>>(FieldIds.Languages)!;

	public string MD5Hash => GetValue<string>(FieldIds.MD5Hash)!;

	/// <summary>
	/// ReviewDocumentWriter opens this path and copies its bytes into the native zip.
	/// </summary>
	public string NativeFileFullPath => GetValue<string>(FieldIds.NativeFileFullPath)!;

	/// <summary>
	/// Used by ReviewDocumentWriter as the entry name in the native zip.
	/// </summary>
	public string NativeFileName => GetValue<string>(FieldIds.NativeFileName)!;

	public string NativeFilePath => GetValue<string>(FieldIds.NativeFilePath)!;

	public string Organization => GetValue<string>(FieldIds.Organization)!;

	public Guid? ParentDocID => GetValue<Guid?>(FieldIds.ParentDocID);

	public string Password => GetValue<string>(FieldIds.Password)!;

	public int? Revision => GetValue<int?>(FieldIds.Revision);

	public string Sha1Hash => GetValue<string>(FieldIds.Sha1Hash)!;

	public string SourceFile => GetValue<string>(FieldIds.SourceFile)!;

	/// <summary>
	/// Read as List&lt;string&gt; and only narrowed to IReadOnlyCollection, not wrapped, so the
	/// object returned is whatever list GetValue yields.
	/// </summary>
	public IReadOnlyCollection<string> Tags => GetValue<List<string>>(FieldIds.Tags)!;

	/// <summary>
	/// ReviewDocumentWriter checks this value's runtime type, ExtractedTextOnDisk or
	/// ExtractedTextInMemory, to choose how to add it to the text zip.
	/// </summary>
	public ExtractedText Text
	{
		// Writes to the same field id the getter reads.
		set => SetValue(FieldIds.Text, value);
		get => GetValue<ExtractedText>(FieldIds.Text)!;
	}

	/// <summary>
	/// Names the entry in the text zip for either kind of text.
	/// </summary>
	public string TextFileName => GetValue<string>(FieldIds.TextFileName)!;

	public string TextFilePath => GetValue<string>(FieldIds.TextFilePath)!;

	public long TextFileSize => GetValue<long>(FieldIds.TextFileSize);

	/// <summary>
	/// Every instance gets Project.Fields.Definitions. Both identifiers pass to the base unchanged.
	/// </summary>
	public ReviewTargetDocument(ReviewDocumentIdentifier identifier, IDocumentIdentifier sourceIdentifier)
		: base(identifier, sourceIdentifier, Project.Fields.Definitions)
	{
	}
}
