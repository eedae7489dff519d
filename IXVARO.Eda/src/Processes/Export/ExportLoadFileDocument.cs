using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Windows;
using IXVARO.Dps;
using IXVARO.Dps.Meta;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXVARO.Eda.Processes.Export
{

    /// <summary>
    /// Shown in the debugger only; it has no effect on the export output.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("EdaId:{EdaId}, Ord:{Ordinal}, Lvl:{Level}, Sess:{SessionId}, InvPid:{InventoryPid}")]
    public class ExportLoadFileDocument : ExportDocument
    {
        /// <summary>
        /// SessionId has no ExportField attribute and no case in GetGeneralFieldsValue, so it never
        /// appears in a load file.
        /// </summary>
        public int SessionId { get; set; }

        /// <summary> 
        /// Gets or sets case information.
        /// </summary> 
        [ExportField(".General\\Organization", ExportFieldTypes.String)]
        public string Case { get; set; }

        /// <summary> 
        /// Gets or sets client information.
        /// </summary> 
        [ExportField(".General\\Organization", ExportFieldTypes.String)]
        public string Client { get; set; }

        /// <summary>
        /// Gets or sets source information.
        /// </summary>
        [ExportField(".General\\Organization", ExportFieldTypes.String)]
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets custodian information.
        /// </summary>
        [ExportField(".General\\Organization", ExportFieldTypes.String)]
        public string Custodian { get; set; }

        /// <summary>
        /// Gets or sets session information.
        /// </summary>
        [ExportField(".General\\Organization", ExportFieldTypes.String)]
        public string Session { get; set; }

        #region General

        /// <summary>
        /// Gets or sets the compressed file size.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.LongNumeric, "CompSize")]
        public long CompressedSize { get; set; }

        /// <summary>
        /// Gets or sets the file description from ED_FILE_TYPES.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.String)]
        public string FileDescription { get; set; }

        /// <summary>
        /// Gets or sets the specific file format as determined by LitTracker.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.String)]
        public string MimeType { get; set; }

        /// <summary>
        /// Gets or sets the file md5Hash.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.String)]
        public string Md5Hash { get; set; }

        /// <summary>
        /// Gets or sets the file sha1Hash.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.String)]
        public string Sha1Hash { get; set; }

        /// <summary>
        /// Gets or sets the date filter upper bound.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.DateTime, "DF_UBound")]
        public DateTime? DateFilterUpperBound { get; set; }
        /// <summary>
        /// Gets or sets the date filter lower bound.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.DateTime, "DF_LBound")]
        public DateTime? DateFilterLowerBound { get; set; }
        /// <summary>
        /// Gets or sets whether a document is a compound document.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean, "IsCompound")]
        public bool IsCompound { get; set; }

        /// <summary>
        /// Gets or sets whether a document is a compound document child.
        /// </summary>
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean, "IsCompChild")]
        public bool IsCompoundChild { get; set; }

        #endregion General

        #region EDOC

        /// <summary>
        /// Gets or sets title from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Description", ExportFieldTypes.String)]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets subject from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Description", ExportFieldTypes.String)]
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets categories from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Description", ExportFieldTypes.String)]
        public string Categories { get; set; }

        /// <summary>
        /// Gets or sets comments from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Description", ExportFieldTypes.String)]
        public string Comments { get; set; }

        /// <summary>
        /// Gets or sets keywords from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Description", ExportFieldTypes.String)]
        public string Keywords { get; set; }

        /// <summary>
        /// Gets or sets whether the document has comments.
        /// </summary>
        [ExportField("Edoc\\Description", ExportFieldTypes.Boolean, "HasComments")]
        public bool HasComments { get; set; }

        /// <summary>
        /// Gets or sets whether the document has tracked changes.
        /// </summary>
        [ExportField("Edoc\\Description", ExportFieldTypes.Boolean, "HasTrackChgs")]
        public bool HasTrackedChanges { get; set; }

        /// <summary> 
        /// Gets or sets whether the document has hidden rows or columns.
        /// </summary> 
        [ExportField("Edoc\\Description", ExportFieldTypes.Boolean, "HasHidRowCol")]
        public bool HasHiddenRowsCols { get; set; }

        /// <summary> 
        /// Gets or sets whether the document has hidden sheets.
        /// </summary> 
        [ExportField("Edoc\\Description", ExportFieldTypes.Boolean, "HasHidShts")]
        public bool HasHiddenSheets { get; set; }

        /// <summary> 
        /// Gets or sets whether the document has hidden text.
        /// </summary> 
        [ExportField("Edoc\\Description", ExportFieldTypes.Boolean, "HasHidTxt")]
        public bool HasHiddenText { get; set; }

        /// <summary> 
        /// Gets or sets whether the document has hidden slides.
        /// </summary> 
        [ExportField("Edoc\\Description", ExportFieldTypes.Boolean, "HasHidSlides")]
        public bool HasHiddenSlides { get; set; }

        /// <summary>
        /// Gets or sets whether the document has speaker notes.
        /// </summary>
        [ExportField("Edoc\\Description", ExportFieldTypes.Boolean, "HasSpkrNotes")]
        public bool HasSpeakerNotes { get; set; }

        /// <summary>
        /// Gets or sets organization from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.String)]
        public string Organization { get; set; }

        /// <summary>
        /// Gets or sets application from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.String)]
        public string Application { get; set; }

        /// <summary>
        /// Gets or sets template from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.String)]
        public string Template { get; set; }

        /// <summary>
        /// Gets or sets author from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.String)]
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets last author from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.String)]
        public string LastAuthor { get; set; }

        /// <summary>
        /// Gets or sets the revision number from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.String)]
        public string Revision { get; set; }

        /// <summary>
        /// Gets or sets created date from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.DateTime)]
        public DateTime? Created { get; set; }

        /// <summary>
        /// Gets or sets last modified date from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.DateTime)]
        public DateTime? LastMod { get; set; }
        /// <summary>
        /// Gets or sets the document metadata choosen to best repesent the document date and time.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.String)]
        public DocDateSource DateSource { get; set; }

        /// <summary>
        /// Represents the date and time that the file was accessed (last accessed).
        /// </summary>
        public DateTime? DateAccessed { get; set; }
        /// <summary>
        /// Gets or sets print date from edoc metadata.
        /// </summary>
        [ExportField("Edoc\\Origin", ExportFieldTypes.DateTime)]
        public DateTime? LastPrint { get; set; }

        #endregion EDOC

        #region Email

        /// <summary>
        /// Gets or sets whether or not a message was sent privately.
        /// </summary>
        [ExportField("Email\\Standard", ExportFieldTypes.Boolean)]
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Gets or sets value of flag icon for a message.
        /// </summary>
        [ExportField("Email\\Standard", ExportFieldTypes.Numeric)]
        public int FlagIcon { get; set; }

        /// <summary>
        /// Gets or sets flag messages status in a message.
        /// </summary>
        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string FlagStatus { get; set; }

        /// <summary>
        /// Gets or sets due by date for a flag in a message.
        /// </summary>
        [ExportField("Email\\Standard", ExportFieldTypes.DateTime)]
        public DateTime? FlagDueBy { get; set; }

        /// <summary>
        /// Gets or sets value for the label flag in an email.
        /// </summary>
        [ExportField("Email\\Standard", ExportFieldTypes.LongNumeric)]
        public long Label { get; set; }

        /// <summary>
        /// Gets or sets subject prefix value in a message.
        /// </summary>
        [ExportField("Email\\Standard", ExportFieldTypes.String, "SubjPrefix")]
        public string SubjectPrefix { get; set; }

        /// <summary>
        /// Gets or sets whether the appointment is all day event.
        /// </summary>
        [ExportField("Email\\Meeting", ExportFieldTypes.Boolean, "IsAllDayEvnt")]
        public bool IsAllDayEvent { get; set; }

        /// <summary>
        /// Gets or sets whether meeting is a recurring meeting.
        /// </summary>
        [ExportField("Email\\Meeting", ExportFieldTypes.Boolean)]
        public bool IsRecurring { get; set; }

        /// <summary>
        /// Gets or sets the recurrence type of a meeting.
        /// </summary>
        [ExportField("Email\\Meeting", ExportFieldTypes.String, "RecurrType")]
        public string RecurrenceType { get; set; }

        /// <summary>
        /// Gets or sets the recurrence pattern of a meeting.
        /// </summary>
        [ExportField("Email\\Meeting", ExportFieldTypes.String, "RecurrPattrn")]
        public string RecurrencePattern { get; set; }

        /// <summary>
        /// Gets or sets the status of the meeting.
        /// </summary>
        [ExportField("Email\\Meeting", ExportFieldTypes.String, "MeetingStats")]
        public string MeetingStatus { get; set; }

        /// <summary>
        /// Gets or sets meeting message resources.
        /// </summary>
        [ExportField("Email\\Meeting", ExportFieldTypes.String)]
        public string Resources { get; set; }

        /// <summary>
        /// Gets or sets the appointment type of a meeting.
        /// </summary>
        [ExportField("Email\\Meeting", ExportFieldTypes.String, "ApptType")]
        public string AppointmentType { get; set; }

        /// <summary>
        /// Gets or sets the display name of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String)]
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the business address of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String, "BusAddress")]
        public string BusinessAddress { get; set; }

        /// <summary>
        /// Gets or sets the business phone number of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String, "BusPhone")]
        public string BusinessPhone { get; set; }

        /// <summary>
        /// Gets or sets the business2 phone number of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String, "BusPhone2")]
        public string BusinessPhone2 { get; set; }

        /// <summary>
        /// Gets or sets the company name of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String)]
        public string Company { get; set; }

        /// <summary>
        /// Gets or sets the home address of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String)]
        public string HomeAddress { get; set; }

        /// <summary>
        /// Gets or sets the cellular phone number of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String, "CellPhone")]
        public string CellularPhone { get; set; }

        /// <summary>
        /// Gets or sets the government id of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String)]
        public string GovernmentId { get; set; }

        /// <summary>
        /// Gets or sets the department name of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String, "DeptName")]
        public string DepartmentName { get; set; }

        /// <summary>
        /// Gets or sets the manager name of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String)]
        public string ManagerName { get; set; }

        /// <summary>
        /// Gets or sets the email address of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String, "ContactEml")]
        public string ContactEmail { get; set; }

        /// <summary>
        /// Gets or sets the second email address of a contact.
        /// </summary>
        [ExportField("Email\\Contact", ExportFieldTypes.String, "ContactEml2")]
        public string ContactEmail2 { get; set; }

        /// <summary>
        /// Gets or sets the type for a journal in a journal entry.
        /// </summary>
        [ExportField("Email\\Journal", ExportFieldTypes.String)]
        public string JournalType { get; set; }

        /// <summary>
        /// Gets or sets the type description for a journal in a journal entry.
        /// </summary>
        [ExportField("Email\\Journal", ExportFieldTypes.String, "JrnlTypeDesc")]
        public string JournalTypeDescription { get; set; }

        /// <summary>
        /// Gets or sets the delegato name of a task.
        /// </summary>
        [ExportField("Email\\Task", ExportFieldTypes.String)]
        public string Delegator { get; set; }

        /// <summary>
        /// Gets or sets the owner name of a task.
        /// </summary>
        [ExportField("Email\\Task", ExportFieldTypes.String)]
        public string Owner { get; set; }

        /// <summary>
        /// Gets or sets the status of a task.
        /// </summary>
        [ExportField("Email\\Task", ExportFieldTypes.String)]
        public string TaskStatus { get; set; }

        /// <summary>
        /// Gets or sets the distribution list member names.
        /// </summary>
        [ExportField("Email\\DistributionList", ExportFieldTypes.String, "DistListMbrs")]
        public string DistributionListMembers { get; set; }

        #endregion Email
        /// <summary>
        /// this is a temporary holder of IxvaroUri through Iteration loop, 
        /// ALLWAYS set this property to null or empty string before next use.
        /// </summary>
        public string IxvaroFileUri { get; set; }

        /// <summary>
        /// Initialized inline so callers can add entries without a null check.
        /// </summary>
        public List<CustomProp> CustomProps { get; set; } = new List<CustomProp>();

        /// <summary>
        /// The setter is private, so the dictionary instance is never replaced from outside the
        /// class; only its contents change. Each key is a tag field name and each value is the
        /// count exported for that tag.
        /// </summary>
        public IDictionary<string, int> TagFields { get; private set; } = new Dictionary<string, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportLoadFileDocument" /> class.
        /// </summary>
        public ExportLoadFileDocument()
        {
            // Documents are written to the target by default unless something later turns this
            // off.
            WriteToTarget = true;
            // String fields start as "" so that GetValue returns empty cells instead of null. This
            // keeps the load-file writer from having to handle null values. Fields not listed
            // here, such as EdFolderPath, ContainerPath, SourceFile and the ET_ strings, stay null
            // until they are assigned.
            Application = "";
            Attach = "";
            AttachData = "";
            AttachList = "";
            AttachParent = "";
            AttachRange = "";
            Author = "";
            BCC = "";
            Case = "";
            Categories = "";
            CC = "";
            Client = "";
            Comments = "";
            CompositeName = "";
            ConversationId = "";
            ConversationIndex = "";
            ConversationTopic = "";
            Custodian = "";
            Directory = "";
            DupData = "";
            DupCustNames = "";
            DupCustPaths = "";
            DupParentName = "";
            DupParentPath = "";
            EmailClient = "";
            EmailSubject = "";
            EntryId = "";
            ExportNativeFileTitle = "";
            ExportTextFileTitle = "";
            ExportNumber = "";
            FamilyHash = "";
            FileDescription = "";
            FileExtension = "";
            FileName = "";
            FileUri = "";
            From = "";
            FromDomain = "";
            Hash = "";
            Headers = "";
            Importance = "";
            InReplyToId = "";
            IntMsgId = "";
            Keywords = "";
            Languages = "";
            LastAuthor = "";
            Location = "";
            Md5Hash = "";
            MimeType = "";
            MsgClass = "";
            NativeFilePath = "";
            Optional = "";
            Organization = "";
            Organizer = "";
            Password = "";
            ExportSubDirectory = "";
            Required = "";
            Revision = "";
            Sensitivity = "";
            Session = "";
            Sha1Hash = "";
            Source = "";
            // NativeFilePath is assigned a second time here; it has no effect beyond the earlier
            // assignment.
            NativeFilePath = "";
            Subject = "";
            Tags = "";
            Template = "";
            Text = "";
            TextSource = "";
            Title = "";
            To = "";
            Uid = "";
            FlagStatus = "";
            SubjectPrefix = "";
            RecurrenceType = "";
            RecurrencePattern = "";
            MeetingStatus = "";
            Resources = "";
            AppointmentType = "";
            DisplayName = "";
            BusinessAddress = "";
            BusinessPhone = "";
            BusinessPhone2 = "";
            Company = "";
            HomeAddress = "";
            CellularPhone = "";
            GovernmentId = "";
            DepartmentName = "";
            ManagerName = "";
            ContactEmail = "";
            ContactEmail2 = "";
            JournalType = "";
            JournalTypeDescription = "";
            Delegator = "";
            Owner = "";
            TaskStatus = "";
            DistributionListMembers = "";
            Imei = "";
            DailyThreadId = "";
            MasterThreadId = "";
            ContactFrom = "";
            ContactTo = "";
            CallDuration = "";
            SourcePhoneNumbers = "";
            CommunicationStatus = "";
        }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        /// <param name="exportField">The export field.</param>
        /// <returns></returns>
        public string GetValue(ExportField exportField)
        {
            // The single-argument overload always converts dates to UTC and uses the sortable "s"
            // format.
            return GetValue(exportField, TimeZoneInfo.Utc.Id);
        }

        /// <summary>
        /// The timeZoneId is compared against TimeZoneInfo.Utc.Id in FormatDate, so passing that id
        /// means no conversion takes place. Any other id is handed to Util.TimeZones.UtcToTimeZone.
        /// </summary>
        public string GetValue(ExportField exportField, string timeZoneId, string dateTimeFormat = "s")
        {
            return GetValueByCategory(exportField, timeZoneId, dateTimeFormat);
        }

        #region Private Members

        /// <summary>
        /// Runs once per type, before the first instance is created or any static member is used.
        /// It prepares the export field metadata that the ExportField attributes describe.
        /// </summary>
        static ExportLoadFileDocument()
        {
            SetupExportFieldInfo();
        }

        private string GetGeneralFieldsValue(ExportField exportField, string timeZoneId, string dateTimeFormat)
        {
            // Names are matched exactly and case-sensitively against exportField.Name. Any name
            // not listed falls to the default and exports as an empty string, so a new property
            // needs its own case here before it can appear in a load file.
            switch (exportField.Name)
            {
                case "EdaId":
                    return EdaId.ToString();
                case "DupId":
                    return DupId.ToString();
                case "Title":
                    return Title;
                case "Label":
                    return Label.ToString();
                case "Owner":
                    return Owner;
                case "GUID":
                    // GUID is always uppercased here and, unlike the parent and source Guids
                    // below, has no empty check, so an unset value prints as zeros.
                    return GUID.ToString().ToUpper();
                case "Case":
                    return Case;
                case "Size":
                    return Size.ToString();
                case "Sent":
                    // A null date exports as an empty string. A set date is converted into the
                    // requested zone and format by FormatDate.
                    return Sent != null ? FormatDate(Sent.Value, timeZoneId, dateTimeFormat) : "";
                case "Hash":
                    return Hash;
                case "Tags":
                    return Tags;
                case "From":
                    return From;
                case "Imei":
                    return Imei;
                case "ParentDocumentGuid":
                    // An empty Guid is exported as an empty cell instead of a string of zeros. Set
                    // Guids are uppercased to match the GUID column.
                    return ParentDocumentGuid != Guid.Empty ? ParentDocumentGuid.ToString().ToUpper() : string.Empty;
                case "SourceDocumentGuid":
                    return SourceDocumentGuid != Guid.Empty ? SourceDocumentGuid.ToString().ToUpper() : string.Empty;
                case "FamilyParentDocumentGuid":
                    return FamilyParentDocumentGuid != Guid.Empty ? FamilyParentDocumentGuid.ToString().ToUpper() : string.Empty;
                case "ET_InclusiveReason":
                    return ET_InclusiveReason;
                case "Uid":
                    return Uid;
                case "BCC":
                    return BCC;
                case "ExportNumber":
                    return ExportNumber;
                case "DupCustNames":
                    return DupCustNames;
                case "DupCustPaths":
                    return DupCustPaths;
                case "BrainspaceId":
                    return BrainspaceId.ToString();
                case "ET_MessageId":
                    return ET_MessageId;
                case "HasDuplicate":
                    // Boolean fields are written as "1" or "0" across the export, never as True or
                    // False.
                    return HasDuplicate ? "1" : "0";
                case "IsSuspectExt":
                    // The explicit comparison with true lets this line accept a nullable flag,
                    // with null exported as "0".
                    return IsSuspectExt == true ? "1" : "0";
                case "IsAttachment":
                    return IsAttachment ? "1" : "0";
                case "AttachParent":
                    return AttachParent;
                case "Organization":
                    return Organization;
                case "EmailSubject":
                    return this.EmailSubject;
                case "DelivReceipt":
                    return this.DelivReceipt ? "1" : "0";
                case "ET_Inclusive":
                    return this.ET_Inclusive ? "1" : "0";
                case "ContactEmail":
                    return this.ContactEmail;
                case "ET_IsMessage":
                    return this.ET_IsMessage ? "1" : "0";
                case "GovernmentId":
                    return this.GovernmentId;
                case "EdFolderPath":
                    return this.EdFolderPath;
                case "CallDuration":
                    return this.CallDuration;
                case "Imported":
                    return Imported != null ? FormatDate(Imported.Value, timeZoneId, dateTimeFormat) : "";
                case "FileType":
                    return this.FileType.ToString();
                case "MimeType":
                    return this.MimeType;
                case "FileName":
                    // The name is passed through ToSafeWindowsFileName before export, so the value
                    // can differ from the stored FileName. FileName is set to "" in the
                    // constructor, so the method is not called on null unless a later assignment
                    // puts null there.
                    return FileName.ToSafeWindowsFileName();
                case "Received":
                    return Received != null ? FormatDate(Received.Value, timeZoneId, dateTimeFormat) : "";
                case "CodePage":
                    return CodePage.ToString();
                case "TextSize":
                    return TextSize.ToString();
                case "Password":
                    return Password;
                case "Sha1Hash":
                    return Sha1Hash;
                case "Comments":
                    return Comments;
                case "Keywords":
                    return Keywords;
                case "Template":
                    return Template;
                case "Revision":
                    return Revision;
                case "Optional":
                    return Optional;
                case "IntMsgId":
                    return IntMsgId;
                case "MsgClass":
                    return MsgClass;
                case "Location":
                    return Location;
                case "Required":
                    return Required;
                case "ND_Score":
                    return ND_Score.ToString();
                case "FlagIcon":
                    return FlagIcon.ToString();
                case "Client":
                    return Client;
                case "Source":
                    return Source;
                case "IsNist":
                    return IsNist ? "1" : "0";
                case "Author":
                    return Author;
                case "Attach":
                    return Attach;
                case "UnRead":
                    return UnRead ? "1" : "0";
                case "UnSent":
                    return UnSent ? "1" : "0";
                case "Custodian":
                    return Custodian;
                case "Languages":
                    return Languages;
                case "LastPrint":
                    return LastPrint != null ? FormatDate(LastPrint.Value, timeZoneId, dateTimeFormat) : "";
                case "Encrypted":
                    return Encrypted ? "1" : "0";
                case "Decrypted":
                    return Decrypted ? "1" : "0";
                case "Resources":
                    return Resources;
                case "Delegator":
                    return Delegator;
                case "Directory":
                    return Directory;
                case "IconIndex":
                    return IconIndex.ToString();
                case "Organizer":
                    return Organizer;
                case "ET_Indent":
                    return this.ET_Indent.ToString();
                case "ND_Master":
                    return this.ND_Master.ToString();
                case "IsPrivate":
                    return this.IsPrivate ? "1" : "0";
                case "FlagDueBy":
                    return FlagDueBy != null ? FormatDate(FlagDueBy.Value, timeZoneId, dateTimeFormat) : "";
                case "ContactTo":
                    return this.ContactTo;
                case "Session":
                    return Session;
                case "HasText":
                    return this.HasText ? "1" : "0";
                case "Md5Hash":
                    return Md5Hash;
                case "IsEmail":
                    return this.IsEmail ? "1" : "0";
                case "FileUri":
                    return FileUri;
                case "Subject":
                    return Subject;
                case "Created":
                    return Created != null ? FormatDate(Created.Value, timeZoneId, dateTimeFormat) : "";
                case "LastMod":
                    return LastMod != null ? FormatDate(LastMod.Value, timeZoneId, dateTimeFormat) : "";
                case "EntryId":
                    return EntryId;
                case "Headers":
                    return Headers;
                case "Company":
                    return Company;
                case "CompressedSize":
                    return CompressedSize.ToString();
                case "HasAttachments":
                    return this.HasAttachments ? "1" : "0";
                case "AppointmentEnd":
                    return AppointmentEnd != null ? FormatDate(this.AppointmentEnd.Value, timeZoneId, dateTimeFormat) : "";
                case "ConversationId":
                    return ConversationId;
                case "ET_ThreadIndex":
                    return ET_ThreadIndex;
                case "RecurrenceType":
                    return RecurrenceType;
                case "BusinessPhone2":
                    return BusinessPhone2;
                case "DepartmentName":
                    return DepartmentName;
                case "MasterThreadId":
                    return MasterThreadId;
                case "DupParentName":
                    return DupParentName;
                case "DupParentPath":
                    return DupParentPath;
                case "ContainerPath":
                    return ContainerPath;
                case "IsArchiveItem":
                    return this.IsArchiveItem ? "1" : "0";
                case "FileExtension":
                    return FileExtension;
                case "HasHiddenText":
                    return HasHiddenText ? "1" : "0";
                case "ET_ThreadSize":
                    return this.ET_ThreadSize.ToString();
                case "ET_ThreadSort":
                    return this.ET_ThreadSort.ToString();
                case "SubjectPrefix":
                    return this.SubjectPrefix;
                case "IsAllDayEvent":
                    return this.IsAllDayEvent ? "1" : "0";
                case "IsRecurring":
                    return this.IsRecurring ? "1" : "0";
                case "BusinessPhone":
                    return this.BusinessPhone;
                case "CellularPhone":
                    return this.CellularPhone;
                case "MeetingStatus":
                    return this.MeetingStatus;
                case "ContactEmail2":
                    return this.ContactEmail2;
                case "DailyThreadId":
                    return this.DailyThreadId;
                case "ExportNativeFileSize":
                    return this.ExportNativeFileSize.ToString();
                case "DateFilterUpperBound":
                    return this.DateFilterUpperBound != null ? FormatDate(this.DateFilterUpperBound.Value, timeZoneId, dateTimeFormat) : "";
                case "DateFilterLowerBound":
                    return this.DateFilterLowerBound != null ? FormatDate(this.DateFilterLowerBound.Value, timeZoneId, dateTimeFormat) : "";
                case "FileDescription":
                    return this.FileDescription;
                case "IsCompoundChild":
                    return this.IsCompoundChild ? "1" : "0";
                case "IsCompound":
                    return this.IsCompound ? "1" : "0";
                case "HasHiddenSheets":
                    return this.HasHiddenSheets ? "1" : "0";
                case "HasHiddenSlides":
                    return this.HasHiddenSlides ? "1" : "0";
                case "HasSpeakerNotes":
                    return this.HasSpeakerNotes ? "1" : "0";
                case "AppointmentStart":
                    return AppointmentStart != null ? FormatDate(this.AppointmentStart.Value, timeZoneId, dateTimeFormat) : "";
                case "AppointmentType":
                    return this.AppointmentType;
                case "BusinessAddress":
                    return this.BusinessAddress;
                case "ContactFrom":
                    return this.ContactFrom;
                case "SourcePhoneNumbers":
                    return this.SourcePhoneNumbers;
                case "CommunicationStatus":
                    return this.CommunicationStatus;
                case "IxvaroFileUri":
                    // IxvaroFileUri is a per-iteration holder, so the exported value is whatever the
                    // loop last assigned to it.
                    return IxvaroFileUri;
                case "TextSource":
                    return TextSource;
                case "SourceFile":
                    return SourceFile;
                case "AttachList":
                    return this.AttachList;
                case "Categories":
                    return this.Categories;
                case "DateSource":
                    // DateSource is an enum, so it exports by its member name, even though its
                    // ExportField attribute marks it as a String.
                    return this.DateSource.ToString();
                case "TaskStatus":
                    return this.TaskStatus;
                case "LastAuthor":
                    return this.LastAuthor;
                case "FromDomain":
                    return this.FromDomain;
                case "Importance":
                    return this.Importance;
                case "FlagStatus":
                    return this.FlagStatus;
                case "MsgDeleted":
                    return this.MsgDeleted ? "1" : "0";
                case "IsDuplicate":
                    return this.IsDuplicate ? "1" : "0";
                case "AttachRange":
                    return this.AttachRange;
                case "ManagerName":
                    return this.ManagerName;
                case "HasComments":
                    return this.HasComments ? "1" : "0";
                case "Application":
                    return this.Application;
                case "EmailClient":
                    return this.EmailClient;
                case "ReadReceipt":
                    return this.ReadReceipt ? "1" : "0";
                case "Sensitivity":
                    return this.Sensitivity;
                case "InReplyToId":
                    return this.InReplyToId;
                case "HomeAddress":
                    return this.HomeAddress;
                case "ET_ParentId":
                    return this.ET_ParentId;
                case "ET_ThreadId":
                    return this.ET_ThreadId;
                case "ND_IsMaster":
                    return this.ND_IsMaster ? "1" : "0";
                case "DisplayName":
                    return this.DisplayName;
                case "JournalType":
                    return this.JournalType;
                case "IsEmailAttachment":
                    return this.IsEmailAttachment ? "1" : "0";
                case "HasTrackedChanges":
                    return this.HasTrackedChanges ? "1" : "0";
                case "HasHiddenRowsCols":
                    return this.HasHiddenRowsCols ? "1" : "0";
                case "ConversationTopic":
                    return this.ConversationTopic;
                case "ConversationIndex":
                    return this.ConversationIndex;
                case "RecurrencePattern":
                    return this.RecurrencePattern;
                case "CommunicationType":
                    return this.CommunicationType.ToString();
                case "To":
                    return this.To;
                case "CC":
                    return this.CC;
                case "JournalTypeDescription":
                    return this.JournalTypeDescription;
                case "DistributionListMembers":
                    return this.DistributionListMembers;
                // Unknown or misspelled field names produce an empty cell rather than an
                // exception. This keeps an export from stopping on a single bad field.
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Every date column goes through this method, so the time zone and the format are applied
        /// the same way everywhere. Callers check for null before calling, and a missing date
        /// becomes an empty string.
        /// </summary>
        private static string FormatDate(DateTime date, string timeZoneId, string dateTimeFormat)
        {
            // Dates are treated as UTC and converted only when another zone is asked for. Asking
            // for the UTC id skips the conversion entirely, so the stored value is formatted as it
            // is. The default format "s" is the sortable pattern, so a date prints as
            // 2020-03-01T14:05:00.
            return (timeZoneId == TimeZoneInfo.Utc.Id ? date : VELMELIA.GenUtils.Util.TimeZones.UtcToTimeZone(date, timeZoneId)).ToString(dateTimeFormat);
        }
        private string GetCustomFieldValue(ExportField exportField, string timeZoneId, string dateTimeFormat)
        {
            // A custom field with a null or empty component list produces an empty cell instead of
            // failing. Either case is treated the same way.
            if (exportField.ComponentExportFields == null || !exportField.ComponentExportFields.Any())
                return string.Empty;

            var resultBuilder = new StringBuilder();
            foreach (var componentField in exportField.ComponentExportFields)
            {
                // The delimiter is written only once something is already in the builder, so no
                // delimiter ever leads the result. The check is on the text length, not on the
                // loop position, so empty leading values shift where the first delimiter falls.
                if (resultBuilder.Length > 0)
                {
                    resultBuilder.Append(exportField.CustomFieldDelimiter);
                }
                // Each component is resolved through GetValueByCategory again, so a component can
                // itself be a Tags field or another Custom field. Nested Custom fields recurse
                // with no depth limit, so a field that lists itself among its own components would
                // never finish.
                resultBuilder.Append(GetValueByCategory(componentField, timeZoneId, dateTimeFormat));
            }

            // Components are joined in the order of ComponentExportFields, with the delimiter
            // placed only between values. For example, three components "A", "", "C" with
            // delimiter ";" give "A;;C". Because the check is on the builder length, a leading
            // empty component adds no delimiter: "", "B" gives "B", not ";B".
            return resultBuilder.ToString();
        }
        /// <summary>
        /// FieldCategory decides where the value comes from: a document property, the tag count
        /// dictionary, or a combination of other fields. An unknown category yields an empty string
        /// rather than an error.
        /// </summary>
        private string GetValueByCategory(ExportField exportField, string timeZoneId, string dateTimeFormat)
        {
            switch (exportField.FieldCategory)
            {
                case FieldCategory.General:
                    return GetGeneralFieldsValue(exportField, timeZoneId, dateTimeFormat);
                case FieldCategory.Tags:
                    // Tag fields are looked up by the export field name in TagFields, and the
                    // stored count is written as text.
                    return GetDictonaryValue(this.TagFields, exportField.Name);
                case FieldCategory.Custom:
                    return GetCustomFieldValue(exportField, timeZoneId, dateTimeFormat);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The key must not be null, because ContainsKey on a Dictionary throws for a null key.
        /// </summary>
        private string GetDictonaryValue<T>(IDictionary<string, T> dictonary, string key)
        {
            // A tag with no entry yields an empty string, not "0". Because of this, a missing tag
            // stays distinguishable from a tag counted as zero.
            if (!dictonary.ContainsKey(key))
            {
                return string.Empty;
            }
            return dictonary[key].ToString();
        }
        #endregion
    }
}
