/*
 * Carries one document's metadata to the IXVARO export as mutable properties, with no logic of its
 * own. Values that may be absent use nullable types, so an unset date or flag stays null and is
 * not read as a default such as false. ExtProps and Tags are collections created with each
 * instance and exposed without setters, so callers fill them in place and cannot replace them. The
 * native, text and TIFF file descriptions are separate objects based on IxvaroExportFile and stay
 * null until assigned.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Built with nameof, so renaming a referenced property keeps the debugger text working; a
    /// document with EdaId 12, DocID "ABC0001" and EdaFamilyPid 10 shows as "EdaId:12,
    /// DocId:ABC0001, EdaFamPid:10".
    /// </summary>
    [DebuggerDisplay("EdaId:{" + nameof(EdaId) + "}, DocId:{" + nameof(DocID) + "}, EdaFamPid:{" + nameof(EdaFamilyPid) + "}")]
    public class IxvaroExportDocument
    {
        /// <summary>
        /// Declared static readonly rather than const, so other assemblies read its value at run
        /// time instead of copying it at compile time.
        /// </summary>
        public static readonly string IxvaroTagExtension = "_EDA";

        /// <summary>
        /// Created with the object, so ExtProps is never null; it uses the default ordinal key
        /// comparer, so keys differing only in case are separate entries.
        /// </summary>
        private readonly IDictionary<string, string> _extProps = new Dictionary<string, string> { };
        /// <summary>
        /// Created with the object, so Tags is never null; duplicates are kept because a List does
        /// not filter them.
        /// </summary>
        private readonly List<string> _tags = new List<string>();
            
        public IxvaroExportDocument()
        {
        }

        public string ApplicationName { get; set; }
        /// <summary>
        /// AppointmentEnd and AppointmentStart are separate nullable values, and nothing here
        /// checks that the end is after the start.
        /// </summary>
        public System.Nullable<System.DateTime> AppointmentEnd { get; set; }
        public System.Nullable<System.DateTime> AppointmentStart { get; set; }
        public string Attach { get; set; }
        public string Author { get; set; }
        public string Bcc { get; set; }
        public string Categories { get; set; }
        public string Cc { get; set; }
        public string Comments { get; set; }
        public string Conversation { get; set; }
        public string ConversationIndex { get; set; }
        public string CustodianName { get; set; }
        public System.Nullable<System.DateTime> DateLowerBound { get; set; }
        public System.Nullable<System.DateTime> DateUpperBound { get; set; }
        public System.Nullable<byte> DateSource { get; set; }
        public System.Nullable<bool> DelivReceipt { get; set; }
        public string DocExt { get; set; }
        public string OrigExt { get; set; }
        public System.Nullable<bool> IsSuspectExt { get; set; }
        public string DocID { get; set; }
        /// <summary>
        /// DocCat, EdaFamilyPid and EdaId are plain ints, so an unset value reads as 0 rather than
        /// null.
        /// </summary>
        public int DocCat { get; set; }
        public int EdaFamilyPid { get; set; }
        public int EdaId { get; set; }
        public System.Guid GUID { get; set; }
        public IxvaroInterop.EdFolders.EdFolder EdFolder { get; set; }
        public int EdSourceId { get; set; }
        public string EMailClient { get; set; }
        public string EmailSubject { get; set; }
        public string EntryId { get; set; }

        /// <summary>
        /// Read-only reference to the same dictionary on every call, so entries added through it
        /// persist on this document.
        /// </summary>
        public IDictionary<string, string> ExtProps => _extProps;

        public System.Nullable<System.DateTime> FileCreated { get; set; }
        public string FileDescription { get; set; }
        public string Filename { get; set; }
        public System.Nullable<long> Filesize { get; set; }
        public System.Nullable<int> FileType { get; set; }
        public string From { get; set; }
        public string FromDomain { get; set; }
        /// <summary>
        /// HasExtProps is set independently and is not computed from the ExtProps contents.
        /// </summary>
        public System.Nullable<bool> HasExtProps { get; set; }
        public string Headers { get; set; }
        public string Importance { get; set; }
        public int ImportSessionId { get; set; }
        public string ImportStation { get; set; }
        public string InReplyToId { get; set; }
        public string IntMsgId { get; set; }
        public bool IsAttachment { get; set; }
        public string Keywords { get; set; }
        public string Language { get; set; }
        public System.Nullable<System.DateTime> LastAccessed { get; set; }
        public string LastAuthor { get; set; }
        public System.Nullable<System.DateTime> LastModified { get; set; }
        public System.Nullable<System.DateTime> LastPrinted { get; set; }
        public string MD5Hash { get; set; }
        public string MsgClass { get; set; }
        /// <summary>
        /// Native, text and TIFF files each carry their own existence and export flags through the
        /// IxvaroExportFile base.
        /// </summary>
        public IxvaroExportFile NativeFile { get; set; }
        public string Organization { get; set; }
        public string Password { get; set; }
        public System.Nullable<byte> PsArcX { get; set; }
        public System.Nullable<byte> PsAttX { get; set; }
        public System.Nullable<byte> PsOleX { get; set; }
        public System.Nullable<bool> ReadReceipt { get; set; }
        public System.Nullable<System.DateTime> Received { get; set; }
        public string RecordPath { get; set; }
        public string Revision { get; set; }
        public string Sensitivity { get; set; }
        public System.Nullable<System.DateTime> Sent { get; set; }
        public string Sha1Hash { get; set; }
        public string SourceFile { get; set; }
        public string Subject { get; set; }
        public System.Nullable<bool> SuspectOLE { get; set; }
        public List<string> Tags => _tags;
        /// <summary>
        /// TextFile, like TiffFile, stays null until assigned, so readers must check for null
        /// before using its file flags.
        /// </summary>
        public IxvaroExportTextFile TextFile { get; set; }
        public string ThreadId { get; set; }
        public System.TimeZoneInfo TimeZoneInfo { get; set; }
        public string Title { get; set; }
        public string To { get; set; }
        public System.Nullable<bool> Unread { get; set; }
        public IxvaroExportTiffFile TiffFile { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// DupId is nullable while IxvaroParentDupId is a plain int, so a missing parent duplicate
        /// reads as 0.
        /// </summary>
        public System.Nullable<int> DupId { get; set; }
        public int IxvaroParentDupId { get; set; }
        public string DupStatus { get; set; }
        public System.Nullable<byte> DupMethod { get; set; }
        public System.Nullable<bool> HasHiddenText { get; set; }
        public string DupCustNames { get; set; }
        public string DupCustPaths { get; set; }
        public string DupParentName { get; set; }
        public string DupParentPath { get; set; }
        /// <summary>
        /// ReExportDupData, like IsAttachment, is a plain bool and defaults to false.
        /// </summary>
        public bool ReExportDupData { get; set; }
        public int DocOrder { get; set; }
        public string CommunicationType { get; set; }
        public string Imei { get; set; }
        public string DailyThreadId { get; set; }
        public string MasterThreadId { get; set; }
        public string ContactFrom { get; set; }
        public string ContactTo { get; set; }
        public string CallDuration { get; set; }
        public string SourcePhoneNumbers { get; set; }
        public string CommunicationStatus { get; set; }
        /// <summary>
        /// bool? is the same type as Nullable&lt;bool&gt; used above, so null still means the value
        /// was not set.
        /// </summary>
        public bool? MsgDeleted { get; set; }
    }
}
