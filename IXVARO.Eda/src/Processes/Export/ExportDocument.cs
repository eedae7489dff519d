using IXVARO.Eda.Models;
using IXVARO.EdaData.Communication;
using IXVARO.FileIdentification;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Processes.Export
{
    /// <summary>
    /// Encapsulates the complete set of all properties and data associated with a document that is to be exported to a load file.
    /// </summary>
    public class ExportDocument
    {

        /// <summary>
        /// When exporting data in a subset of exported fields (fewer than the complete set of all fields), 
        /// this flag enables the export thread to force an export (overwriting any existing file) for selected documents that are missing a specific 
        /// subset of required native and/or text files.
        /// </summary>
        public bool ForceOverwrite { get; set; }

        /// <summary>
        /// Path for extracted data associated with this document.
        /// </summary>
        //----------------------------------------------------------------
        public string AttachData { get; set; }

        /// <summary>
        /// True if this document has been converted.
        /// </summary>
        //----------------------------------------------------------------
        public bool Converted { get; set; }

        /// <summary>
        /// True if this document has been extracted.
        /// </summary>
        //----------------------------------------------------------------
        public bool Extracted { get; set; }

        /// <summary>
        /// Path to the native file of this document's extracted (or converted) content.
        /// </summary>
        //----------------------------------------------------------------
        public string ExtractedNativeFilePath { get; set; }

        /// <summary>
        /// Logical inventory Pid for this document.
        /// </summary>
        //----------------------------------------------------------------
        public int InventoryPid { get; set; }

        /// <summary>
        /// DocIdOut for this document.
        /// </summary>
        //----------------------------------------------------------------
        public Guid SourceDocumentGuid { get; set; }

        /// <summary>
        /// Pid for this document's family group.
        /// </summary>
        //----------------------------------------------------------------
        public int FamilyPid { get; set; }

        /// <summary>
        /// Pid for the document.
        /// </summary>
        //----------------------------------------------------------------
        public int Pid { get; set; }

        /// <summary>
        /// DocIdOut of this document's parent.
        /// </summary>
        //----------------------------------------------------------------
        public Guid ParentDocumentGuid { get; set; }

        /// <summary>
        /// 0-based depth relative to the root of the document's family.
        /// </summary>
        //----------------------------------------------------------------
        public int Level { get; set; }

        /// <summary>
        /// EDA-assigned hash of the document's family group, suitable for use as a volume delimiter if desired.
        /// </summary>
        //----------------------------------------------------------------
        public string FamilyHash { get; set; }

        public MessageFormats MessageFormat { get; set; }

        /// <summary>
        /// Category of the document.
        /// </summary>
        //----------------------------------------------------------------
        public FileCategory FileCat { get; set; }

        /// <summary>
        /// Category of the document's parent.
        /// </summary>
        //----------------------------------------------------------------
        public FileCategory ParentCat { get; set; }

        /// <summary>
        /// Category of the document's direct parent.
        /// </summary>
        public FileCategory Originator { get; set; }

        /// <summary>
        /// CustodianId for the document's custodian.
        /// </summary>
        //----------------------------------------------------------------
        public int CustodianId { get; set; }

        /// <summary>
        /// DirectoryId of the directory the document came from.
        /// </summary>
        //----------------------------------------------------------------
        public int DirectoryId { get; set; }

        /// <summary>
        /// SourceId of the source of the document.
        /// </summary>
        //----------------------------------------------------------------
        public int SourceId { get; set; }

        /// <summary>
        /// Path to the original root of the source of the document.
        /// </summary>
        public string SourcePath { get; set; }

        /// <summary>
        /// ContainerId within the containing source.
        /// </summary>
        //----------------------------------------------------------------
        public int ContainerId { get; set; }

        /// <summary>
        /// MailStoreId if the document is a mail store member.
        /// </summary>
        //----------------------------------------------------------------
        public int MailStoreId { get; set; }

        /// <summary>
        /// Mail store filename (excluding path).
        /// </summary>
        //----------------------------------------------------------------
        public string MailStoreFilename { get; set; }

        public FileCategory MailStoreCat { get; set; }

        /// <summary>
        /// (Str)Ordinal#? + CustFileName for snippets
        /// </summary>
        public string CompositeName { get; set; }

        public string ExportRootDirectory { get; set; }
        public string ExportSubDirectory { get; set; }

        public string ExportTextFileTitle { get; set; }
        public string ExportNativeFileTitle { get; set; }
        /// <summary>
        /// The short name keeps the exported column within MaxShortAliasLength characters; the
        /// property name alone would be longer.
        /// </summary>
        [ExportField(".General\\Export", ExportFieldTypes.LongNumeric, "NtvFileSize")]
        public long ExportNativeFileSize { get; set; }
        public string OrigExt { get; set; }
        public string ExportTiffFileTitle { get; set; }

        public bool NativeFileExists { get; set; }
        public bool TextFileExists { get; set; }
        public bool TiffFileExists { get; set; }

        /// <summary>
        /// Text content associated with the document.
        /// </summary>
        
        //----------------------------------------------------------------
        public string Text { get; set; }

        /// <summary>
        /// True if the Text property is a file path to existing text.
        /// </summary>
        //----------------------------------------------------------------
        public bool TextIsFile { get; set; }

        /// <summary>
        /// Structured content headers (forensically significant) for the current document.
        /// </summary>
        internal string ContentHeaders { get; set; }

        /// <summary>
        /// MD5 Hash of the text associated with the document.
        /// </summary>
        //----------------------------------------------------------------
        public string TextHash { get; set; }

        /// <summary>
        /// True if the document is to be a placeholder (no native).
        /// </summary>
        //----------------------------------------------------------------
        public bool IsPlaceholder { get; set; }

        /// <summary>
        /// True if the native file for the document has been exported from the source.
        /// </summary>
        //----------------------------------------------------------------
        public bool NativeFileExported { get; set; }

        /// <summary>
        /// True if the text file for the document has been exported from the source.
        /// </summary>
        //----------------------------------------------------------------
        public bool TextFileExported { get; set; }

        /// <summary>
        /// Value of the importance flag (email only).
        /// </summary>
        //----------------------------------------------------------------
        public int ImportanceValue { get; set; }

        /// <summary>
        /// Value of the sensitivity flag (email only).
        /// </summary>
        //----------------------------------------------------------------
        public int SensitivityValue { get; set; }

        //----------------------------------------------------------------
        /// <summary>
        /// True if this document should even be considered in the load file.
        /// </summary>
        public bool WriteToTarget { get; set; }
        //----------------------------------------------------------------

        /// <summary>
        /// The Id of the DataExportLocation that the document is exported to.
        /// </summary>
        public int ExportLocationId { get; set; }

        /// <summary>
        /// The path to the native file that is exported (or converted) for this document.
        /// </summary>
        public string NativeFilePath { get; set; }

        /// <summary>
        /// Ordinal placed on this document during the research stage for later reordering.
        /// </summary>
        public int Ordinal { get; set; }


        /// <summary>
        /// The database primary key IxvaroParentDupId for this document used to create the relationship between
        /// the document and its count entries in IxvaroDatasetExplode and IxvaroXExplode tables.
        /// </summary>
        public int IxvaroParentDupId { get; set; }

        #region Document Metadata

        [ExportField(".General\\Analysis", ExportFieldTypes.String)]
        public string Languages { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean)]
        public bool Encrypted { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean)]
        public bool Decrypted { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.String)]
        public string Password { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean)]
        public bool HasText { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.LongNumeric)]
        public long TextSize { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.String)]
        public string TextSource { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean, "IsComm")]
        public bool IsCommunication { get { return FileCat.IsCommunication(); } }
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean)]
        public bool IsEmail { get { return FileCat.IsEmail(); } }
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean, "IsEmailAtt")]
        public bool IsEmailAttachment
        {
            get
            {
                // The result is computed once and cached, so later changes to CompositeName or
                // ParentCat are not reflected.
                if (!_isEmailAttachment.HasValue)
                {
                    // CompositeName is a '?'-separated chain of names from the outermost container
                    // down to this item. The last segment is the document itself and is skipped,
                    // so only its ancestors decide the result. Example:
                    // "a.pst?Inbox?msg1.msg?report.pdf" is an email attachment because "msg1.msg"
                    // precedes the final segment.
                    var parts = CompositeName.Split('?');
                    // An HTML ancestor counts only when the direct parent is not a communication,
                    // so HTML bodies of emails are not taken as attachments. With a single
                    // segment, Take(0) yields nothing and the result is false.
                    _isEmailAttachment = parts.Take(parts.Length - 1).Any(x => x.IsEmailExtension() || (x.IsHtmlExtension() && ParentCat.IsCommunication() == false));
                }

                return _isEmailAttachment.Value;
            }
        }
        [ExportField(".General\\Analysis", ExportFieldTypes.Boolean, "IsArcItem")]
        public bool IsArchiveItem { get { return Originator.IsArchive(); } }
        [ExportField(".General\\Analysis", ExportFieldTypes.String)]
        public string Hash { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.LongNumeric)]
        public long Size { get; set; }
        [ExportField(".General\\Analysis", ExportFieldTypes.Numeric)]
        public int FileType { get; set; }

        /// <summary>
        /// Pid of the original master for duplicates.
        /// </summary>
        [ExportField(".General\\Duplicates", ExportFieldTypes.Numeric)]
        public int DupId { get; set; }
        [ExportField(".General\\Duplicates", ExportFieldTypes.Boolean, "IsDup")]
        public bool IsDuplicate { get; set; }
        [ExportField(".General\\Duplicates", ExportFieldTypes.Boolean, "HasDup")]
        public bool HasDuplicate { get; set; }
        [ExportField(".General\\Duplicates", ExportFieldTypes.String)]
        public string DupCustNames { get; set; }
        [ExportField(".General\\Duplicates", ExportFieldTypes.String)]
        public string DupCustPaths { get; set; }
        [ExportField(".General\\Duplicates", ExportFieldTypes.String, "DupPrntName")]
        public string DupParentName { get; set; }
        [ExportField(".General\\Duplicates", ExportFieldTypes.String, "DupPrntPath")]
        public string DupParentPath { get; set; }

        /// <summary>
        /// Consolidated string with information about duplicates (duplicate parent path and name, etc...).
        /// </summary>
        public string DupData { get; set; }

        /// <summary>
        /// Indicates whether DupData should be exported.
        /// </summary>
        public bool ReExportDupData { get; set; }


        /// <summary>
        /// True if the hash value of the document's native file is included in the NIST NSLR Hash Database.
        /// </summary>
        public bool IsNist { get; set; }

        [ExportField(".General\\Review", ExportFieldTypes.String)]
        public string Tags { get; set; }
        public int BrainspaceId { get; set; }

        #endregion

        #region Standard Fields

        /// <summary>
        /// Pid for the document.
        /// Primary Key for the document in the database.
        /// </summary>
        [ExportField(".General", ExportFieldTypes.Numeric)]
        public int EdaId { get; set; }
        [ExportField(".General", ExportFieldTypes.Guid)]
        public Guid GUID { get; set; }
        [ExportField(".General", ExportFieldTypes.Guid)]
        public Guid FamilyParentDocumentGuid { get; set; }
        [ExportField(".General", ExportFieldTypes.String, "ExportNo")]
        public string ExportNumber { get; set; }
        [ExportField(".General", ExportFieldTypes.String)]
        public string Uid { get; set; }
        [ExportField(".General", ExportFieldTypes.DateTime)]
        public DateTime? Imported { get; set; }
        [ExportField(".General", ExportFieldTypes.String)]
        public string EdFolderPath { get; set; }

        /// <summary>
        /// Error message if the document could not be exported.  Will cause the export routine to fail.
        /// </summary>
        public string ErrorMessage { get; set; }

        #endregion

        #region Locations

        [ExportField(".General\\Locations", ExportFieldTypes.String, "ContainPath")]
        public string ContainerPath { get; set; }
        [ExportField(".General\\Locations", ExportFieldTypes.String)]
        public string Directory { get; set; }
        [ExportField(".General\\Locations", ExportFieldTypes.String, "FileExt")]
        public string FileExtension { get; set; }
        [ExportField(".General\\Locations", ExportFieldTypes.Boolean, "IsSuspectExt")]
        public bool? IsSuspectExt { get; set; }
        [ExportField(".General\\Locations", ExportFieldTypes.String)]
        public string FileUri { get; set; }
        [ExportField(".General\\Locations", ExportFieldTypes.String)]
        public string FileName { get; set; }
        [ExportField(".General\\Locations", ExportFieldTypes.String)]
        public string SourceFile { get; set; }

        #endregion

        [ExportField(".General\\Relationships", ExportFieldTypes.Boolean, "HasAttach")]
        public bool HasAttachments { get; set; }

        [ExportField(".General\\Relationships", ExportFieldTypes.Boolean)]
        public bool IsAttachment { get; set; }

        [ExportField(".General\\Relationships", ExportFieldTypes.String)]
        public string AttachList { get; set; }

        [ExportField(".General\\Relationships", ExportFieldTypes.String)]
        public string AttachRange { get; set; }

        [ExportField(".General\\Relationships", ExportFieldTypes.String)]
        public string AttachParent { get; set; }

        #region Email 

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string EmailSubject { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string EmailClient { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.DateTime)]
        public DateTime? Sent { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.DateTime)]
        public DateTime? Received { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string From { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string FromDomain { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string To { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string CC { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string BCC { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string Attach { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.Boolean)]
        public bool UnRead { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.Boolean)]
        public bool UnSent { get; set; }
  
        [ExportField("Email\\Standard", ExportFieldTypes.Boolean)]
        public bool ReadReceipt { get; set; }
        
        [ExportField("Email\\Standard", ExportFieldTypes.Boolean)]
        public bool DelivReceipt { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string Importance { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string Sensitivity { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string EntryId { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.LongNumeric)]
        public long CodePage { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string InReplyToId { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string IntMsgId { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string MsgClass { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.String)]
        public string Headers { get; set; }

        [ExportField("Email\\Standard", ExportFieldTypes.LongNumeric)]
        public long IconIndex { get; set; }

        #endregion

        #region Email Meeting 

        [ExportField("Email\\Meeting", ExportFieldTypes.DateTime, "ApptStart")]
        public DateTime? AppointmentStart { get; set; }

        [ExportField("Email\\Meeting", ExportFieldTypes.DateTime, "ApptEnd")]
        public DateTime? AppointmentEnd { get; set; }

        [ExportField("Email\\Meeting", ExportFieldTypes.String)]
        public string Organizer { get; set; }

        [ExportField("Email\\Meeting", ExportFieldTypes.String)]
        public string Location { get; set; }

        [ExportField("Email\\Meeting", ExportFieldTypes.String)]
        public string Required { get; set; }

        [ExportField("Email\\Meeting", ExportFieldTypes.String)]
        public string Optional { get; set; }

        #endregion

        #region Email Threading

        [ExportField("Email\\Threading", ExportFieldTypes.String, "ConvTopic")]
        public string ConversationTopic { get; set; }

        [ExportField("Email\\Threading", ExportFieldTypes.String, "ConvIndex")]
        public string ConversationIndex { get; set; }

        [ExportField("Email\\Threading", ExportFieldTypes.String, "ConvId")]
        public string ConversationId { get; set; }

        /// <summary>
        /// True if the document is "conceptually inclusive" in the message or attachment thread.
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.Boolean)]
        public bool ET_Inclusive { get; set; }

        /// <summary>
        /// String with information about why the document is inclusive.
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.String, "ET_IncReason")]
        public string ET_InclusiveReason { get; set; }

        /// <summary>
        /// True if the document is a message (non-attachment).
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.Boolean)]
        public bool ET_IsMessage { get; set; }

        /// <summary>
        /// Unique Id for the current message in a message thread.
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.String)]
        public string ET_MessageId { get; set; }

        /// <summary>
        /// Unique Id for the parent message in a message thread.
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.String)]
        public string ET_ParentId { get; set; }

        /// <summary>
        /// Thread Id of the current document.
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.String, "ET_ThrdId")]
        public string ET_ThreadId { get; set; }
        
        /// <summary>
        /// Dotted hex string representing the document's position in its message thread.
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.String, "ET_ThrdIndex")]
        public string ET_ThreadIndex { get; set; }

        /// <summary>
        /// Number of documents in the current message thread.
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.Numeric, "ET_ThrdSize")]
        public int ET_ThreadSize { get; set; }

        /// <summary>
        /// Ordinal placed on the current document during the analysis phase of the export.
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.Numeric, "ET_ThrdSort")]
        public int ET_ThreadSort { get; set; }

        /// <summary>
        /// Level in the overall email relationship tree (1 is the root).
        /// </summary>
        [ExportField("Email\\Threading", ExportFieldTypes.Numeric, "ET_Indent")]
        public int ET_Indent { get; set; }
        #endregion

        #region Near Duplicate

        [ExportField("Near Duplicate", ExportFieldTypes.Numeric, "ND_Master")]
        public int ND_Master { get; set; }
        [ExportField("Near Duplicate", ExportFieldTypes.Boolean, "ND_IsMaster")]
        public bool ND_IsMaster { get; set; }
        [ExportField("Near Duplicate", ExportFieldTypes.Numeric, "ND_Score")]
        public int ND_Score { get; set; }

        #endregion

        [ExportField("Communication", ExportFieldTypes.String, "CommType")]
        public CommunicationType CommunicationType { get; set; }
        [ExportField("Communication", ExportFieldTypes.String, "Imei")]
        public string Imei { get; set; }
        [ExportField("Communication", ExportFieldTypes.String, "DailyThrdId")]
        public string DailyThreadId { get; set; }
        [ExportField("Communication", ExportFieldTypes.String, "MasterThrdId")]
        public string MasterThreadId { get; set; }
        [ExportField("Communication", ExportFieldTypes.String, "ContactFrom")]
        public string ContactFrom { get; set; }
        [ExportField("Communication", ExportFieldTypes.String, "ContactTo")]
        public string ContactTo { get; set; }
        [ExportField("Communication", ExportFieldTypes.String, "CallDuration")]
        public string CallDuration { get; set; }
        [ExportField("Communication", ExportFieldTypes.String, "SrcPhoneNo")]
        public string SourcePhoneNumbers { get; set; }
        [ExportField("Communication", ExportFieldTypes.String, "CommStatus")]
        public string CommunicationStatus { get; set; }
        [ExportField("Communication", ExportFieldTypes.Boolean, "MsgDeleted")]
        public bool MsgDeleted { get; set; }



        /// <summary>
        /// Returns the full path to the document's native or source file.
        /// If CompositeName is filled in, takes precedence.
        /// </summary>
        public string FullPath
        {
            // Embedded items (Level above 0) use the composite container chain instead of the
            // plain file name, so the path names where the item was found.
            get { return Directory.CombinePathSafe(Level > 0 ? CompositeName : FileName); }
        }

        /// <summary>
        /// Replaces the extension of the native file title and records the new extension without
        /// its leading dot. An empty extension leaves the title with no extension.
        /// </summary>
        public void ChangeTargetExtension(string newExtension)
        {
            // FileExtension is stored without a dot, while the title gets exactly one dot added
            // below; this prevents "..msg".
            if (newExtension.StartsWith("."))
                newExtension = newExtension.Substring(1);

            FileExtension = newExtension;
            // A ".NTV" title keeps that extension and gets the new one appended, for example
            // "0001.ntv" becomes "0001.ntv.pdf". Any other extension is replaced.
            if (ExportNativeFileTitle.GetFileExtensionSafe().ToUpper() != ".NTV")
                ExportNativeFileTitle = ExportNativeFileTitle.StripExtension();
            if (!String.IsNullOrEmpty(newExtension))
                ExportNativeFileTitle = ExportNativeFileTitle + '.' + newExtension;
        }

        private bool? _isEmailAttachment;
        public static IEnumerable<ExportField> AllFields { get; private set; }
        public static Dictionary<string, string> AllCategories { get; private set; }
        public static Dictionary<string, string> SystemShortNames { get; private set; }
        public bool IsFamilyDuplicate { get; set; }

        /// <summary>
        /// Runs once per AppDomain, before any static member is read, so AllFields, AllCategories
        /// and SystemShortNames are filled before ExportField.ShortAlias reads them.
        /// </summary>
        static ExportDocument()
        {
            SetupExportFieldInfo();
        }

        /// <summary>
        /// Initializes a new Document instance.
        /// </summary>
        public ExportDocument()
        {
            #region Set Default String Values to "" Instead of NULL

            // Every document is included in the load file unless a later step clears this flag.
            WriteToTarget = true;
            // Strings start empty so exporters can write them without null checks. Properties not
            // listed here, such as SourcePath, ContentHeaders and DupData, still start as null.
            Attach = "";
            AttachList = "";
            AttachParent = "";
            AttachRange = "";
            BCC = "";
            CC = "";
            CompositeName = "";
            ContainerPath = "";
            ConversationId = "";
            ConversationIndex = "";
            ConversationTopic = "";
            Directory = "";
            DupCustNames = "";
            DupCustPaths = "";
            DupParentName = "";
            DupParentPath = "";
            EmailClient = "";
            EmailSubject = "";
            EntryId = "";
            ExportNativeFileTitle = "";
            ExportTextFileTitle = "";
            ExportTiffFileTitle = "";
            ExportNumber = "";
            ExportRootDirectory = "";
            FamilyHash = "";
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
            Languages = "";
            Location = "";
            MsgClass = "";
            NativeFilePath = "";
            Optional = "";
            Organizer = "";
            Password = "";
            ExportSubDirectory = "";
            Required = "";
            Sensitivity = "";
            SourceFile = "";
            Tags = "";
            Text = "";
            TextHash = "";
            TextSource = "";
            To = "";
            Uid = "";

            ET_InclusiveReason = "";
            ET_ThreadIndex = "";
            ET_MessageId = "";
            ET_ParentId = "";
            ET_ThreadId = "";

            MailStoreFilename = "";

            ErrorMessage = "";

            EdFolderPath = "";

            #endregion
        }

        protected static void SetupExportFieldInfo()
        {
            // Reflects over ExportLoadFileDocument rather than this class, so attributed
            // properties declared on that type are also catalogued.
            var properties = typeof(ExportLoadFileDocument).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            
            var allFields = new List<ExportField>();
            var allCats = new Dictionary<string, string>();
            var allShortNames = new Dictionary<string, string>();

            foreach (var p in properties)
            {
                // Matches the exact attribute type only, so a subclass of ExportFieldAttribute
                // would not be picked up.
                var attr = p.GetCustomAttributes(true).FirstOrDefault(a => a.GetType() == typeof(ExportFieldAttribute)) as ExportFieldAttribute;
                if (attr != null)
                {
                    // Every attributed property gets FieldCategory.General. The category text from
                    // the attribute goes only into AllCategories.
                    allFields.Add(new ExportField() { Name = p.Name, FieldType = attr.Type, FieldCategory = FieldCategory.General });
                    // A short name is recorded only when a category exists. A property declared
                    // twice with the same name would make Add throw and fail the static
                    // constructor.
                    if (!String.IsNullOrEmpty(attr.Category))
                    {
                        allCats.Add(p.Name, attr.Category);
                        if (!String.IsNullOrWhiteSpace(attr.ShortName))
                        {
                            allShortNames.Add(p.Name, attr.ShortName);
                        }
                    }
                }
            }

            // The collections are assigned only after they are fully built, so no partial
            // catalogue is published.
            AllFields = allFields;
            AllCategories = allCats;
            SystemShortNames = allShortNames;
        }


        // Temporary convenience code.
        [System.Diagnostics.Conditional("DEBUG")]
        public static void GenerateFieldSwitch()
        {
            var sb = new StringBuilder();
            sb.AppendLine("switch (exportField.Name)");
            sb.AppendLine("{");
            foreach (var f in AllFields)
            {
                sb.Append(String.Format("    case \"{0}\" : ", f.Name));
                if (f.FieldType == ExportFieldTypes.DateTime)
                    sb.AppendLine(String.Format("return {0}.HasValue ? {0}.Value.ToString(dateTimeFormat) : \"\";", f.Name));
                else if (f.FieldType == ExportFieldTypes.Boolean)
                    sb.AppendLine(String.Format("return {0} ? \"1\" : \"0\";", f.Name));
                else if (f.FieldType == ExportFieldTypes.Numeric || f.FieldType == ExportFieldTypes.LongNumeric)
                    sb.AppendLine(String.Format("return {0}.ToString();", f.Name));
                else
                    sb.AppendLine(String.Format("return {0};", f.Name));
            }
            sb.AppendLine("    default: return \"\";");
            sb.AppendLine("}");

            Console.WriteLine(sb.ToString());
        }
    }
}
