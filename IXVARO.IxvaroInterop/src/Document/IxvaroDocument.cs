/*
 * Wraps a field collection as a typed document record: nearly every property looks up a field by a
 * fixed string key, casts it to a concrete field class and reads or writes that field's Value.
 * Date-and-time properties span two stored fields, a date field and a text field holding the time,
 * and pass through DateTimeFieldGetter and DateTimeFieldSetter, which use DateTimeField to join or
 * split the two parts. Tags instead scans the whole collection for tag-typed fields. The only
 * state is the collection given to the constructor, and nothing is cached, so a property always
 * reflects the field's current value and a write lands in the field itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.IxvaroInterop.EdFolders;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.EdSources;
using IXVARO.IxvaroInterop.Fields;

namespace IXVARO.IxvaroInterop.Document
{
    /// <summary>
    /// Each property here is a thin accessor over a keyed field; if a key maps to a field of a
    /// different class, the explicit cast in that accessor throws InvalidCastException when the
    /// property is used, not when the document is built.
    /// </summary>
    public class IxvaroDocument
    {
        /// <summary>
        /// The one piece of state; every property reads and writes through it, so two documents
        /// built over the same collection see each other's changes.
        /// </summary>
        private readonly FieldCollection _fields;

        /// <summary>
        /// The collection is stored as given, with no check of which keys it holds; a missing or
        /// mistyped field shows up only when its property is first read or written.
        /// </summary>
        public IxvaroDocument(FieldCollection fields)
        {
            _fields = fields;
        }

        /// <summary>
        /// A null field value comes back as null here, unlike DocOrder below.
        /// </summary>
        public int? _DocCat { get { return ((NumericField)Fields["_DocCat"]).Value; } set { ((NumericField)Fields["_DocCat"]).Value = value; } }
        /// <summary>
        /// The getter turns a null field value into 0, so callers cannot tell an unset order from
        /// an order of 0; for example, a field holding null reads as 0, while a field holding 7
        /// reads as 7. The setter always stores a non-null int.
        /// </summary>
        public int DocOrder { get { return ((NumericField)Fields["DocOrder"]).Value ?? 0; } set { ((NumericField)Fields["DocOrder"]).Value = value; } }
        public string ApplicationName { get { return ((TextField)Fields["ApplicationName"]).Value; } set { ((TextField)Fields["ApplicationName"]).Value = value; } }
        /// <summary>
        /// Reads and writes the pair DateAppEnd and TimeAppEnd together; neither stored field maps
        /// to its own property.
        /// </summary>
        public DateTime? AppointmentEnd { get { return DateTimeFieldGetter("DateAppEnd", "TimeAppEnd"); } set { DateTimeFieldSetter("DateAppEnd", "TimeAppEnd", value); } }
        public DateTime? AppointmentStart { get { return DateTimeFieldGetter("DateAppStart", "TimeAppStart"); } set { DateTimeFieldSetter("DateAppStart", "TimeAppStart", value); } }
        public string Attach { get { return ((MemoField)Fields["Attach"]).Value; } set { ((MemoField)Fields["Attach"]).Value = value; } }
        public string Author { get { return ((TextField)Fields["Author"]).Value; } set { ((TextField)Fields["Author"]).Value = value; } }
        public string BatchStation { get { return ((TextField)Fields["BatchStation"]).Value; } set { ((TextField)Fields["BatchStation"]).Value = value; } }
        public string Bcc { get { return ((MemoField)Fields["Bcc"]).Value; } set { ((MemoField)Fields["Bcc"]).Value = value; } }
        /// <summary>
        /// The field key is "BegDoc#", which does not match the property name.
        /// </summary>
        public string BegDocNum { get { return ((AnsiTextField)Fields["BegDoc#"]).Value; } set { ((AnsiTextField)Fields["BegDoc#"]).Value = value; } }
        public string BookmarkName { get { return ((TextField)Fields["BookmarkName"]).Value; } set { ((TextField)Fields["BookmarkName"]).Value = value; } }
        public string Categories { get { return ((MemoField)Fields["Categories"]).Value; } set { ((MemoField)Fields["Categories"]).Value = value; } }
        public string Cc { get { return ((MemoField)Fields["Cc"]).Value; } set { ((MemoField)Fields["Cc"]).Value = value; } }
        public string Comments { get { return ((MemoField)Fields["Comments"]).Value; } set { ((MemoField)Fields["Comments"]).Value = value; } }
        public string Conversation { get { return ((MemoField)Fields["Conversation"]).Value; } set { ((MemoField)Fields["Conversation"]).Value = value; } }
        public string ConversationIndex { get { return ((MemoField)Fields["ConversationIndex"]).Value; } set { ((MemoField)Fields["ConversationIndex"]).Value = value; } }
        /// <summary>
        /// Goes through a CustodianField rather than a plain text field, so any handling of the
        /// string belongs to that field class.
        /// </summary>
        public string Custodian { get { return ((CustodianField)Fields["Custodian"]).Value; } set { ((CustodianField)Fields["Custodian"]).Value = value; } }
        public DateTime? DateLowerBound { get { return DateTimeFieldGetter("DateLowerBound", "TimeLowerBound"); } set { DateTimeFieldSetter("DateLowerBound", "TimeLowerBound", value); } }
        public DateTime? DateUpperBound { get { return DateTimeFieldGetter("DateUpperBound", "TimeUpperBound"); } set { DateTimeFieldSetter("DateUpperBound", "TimeUpperBound", value); } }
        /// <summary>
        /// Exposed as a raw byte; this class gives no meaning to the number.
        /// </summary>
        public byte? DateSource { get { return ((TinyIntField)Fields["DateSource"]).Value; } set { ((TinyIntField)Fields["DateSource"]).Value = value; } }
        /// <summary>
        /// BooleanStringField returns bool?, so null is a third state beside true and false.
        /// </summary>
        public bool? DelivReceipt { get { return ((BooleanStringField)Fields["DelivReceipt"]).Value; } set { ((BooleanStringField)Fields["DelivReceipt"]).Value = value; } }
        public string DocExt { get { return ((TextField)Fields["DocExt"]).Value; } set { ((TextField)Fields["DocExt"]).Value = value; } }
        public string DocID { get { return ((TextField)Fields["DocID"]).Value; } set { ((TextField)Fields["DocID"]).Value = value; } }
        public int? _DupID { get { return ((NumericField)Fields["_DupID"]).Value; } set { ((NumericField)Fields["_DupID"]).Value = value; } }
        public string DupCustNames { get { return ((MemoField)Fields["DupCustNames"]).Value; } set { ((MemoField)Fields["DupCustNames"]).Value = value; } }
        public string DupCustPaths { get { return ((MemoField)Fields["DupCustPaths"]).Value; } set { ((MemoField)Fields["DupCustPaths"]).Value = value; } }
        public string DupParentName { get { return ((MemoField)Fields["DupParentName"]).Value; } set { ((MemoField)Fields["DupParentName"]).Value = value; } }
        public string DupParentPath { get { return ((MemoField)Fields["DupParentPath"]).Value; } set { ((MemoField)Fields["DupParentPath"]).Value = value; } }
        public string DupStatus { get { return ((TextField)Fields["DupStatus"]).Value; } set { ((TextField)Fields["DupStatus"]).Value = value; } }
        public byte? _DupMethod { get { return ((TinyIntField)Fields["_DupMethod"]).Value; } set { ((TinyIntField)Fields["_DupMethod"]).Value = value; } }
        public int? EdaId { get { return ((NumericField)Fields["EdaId"]).Value; } set { ((NumericField)Fields["EdaId"]).Value = value; } }
        public string FromDomain { get { return ((TextField)Fields["FromDomain"]).Value; } set { ((TextField)Fields["FromDomain"]).Value = value; } }
        public string _GUID { get { return ((TextField)Fields["_GUID"]).Value; } set { ((TextField)Fields["_GUID"]).Value = value; } }
        /// <summary>
        /// Uses the key "EDFolder", whose casing differs from "EdSource" and "EdSession" on the
        /// lines below; each key must match the name the collection holds.
        /// </summary>
        public EdFolder EdFolder { get { return ((EdFolderField)Fields["EDFolder"]).Value; } set { ((EdFolderField)Fields["EDFolder"]).Value = value; } }
        public int? EdPages { get { return ((NumericField)Fields["EDPages"]).Value; } set { ((NumericField)Fields["EDPages"]).Value = value; } }
        public EdSource EdSource { get { return ((EdSourceField)Fields["EdSource"]).Value; } set { ((EdSourceField)Fields["EdSource"]).Value = value; } }
        public EdSession EdSession { get { return ((EdSessionField)Fields["EdSession"]).Value; } set { ((EdSessionField)Fields["EdSession"]).Value = value; } }
        public string EMailClient { get { return ((TextField)Fields["EMailClient"]).Value; } set { ((TextField)Fields["EMailClient"]).Value = value; } }
        /// <summary>
        /// The key is "Email_Subject", not the property name; Subject further down is a separate
        /// TextField under the key "Subject".
        /// </summary>
        public string EmailSubject { get { return ((MemoField)Fields["Email_Subject"]).Value; } set { ((MemoField)Fields["Email_Subject"]).Value = value; } }
        public string EntryId { get { return ((MemoField)Fields["EntryId"]).Value; } set { ((MemoField)Fields["EntryId"]).Value = value; } }
        /// <summary>
        /// Stored under "ErrorMsg"; PreviousErrorMessage uses the separate "PrevErrMsg" field.
        /// </summary>
        public string ErrorMessage { get { return ((MemoField)Fields["ErrorMsg"]).Value; } set { ((MemoField)Fields["ErrorMsg"]).Value = value; } }
        /// <summary>
        /// Returns the same collection the constructor received, so edits made through it and edits
        /// made through the typed properties change the same field objects.
        /// </summary>
        public FieldCollection Fields { get { return _fields; } }
        /// <summary>
        /// Although it comes from a TagField, this field is read by name here; whether it also
        /// appears in Tags depends on its definition being of type Tag and not internal.
        /// </summary>
        public bool? HiddenText { get { return ((TagField)Fields["HiddenText"]).Value; } set { ((TagField)Fields["HiddenText"]).Value = value; } }
        public byte? FileAccuracy { get { return ((TinyIntField)Fields["FileAccuracy"]).Value; } set { ((TinyIntField)Fields["FileAccuracy"]).Value = value; } }
        public DateTime? FileCreated { get { return DateTimeFieldGetter("DateCreated", "TimeCreated"); } set { DateTimeFieldSetter("DateCreated", "TimeCreated", value); } }
        public string FileDescription { get { return ((TextField)Fields["FileDescription"]).Value; } set { ((TextField)Fields["FileDescription"]).Value = value; } }
        public string Filename { get { return ((MemoField)Fields["Filename"]).Value; } set { ((MemoField)Fields["Filename"]).Value = value; } }
        /// <summary>
        /// The only property backed by BigIntField, giving a long? so sizes above the int range
        /// fit.
        /// </summary>
        public long? Filesize { get { return ((BigIntField)Fields["Filesize"]).Value; } set { ((BigIntField)Fields["Filesize"]).Value = value; } }
        public int? FileType { get { return ((NumericField)Fields["FileType"]).Value; } set { ((NumericField)Fields["FileType"]).Value = value; } }
        public string From { get { return ((TextField)Fields["From"]).Value; } set { ((TextField)Fields["From"]).Value = value; } }
        public bool? HasAnnotations { get { return ((BooleanStringField)Fields["HasAnnotations"]).Value; } set { ((BooleanStringField)Fields["HasAnnotations"]).Value = value; } }
        public bool? HasBookmarks { get { return ((BooleanStringField)Fields["HasBookmarks"]).Value; } set { ((BooleanStringField)Fields["HasBookmarks"]).Value = value; } }
        public bool? HasExtProps { get { return ((BooleanStringField)Fields["HasExtProps"]).Value; } set { ((BooleanStringField)Fields["HasExtProps"]).Value = value; } }
        public bool? HasPageLimit { get { return ((BooleanStringField)Fields["HasPageLimit"]).Value; } set { ((BooleanStringField)Fields["HasPageLimit"]).Value = value; } }
        public bool? HasRedaction { get { return ((BooleanStringField)Fields["HasRedaction"]).Value; } set { ((BooleanStringField)Fields["HasRedaction"]).Value = value; } }
        public string Headers { get { return ((MemoField)Fields["Headers"]).Value; } set { ((MemoField)Fields["Headers"]).Value = value; } }
        public string Importance { get { return ((TextField)Fields["Importance"]).Value; } set { ((TextField)Fields["Importance"]).Value = value; } }
        /// <summary>
        /// This is the only property that checks for its key first: when "ImportSetId" is absent,
        /// the getter returns null and the setter does nothing, so a value written to a collection
        /// without that field is dropped silently.
        /// </summary>
        public int? ImportSetId { get { return Fields.ContainsKey("ImportSetId") ? ((LookupField)Fields["ImportSetId"]).Value : null; } set { if (Fields.ContainsKey("ImportSetId")) { ((LookupField)Fields["ImportSetId"]).Value = value; } } }
        public string ImportStation { get { return ((TextField)Fields["ImportStation"]).Value; } set { ((TextField)Fields["ImportStation"]).Value = value; } }
        public string InReplyToId { get { return ((MemoField)Fields["InReplyToId"]).Value; } set { ((MemoField)Fields["InReplyToId"]).Value = value; } }
        public string IntMsgId { get { return ((MemoField)Fields["IntMsgId"]).Value; } set { ((MemoField)Fields["IntMsgId"]).Value = value; } }
        public string Keywords { get { return ((MemoField)Fields["Keywords"]).Value; } set { ((MemoField)Fields["Keywords"]).Value = value; } }
        public string Language { get { return ((AnsiTextField)Fields["Language"]).Value; } set { ((AnsiTextField)Fields["Language"]).Value = value; } }
        public DateTime? LastAccessed { get { return DateTimeFieldGetter("DateAccessed", "TimeAccessed"); } set { DateTimeFieldSetter("DateAccessed", "TimeAccessed", value); } }
        public string LastAuthor { get { return ((TextField)Fields["LastAuthor"]).Value; } set { ((TextField)Fields["LastAuthor"]).Value = value; } }
        public DateTime? LastModified { get { return DateTimeFieldGetter("DateLastMod", "TimeLastMod"); } set { DateTimeFieldSetter("DateLastMod", "TimeLastMod", value); } }
        public DateTime? LastPrinted { get { return DateTimeFieldGetter("DateLastPrnt", "TimeLastPrnt"); } set { DateTimeFieldSetter("DateLastPrnt", "TimeLastPrnt", value); } }
        public string MD5Hash { get { return ((TextField)Fields["MD5Hash"]).Value; } set { ((TextField)Fields["MD5Hash"]).Value = value; } }
        public string MsgClass { get { return ((TextField)Fields["MsgClass"]).Value; } set { ((TextField)Fields["MsgClass"]).Value = value; } }
        public string NativeFile { get { return ((MemoField)Fields["NativeFile"]).Value; } set { ((MemoField)Fields["NativeFile"]).Value = value; } }
        public int? OcrAccuracy { get { return ((NumericField)Fields["OcrAccuracy"]).Value; } set { ((NumericField)Fields["OcrAccuracy"]).Value = value; } }
        public string OcrStatus { get { return ((AnsiTextField)Fields["OcrStatus"]).Value; } set { ((AnsiTextField)Fields["OcrStatus"]).Value = value; } }
        public string Organization { get { return ((MemoField)Fields["Organization"]).Value; } set { ((MemoField)Fields["Organization"]).Value = value; } }
        public string OrigExt { get { return ((TextField)Fields["OrigExt"]).Value; } set { ((TextField)Fields["OrigExt"]).Value = value; } }
        public string Password { get { return ((TextField)Fields["Password"]).Value; } set { ((TextField)Fields["Password"]).Value = value; } }
        public string PreviousErrorMessage { get { return ((MemoField)Fields["PrevErrMsg"]).Value; } set { ((MemoField)Fields["PrevErrMsg"]).Value = value; } }
        public string PrintJobName { get { return ((TextField)Fields["PrintJobName"]).Value; } set { ((TextField)Fields["PrintJobName"]).Value = value; } }
        /// <summary>
        /// Keys beginning with "_PS_" are exposed under shortened property names; the three values
        /// are raw bytes with no meaning assigned in this class.
        /// </summary>
        public byte? PsArcX { get { return ((TinyIntField)Fields["_PS_ARCX"]).Value; } set { ((TinyIntField)Fields["_PS_ARCX"]).Value = value; } }
        public byte? PsAttX { get { return ((TinyIntField)Fields["_PS_ATTX"]).Value; } set { ((TinyIntField)Fields["_PS_ATTX"]).Value = value; } }
        public byte? PsOleX { get { return ((TinyIntField)Fields["_PS_OLEX"]).Value; } set { ((TinyIntField)Fields["_PS_OLEX"]).Value = value; } }
        public bool? ReadReceipt { get { return ((BooleanStringField)Fields["ReadReceipt"]).Value; } set { ((BooleanStringField)Fields["ReadReceipt"]).Value = value; } }
        /// <summary>
        /// Read-only and backed by the key "Path"; the value can only be changed through Fields.
        /// </summary>
        public string RecordPath { get { return ((TextField)Fields["Path"]).Value; } }
        /// <summary>
        /// Uses DateRcvd and TimeRcvd; like the other date properties, a write replaces both stored
        /// parts at once.
        /// </summary>
        public DateTime? Received { get { return DateTimeFieldGetter("DateRcvd", "TimeRcvd"); } set { DateTimeFieldSetter("DateRcvd", "TimeRcvd", value); } }
        public string Revision { get { return ((TextField)Fields["Revision"]).Value; } set { ((TextField)Fields["Revision"]).Value = value; } }
        public string Sensitivity { get { return ((TextField)Fields["Sensitivity"]).Value; } set { ((TextField)Fields["Sensitivity"]).Value = value; } }
        public DateTime? Sent { get { return DateTimeFieldGetter("DateSent", "TimeSent"); } set { DateTimeFieldSetter("DateSent", "TimeSent", value); } }
        public string Sha1Hash { get { return ((TextField)Fields["Sha1Hash"]).Value; } set { ((TextField)Fields["Sha1Hash"]).Value = value; } }
        /// <summary>
        /// Backed by a ListField; whatever limits that field puts on allowed strings apply to
        /// writes made here.
        /// </summary>
        public string SourceApp { get { return ((ListField)Fields["SourceApp"]).Value; } set { ((ListField)Fields["SourceApp"]).Value = value; } }
        public string SourceFile { get { return ((MemoField)Fields["SourceFile"]).Value; } set { ((MemoField)Fields["SourceFile"]).Value = value; } }
        public string Subject { get { return ((TextField)Fields["Subject"]).Value; } set { ((TextField)Fields["Subject"]).Value = value; } }
        public bool? SuspectExt { get { return ((BooleanStringField)Fields["SuspectExt"]).Value; } set { ((BooleanStringField)Fields["SuspectExt"]).Value = value; } }
        public bool? SuspectOLE { get { return ((BooleanStringField)Fields["SuspectOLE"]).Value; } set { ((BooleanStringField)Fields["SuspectOLE"]).Value = value; } }
        /// <summary>
        /// Pairs each field with its IFieldsTableField view, keeps the fields whose definition type
        /// is Tag and whose definition is not internal, and then casts them with as, so a matching
        /// field of another class would show up as a null entry. The query is lazy: it runs again
        /// on each enumeration and reflects the collection's contents at that point, and an empty
        /// collection gives an empty sequence.
        /// </summary>
        public IEnumerable<TagField> Tags { get { return _fields.Values.Select(x => new { f = x, t = x as IFieldsTableField }).Where(a => a.t != null && a.t.Definition.Type == FieldType.Tag && !a.t.Definition.IsInternalField).Select(a => a.f as TagField); } }
        public string Template { get { return ((TextField)Fields["Template"]).Value; } set { ((TextField)Fields["Template"]).Value = value; } }
        public string TextPStatus { get { return ((TextField)Fields["TextPStatus"]).Value; } set { ((TextField)Fields["TextPStatus"]).Value = value; } }
        public string TextXStatus { get { return ((TextField)Fields["TextXStatus"]).Value; } set { ((TextField)Fields["TextXStatus"]).Value = value; } }
        public string ThreadId { get { return ((AnsiTextField)Fields["ThreadID"]).Value; } set { ((AnsiTextField)Fields["ThreadID"]).Value = value; } }
        public string TiffStatus { get { return ((TextField)Fields["TiffStatus"]).Value; } set { ((TextField)Fields["TiffStatus"]).Value = value; } }
        public string Title { get { return ((TextField)Fields["Title"]).Value; } set { ((TextField)Fields["Title"]).Value = value; } }
        public string To { get { return ((MemoField)Fields["To"]).Value; } set { ((MemoField)Fields["To"]).Value = value; } }
        public bool? Unread { get { return ((BooleanStringField)Fields["Unread"]).Value; } set { ((BooleanStringField)Fields["Unread"]).Value = value; } }
        public byte? TextState { get { return ((TinyIntField)Fields["TextState"]).Value; } set { ((TinyIntField)Fields["TextState"]).Value = value; } }
        public string IndexPath { get { return ((TextField)Fields["IndexPath"]).Value; } set { ((TextField)Fields["IndexPath"]).Value = value; } }
        /// <summary>
        /// The base value is a constant 0 that reads no field; because the property is virtual, a
        /// derived document class can supply a real count.
        /// </summary>
        public virtual int PgCount { get { return 0; } }
        public string ImageExt { get { return ((TextField)Fields["ImageExt"]).Value; } set { ((TextField)Fields["ImageExt"]).Value = value; } }
        /// <summary>
        /// Backed by a VolumeField rather than a plain TextField.
        /// </summary>
        public string Volume { get { return ((VolumeField)Fields["Volume"]).Value; } set { ((VolumeField)Fields["Volume"]).Value = value; } }

        //SMS fields
        public string CommunicationType { get { return ((TextField)Fields["CommunicationType"]).Value; } set { ((TextField)Fields["CommunicationType"]).Value = value; } }
        /// <summary>
        /// Stored as an AnsiTextField, like the thread IDs and CallDuration below, while
        /// ContactFrom and the other SMS fields use TextField or MemoField.
        /// </summary>
        public string Imei { get { return ((AnsiTextField)Fields["Imei"]).Value; } set { ((AnsiTextField)Fields["Imei"]).Value = value; } }
        public string DailyThreadId { get { return ((AnsiTextField)Fields["DailyThreadId"]).Value; } set { ((AnsiTextField)Fields["DailyThreadId"]).Value = value; } }
        public string MasterThreadId { get { return ((AnsiTextField)Fields["MasterThreadId"]).Value; } set { ((AnsiTextField)Fields["MasterThreadId"]).Value = value; } }
        public string ContactFrom { get { return ((TextField)Fields["ContactFrom"]).Value; } set { ((TextField)Fields["ContactFrom"]).Value = value; } }
        public string ContactTo { get { return ((MemoField)Fields["ContactTo"]).Value; } set { ((MemoField)Fields["ContactTo"]).Value = value; } }
        /// <summary>
        /// A duration held as text; this class does not parse it.
        /// </summary>
        public string CallDuration { get { return ((AnsiTextField)Fields["CallDuration"]).Value; } set { ((AnsiTextField)Fields["CallDuration"]).Value = value; } }
        public string SourcePhoneNumbers { get { return ((TextField)Fields["SourcePhoneNumbers"]).Value; } set { ((TextField)Fields["SourcePhoneNumbers"]).Value = value; } }
        public string CommunicationStatus { get { return ((TextField)Fields["CommunicationStatus"]).Value; } set { ((TextField)Fields["CommunicationStatus"]).Value = value; } }
        /// <summary>
        /// Returns bool? like the other BooleanStringField flags, so null is possible.
        /// </summary>
        public bool? MsgDeleted { get { return ((BooleanStringField)Fields["MsgDeleted"]).Value; } set { ((BooleanStringField)Fields["MsgDeleted"]).Value = value; } }
        /// <summary>
        /// Joins a date field and a time text field into one DateTime? by building a DateTimeField
        /// over the two and returning its Value; how an empty date or time part affects the result
        /// is decided by DateTimeField.
        /// </summary>
        private DateTime? DateTimeFieldGetter(string dateFieldName, string timeFieldName)
        {
            // A new wrapper is built on every read, so the result always reflects what is stored
            // now; both casts must succeed, or the read throws before any value is produced.
            var dateTimeField = new DateTimeField((DateField)Fields[dateFieldName], (TextField)Fields[timeFieldName]);
            return dateTimeField.Value;
        }
        /// <summary>
        /// Splits a DateTime? into its date and time parts using DateTimeField and writes them into
        /// the named pair of fields.
        /// </summary>
        private void DateTimeFieldSetter(string dateFieldName, string timeFieldName, DateTime? value)
        {
            // The parameterless DateTimeField acts only as a converter: assigning Value and then
            // reading DateValue and TimeValue gives the two parts to store. The date field is
            // written before the time field is cast, so if the time cast throws, the new date has
            // already been stored next to the old time.
            var dateTimeField = new DateTimeField() { Value = value };
            ((DateField)Fields[dateFieldName]).Value = dateTimeField.DateValue;
            ((TextField)Fields[timeFieldName]).Value = dateTimeField.TimeValue;
        }
    }
}
