/*
 * Holds one exported document's metadata as an immutable object whose init-only properties can be
 * set only during construction. Scalar values are strings, nullable numbers and flags;
 * multi-valued ones are string collections; extra values sit in dictionaries keyed by
 * IxvaroFieldId. ToString turns most properties into one tab-indented "Name: value" line each,
 * building them in a single StringBuilder pass. Small static helpers print an absent nullable
 * value as the word null and flatten multi-line text so that each field stays on its own line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DiscoveryPortal.Ixvaro.Fields;

namespace DiscoveryPortal.Ixvaro.Document
{
	/// <summary>
	/// The Serializable attribute lets runtime serializers that check for it accept instances of
	/// this class.
	/// </summary>
	[Serializable]
	public class IxvaroExportDocument
	{
		#region Fields

		/// <summary>
		/// These timestamps are kept as raw strings next to the DateTime? and Time… properties
		/// further down, and nothing in this class derives one form from another, so whoever builds
		/// the object must keep them consistent.
		/// </summary>
		public string Accessed { get; init; }

		public string AppointmentEnd { get; init; }

		public string AppointmentStart { get; init; }

		public string Created { get; init; }

		public string LastModified { get; init; }

		public string LastPrinted { get; init; }

		public string Received { get; init; }

		public string Sent { get; init; }

		public int? DocCat { get; init; }

		public int DupId { get; init; }

		public short? DupMethod { get; init; }

		public short? FtIndex { get; init; }

		public string Guid { get; init; }

		public short? PsArcX { get; init; }

		public short? PsAttX { get; init; }

		public short? PsDigestX { get; init; }

		public short? PsEmbedX { get; init; }

		public short? PsMdX { get; init; }

		public short? PsNativeX { get; init; }

		public short? PsOleX { get; init; }

		public string Attachmt { get; init; }

		public string AttachmentRange { get; init; }

		public string BatesRange { get; init; }

		public string BegAttach { get; init; }

		public string BegDocNum { get; init; }

		public string Custodian { get; init; }

		public string EdFolder { get; init; }

		public string EdSession { get; init; }

		public string EdSource { get; init; }

		public string EndAttach { get; init; }

		public string EndDocNum { get; init; }

		public string FolderPath { get; init; }

		public string FolderRange { get; init; }

		public int Id { get; init; }

		public string ImportSet { get; init; }

		public string MailStore { get; init; }

		public int NumAttach { get; init; }

		public string ParentId { get; init; }

		public int PageCount { get; init; }

		public string RecordType { get; init; }

		public string TimeZoneProc { get; init; }

		public string ApplicationName { get; init; }

		public string Attach { get; init; }

		public string Author { get; init; }

		public string BatchStation { get; init; }

		public string Bcc { get; init; }

		public string BookmarkName { get; init; }

		public string Categories { get; init; }

		public string Cc { get; init; }

		public string Comments { get; init; }

		public string Conversation { get; init; }

		public string ConversationIndex { get; init; }

		/// <summary>
		/// These parsed forms are nullable, so a date that is missing or cannot be read can stay
		/// null rather than default to DateTime.MinValue.
		/// </summary>
		public DateTime? DateAccessed { get; init; }

		public DateTime? DateAppointmentEnd { get; init; }

		public DateTime? DateAppointmentStart { get; init; }

		public DateTime? DateCreated { get; init; }

		public DateTime? DateLastModified { get; init; }

		public DateTime? DateLastPrinted { get; init; }

		public DateTime? DateReceived { get; init; }

		public DateTime? DateSent { get; init; }

		public bool? DeliveryReceipt { get; init; }

		public string DocExtension { get; init; }

		public string DocId { get; init; }

		/// <summary>
		/// ToString checks these collections with ?.Any(), so a null collection and an empty one
		/// both print as null.
		/// </summary>
		public ICollection<string> DupCustodianNames { get; init; }

		public ICollection<string> DupCustodianPaths { get; init; }

		public string DupParentName { get; init; }

		public string DupParentPath { get; init; }

		public string DupStatus { get; init; }

		public int EdaId { get; init; }

		public int? EdPages { get; init; }

		public string EmailClient { get; init; }

		public string EmailSubject { get; init; }

		public string EntryId { get; init; }

		public string ErrorMessage { get; init; }

		public byte? FileAccuracy { get; init; }

		public string FileDescription { get; init; }

		public string FileName { get; init; }

		public long FileSize { get; init; }

		public int? FileType { get; init; }

		public string From { get; init; }

		public bool? HasAnnotations { get; init; }

		public bool? HasBookmarks { get; init; }

		public bool? HasExtProps { get; init; }

		public bool? HasPageLimit { get; init; }

		public bool? HasRedaction { get; init; }

		public string Headers { get; init; }

		public bool? HiddenText { get; init; }

		public string Importance { get; init; }

		public string ImportStation { get; init; }

		public string InReplyToId { get; init; }

		public string IntMsgId { get; init; }

		public string Keywords { get; init; }

		/// <summary>
		/// Language is an IEnumerable, so ToString may enumerate it twice, once for Any and once
		/// for the loop; a lazily built sequence would run twice.
		/// </summary>
		public IEnumerable<string> Language { get; init; }

		public string LastAuthor { get; init; }

		public string Md5Hash { get; init; }

		public string MessageClass { get; init; }

		public string NativeFile { get; init; }

		public int? OcrAccuracy { get; init; }

		public string Organization { get; init; }

		public string OrigExt { get; init; }

		public string PlaceholderName { get; init; }

		public string PreviousErrorMessage { get; init; }

		public string PrintJobName { get; init; }

		public bool? ReadReceipt { get; init; }

		public string Revision { get; init; }

		public string Sensitivity { get; init; }

		public string Sha1Hash { get; init; }

		public string SourceApp { get; init; }

		public string SourceFile { get; init; }

		public string Subject { get; init; }

		public bool? SuspectExt { get; init; }

		public bool? SuspectOle { get; init; }

		public string Template { get; init; }

		public string TextFilePath { get; init; }

		public string TextPStatus { get; init; }

		public string TextXStatus { get; init; }

		public string ThreadId { get; init; }

		public string TiffStatus { get; init; }

		public string TimeAccessed { get; init; }

		public string TimeAppointmentEnd { get; init; }

		public string TimeAppointmentStart { get; init; }

		public string TimeCreated { get; init; }

		public string TimeLastModified { get; init; }

		public string TimeLastPrinted { get; init; }

		public string TimeReceived { get; init; }

		public string TimeSent { get; init; }

		public string Title { get; init; }

		public string To { get; init; }

		public bool? Unread { get; init; }

		/// <summary>
		/// Holds values for fields that have no dedicated property, keyed by field id; ToString
		/// enumerates it with no null check, so it must be set, even if only to an empty
		/// dictionary.
		/// </summary>
		public IReadOnlyDictionary<IxvaroFieldId, string> ExtendedFields { get; init; }

		#endregion

		#region Additional Fields

		/// <summary>
		/// Properties in this region are also printed by ToString.
		/// </summary>
		public string Text { get; init; }

		public int ParentDocId { get; init; }

		/// <summary>
		/// ToString enumerates paths and sizes separately and never pairs them, so nothing here
		/// makes the two sequences line up.
		/// </summary>
		public IEnumerable<string> ImageFilePaths { get; init; }

		public IEnumerable<long> ImageFileSizes { get; init; }

		public string NativeFilePath { get; init; }

		#endregion

		/// <summary>
		/// Maps field ids to nullable flags, so a field id can be present with no value.
		/// </summary>
		public IReadOnlyDictionary<IxvaroFieldId, bool?> TagFields { get; init; }

		/// <summary>
		/// Builds a multi-line dump in declaration order, with the date and time strings grouped
		/// differently from the property list. Quoted fields print null strings as "" (empty
		/// quotes), because interpolation renders null as nothing. Lists print one "[index]" line
		/// each, starting at 0.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			// The leading empty line makes the dump start on a fresh line when it is appended
			// after a log prefix.
			sb.AppendLine();

			sb.AppendLine($"\tAccessed: \"{Accessed}\"");
			sb.AppendLine($"\tAppointmentEnd: \"{AppointmentEnd}\"");
			sb.AppendLine($"\tAppointmentStart: \"{AppointmentStart}\"");
			sb.AppendLine($"\tCreated: \"{Created}\"");
			sb.AppendLine($"\tLastModified: \"{LastModified}\"");
			sb.AppendLine($"\tLastPrinted: \"{LastPrinted}\"");
			sb.AppendLine($"\tReceived: \"{Received}\"");
			sb.AppendLine($"\tSent: \"{Sent}\"");
			// DupId is a plain int that is promoted to int? here, so its line always shows a
			// number and never null.
			sb.AppendLine($"\tDocCat: {IntOrNull(DocCat)}");
			sb.AppendLine($"\tDupId: {IntOrNull(DupId)}");
			sb.AppendLine($"\tDupMethod: {ShortOrNull(DupMethod)}");
			sb.AppendLine($"\tFtIndex: {ShortOrNull(FtIndex)}");
			// Triple braces print literal braces around the value; for example, a Guid of "abc"
			// prints as {abc}.
			sb.AppendLine($"\tGuid: {{{Guid}}}");
			sb.AppendLine($"\tPsArcX: {ShortOrNull(PsArcX)}");
			sb.AppendLine($"\tPsAttX: {ShortOrNull(PsAttX)}");
			sb.AppendLine($"\tPsDigestX: {ShortOrNull(PsDigestX)}");
			sb.AppendLine($"\tPsEmbedX: {ShortOrNull(PsEmbedX)}");
			sb.AppendLine($"\tPsMdX: {ShortOrNull(PsMdX)}");
			sb.AppendLine($"\tPsNativeX: {ShortOrNull(PsNativeX)}");
			sb.AppendLine($"\tPsOleX: {ShortOrNull(PsOleX)}");
			sb.AppendLine($"\tAttachmt: \"{Attachmt}\"");
			sb.AppendLine($"\tAttachmentRange: \"{AttachmentRange}\"");
			sb.AppendLine($"\tBatesRange: \"{BatesRange}\"");
			sb.AppendLine($"\tBegAttach: \"{BegAttach}\"");
			sb.AppendLine($"\tBegDocNum: \"{BegDocNum}\"");
			sb.AppendLine($"\tCustodian: \"{Custodian}\"");
			sb.AppendLine($"\tEdFolder: \"{EdFolder}\"");
			sb.AppendLine($"\tEdSession: \"{EdSession}\"");
			sb.AppendLine($"\tEdSource: \"{EdSource}\"");
			sb.AppendLine($"\tEndAttach: \"{EndAttach}\"");
			sb.AppendLine($"\tEndDocNum: \"{EndDocNum}\"");
			sb.AppendLine($"\tFolderPath: \"{FolderPath}\"");
			sb.AppendLine($"\tFolderRange: \"{FolderRange}\"");
			sb.AppendLine($"\tId: {Id}");
			sb.AppendLine($"\tImportSet: \"{ImportSet}\"");
			sb.AppendLine($"\tMailStore: \"{MailStore}\"");
			sb.AppendLine($"\tNumAttach: \"{NumAttach}\"");
			sb.AppendLine($"\tParentId: \"{ParentId}\"");
			sb.AppendLine($"\tPageCount: \"{PageCount}\"");
			sb.AppendLine($"\tRecordType: \"{RecordType}\"");
			sb.AppendLine($"\tTimeZoneProc: \"{TimeZoneProc}\"");

			sb.AppendLine($"\tApplicationName: \"{ApplicationName}\"");
			sb.AppendLine($"\tAttach: \"{Attach}\"");
			sb.AppendLine($"\tAuthor: \"{Author}\"");
			sb.AppendLine($"\tBatchStation: \"{BatchStation}\"");
			sb.AppendLine($"\tBcc: \"{Bcc}\"");
			sb.AppendLine($"\tBookmarkName: \"{BookmarkName}\"");
			sb.AppendLine($"\tCategories: \"{Categories}\"");
			sb.AppendLine($"\tCc: \"{Cc}\"");
			sb.AppendLine($"\tComments: \"{Comments}\"");
			sb.AppendLine($"\tConversation: \"{Conversation}\"");
			sb.AppendLine($"\tConversationIndex: \"{ConversationIndex}\"");
			// DateTimeOrNull wraps the culture-formatted date in braces, so inside quotes it
			// prints as "{…}".
			sb.AppendLine($"\tDateAccessed: {DateTimeOrNull(DateAccessed)}");
			sb.AppendLine($"\tDateAppointmentEnd: \"{DateTimeOrNull(DateAppointmentEnd)}\"");
			sb.AppendLine($"\tDateAppointmentStart: \"{DateTimeOrNull(DateAppointmentStart)}\"");
			sb.AppendLine($"\tDateCreated: \"{DateTimeOrNull(DateCreated)}\"");
			sb.AppendLine($"\tDateLastModified: \"{DateTimeOrNull(DateLastModified)}\"");
			sb.AppendLine($"\tDateLastPrinted: \"{DateTimeOrNull(DateLastPrinted)}\"");
			sb.AppendLine($"\tDateReceived: \"{DateTimeOrNull(DateReceived)}\"");
			sb.AppendLine($"\tDateSent: \"{DateTimeOrNull(DateSent)}\"");
			sb.AppendLine($"\tDocExtension: \"{DocExtension}\"");
			sb.AppendLine($"\tDeliveryReceipt: {BoolOrNull(DeliveryReceipt)}");
			sb.AppendLine($"\tDocId: \"{DocId}\"");

			// The label is written without a newline, so the null branch finishes it on the same
			// line, while the list branch breaks the line before the indexed entries.
			sb.Append("\tDupCustodianNames: ");
			if (DupCustodianNames?.Any() == true)
			{
				sb.AppendLine();
				var index = 0;
				foreach (var duplicateCustodian in DupCustodianNames)
				{
					sb.AppendLine($"\t\t[{index}]: \"{duplicateCustodian}\"");
					index++;
				}
			}
			else
			{
				sb.AppendLine($"null");
			}

			sb.Append("\tDupCustodianPaths: ");
			if (DupCustodianPaths?.Any() == true)
			{
				sb.AppendLine();
				var index = 0;
				foreach (var duplicateCustodianPath in DupCustodianPaths)
				{
					sb.AppendLine($"\t\t[{index}]: \"{duplicateCustodianPath}\"");
					index++;
				}
			}
			else
			{
				sb.AppendLine($"null");
			}

			sb.AppendLine($"\tDupParentName: \"{DupParentName}\"");
			sb.AppendLine($"\tDupParentPath: \"{DupParentPath}\"");
			sb.AppendLine($"\tDupStatus: \"{DupStatus}\"");
			sb.AppendLine($"\tEdaId: {IntOrNull(EdaId)}");
			sb.AppendLine($"\tEdPages: {IntOrNull(EdPages)}");
			sb.AppendLine($"\tEmailClient: \"{EmailClient}\"");
			sb.AppendLine($"\tEmailSubject: \"{EmailSubject}\"");
			sb.AppendLine($"\tEntryId: \"{EntryId}\"");
			sb.AppendLine($"\tErrorMessage: \"{ErrorMessage}\"");
			sb.AppendLine($"\tFileAccuracy: {ByteOrNull(FileAccuracy)}");
			sb.AppendLine($"\tFileDescription: \"{FileDescription}\"");
			sb.AppendLine($"\tFileName: \"{FileName}\"");
			// FileSize is a non-nullable long, so it always prints a number, 0 when it was never
			// set.
			sb.AppendLine($"\tFileSize: {FileSize} bytes");
			sb.AppendLine($"\tFileType: {IntOrNull(FileType)}");
			sb.AppendLine($"\tFrom: \"{From}\"");
			sb.AppendLine($"\tHasAnnotations: {BoolOrNull(HasAnnotations)}");
			sb.AppendLine($"\tHasBookmarks: {BoolOrNull(HasBookmarks)}");
			sb.AppendLine($"\tHasExtProps: {BoolOrNull(HasExtProps)}");
			sb.AppendLine($"\tHasPageLimit: {BoolOrNull(HasPageLimit)}");
			sb.AppendLine($"\tHasRedaction: {BoolOrNull(HasRedaction)}");
			// Headers and Text can span many lines, so they are passed through AsSingleLine to
			// keep each on one output line.
			sb.AppendLine($"\tHeaders: \"{AsSingleLine(Headers)}\"");
			sb.AppendLine($"\tHiddenText: {BoolOrNull(HiddenText)}");
			sb.AppendLine($"\tImportance: \"{Importance}\"");
			sb.AppendLine($"\tImportStation: \"{ImportStation}\"");
			sb.AppendLine($"\tInReplyToId: \"{InReplyToId}\"");
			sb.AppendLine($"\tIntMsgId: \"{IntMsgId}\"");
			sb.AppendLine($"\tKeywords: \"{Keywords}\"");
			sb.Append("\tLanguage: ");
			if (Language?.Any() == true)
			{
				sb.AppendLine();
				var count = 0;
				foreach (var language in Language)
				{
					sb.AppendLine($"\t\t[{count}]: \"{language}\"");
					count++;
				}
			}
			else
			{
				sb.AppendLine($"null");
			}
			sb.AppendLine($"\tLastAuthor: \"{LastAuthor}\"");
			sb.AppendLine($"\tMd5Hash: \"{Md5Hash}\"");
			sb.AppendLine($"\tMessageClass: \"{MessageClass}\"");
			sb.AppendLine($"\tNativeFile: \"{NativeFile}\"");
			sb.AppendLine($"\tOcrAccuracy: {IntOrNull(OcrAccuracy)}");
			sb.AppendLine($"\tOrganization: \"{Organization}\"");
			sb.AppendLine($"\tOrigExt: \"{OrigExt}\"");
			sb.AppendLine($"\tPlaceholderName: \"{PlaceholderName}\"");
			sb.AppendLine($"\tPreviousErrorMessage: \"{PreviousErrorMessage}\"");
			sb.AppendLine($"\tPrintJobName: \"{PrintJobName}\"");
			sb.AppendLine($"\tReadReceipt: {BoolOrNull(ReadReceipt)}");
			sb.AppendLine($"\tRevision: \"{Revision}\"");
			sb.AppendLine($"\tSensitivity: \"{Sensitivity}\"");
			sb.AppendLine($"\tSha1Hash: \"{Sha1Hash}\"");
			sb.AppendLine($"\tSourceApp: \"{SourceApp}\"");
			sb.AppendLine($"\tSourceFile: \"{SourceFile}\"");
			sb.AppendLine($"\tSubject: \"{Subject}\"");
			sb.AppendLine($"\tSuspectExt: {BoolOrNull(SuspectExt)}");
			sb.AppendLine($"\tSuspectOle: {BoolOrNull(SuspectOle)}");
			sb.AppendLine($"\tTemplate: \"{Template}\"");
			sb.AppendLine($"\tTextFilePath: {TextFilePath}");
			sb.AppendLine($"\tTextPStatus: \"{TextPStatus}\"");
			sb.AppendLine($"\tTextXStatus: \"{TextXStatus}\"");
			sb.AppendLine($"\tThreadId: \"{ThreadId}\"");
			sb.AppendLine($"\tTiffStatus: \"{TiffStatus}\"");
			sb.AppendLine($"\tTimeAccessed: \"{TimeAccessed}\"");
			sb.AppendLine($"\tTimeAppointmentEnd: \"{TimeAppointmentEnd}\"");
			sb.AppendLine($"\tTimeAppointmentStart: \"{TimeAppointmentStart}\"");
			sb.AppendLine($"\tTimeCreated: \"{TimeCreated}\"");
			sb.AppendLine($"\tTimeLastModified: \"{TimeLastModified}\"");
			sb.AppendLine($"\tTimeLastPrinted: \"{TimeLastPrinted}\"");
			sb.AppendLine($"\tTimeReceived: \"{TimeReceived}\"");
			sb.AppendLine($"\tTimeSent: \"{TimeSent}\"");
			sb.AppendLine($"\tTo: \"{To}\"");
			sb.AppendLine($"\tUnread: {BoolOrNull(Unread)}");
			sb.AppendLine($"\tText: \"{AsSingleLine(Text)}\"");

			// Unlike the lists above, an empty dictionary prints <NONE> here instead of null.
			sb.Append("\tExtended Fields:");
			// Any() is called on the dictionary directly, so a null ExtendedFields throws here
			// rather than printing.
			if (!ExtendedFields.Any())
			{
				sb.AppendLine(" <NONE>");
			}
			else
			{
				sb.AppendLine();
				// The loop looks up each key's value again through the indexer; key order follows
				// the dictionary's own enumeration.
				foreach (var key in ExtendedFields.Keys)
				{
					sb.AppendLine($"\t\t'{key}': \"{ExtendedFields[key]}\"");
				}
			}

			sb.AppendLine($"\tParentDocId: {ParentDocId}");

			// Like ExtendedFields, both image sequences are enumerated with no null check, so they
			// must be set, even if only to empty sequences.
			sb.Append("\tImageFilePaths:");
			if (!ImageFilePaths.Any())
			{
				sb.AppendLine(" <NONE>");
			}
			else
			{
				sb.AppendLine();
				foreach (var path in ImageFilePaths)
				{
					sb.AppendLine($"\t\t\"{path}\"");
				}
			}

			sb.Append("\tImageFileSizes:");
			if (!ImageFileSizes.Any())
			{
				sb.AppendLine(" <NONE>");
			}
			else
			{
				sb.AppendLine();
				foreach (var size in ImageFileSizes)
				{
					// Each size gets its own line with no index, so it can only be matched to a
					// path by its position.
					sb.AppendLine($"\t\t{size} bytes");
				}
			}

			sb.AppendLine($"\tNativeFilePath: \"{NativeFilePath}\"");

			return sb.ToString();
		}

		/// <summary>
		/// Replaces only Environment.NewLine with the four literal characters \r\n. On Windows a
		/// bare \n is left as it is; on Unix each \n becomes the literal \r\n. Null and empty input
		/// both give an empty string.
		/// </summary>
		private static string AsSingleLine(string text) 
			=> !string.IsNullOrEmpty(text) ? text.Replace(Environment.NewLine, @"\r\n") : string.Empty;

		/// <summary>
		/// A bool? prints as True or False through ToString, or as the word null when it has no
		/// value.
		/// </summary>
		private static string BoolOrNull(bool? value) => value.HasValue ? value.ToString() : "null";
		private static string ByteOrNull(byte? value) => value.HasValue ? value.ToString() : "null";

		/// <summary>
		/// The date is formatted with the current culture's default format, so the output changes
		/// with the culture; the doubled braces around it become literal braces.
		/// </summary>
		private static string DateTimeOrNull(DateTime? value) =>
			value.HasValue ? $"{{{value}}}" : "null";

		/// <summary>
		/// The same null-or-value pattern is repeated per type because each helper takes a specific
		/// nullable type.
		/// </summary>
		private static string IntOrNull(int? value) => value.HasValue ? value.ToString() : "null";
		private static string ShortOrNull(short? value) => value.HasValue ? value.ToString() : "null";
	}
}
