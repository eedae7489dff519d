-- Explore (early data analysis) part of a case database: the tables, views and procedure the
-- engine's own SQL reads and writes (its repositories, 048, and its processes and models, 016, as
-- well as the EDA integration, 002). First the tables the portal's jobs reach through the IXVARO
-- adapter (014), the EDA integration (002) and the interop (077): properties (schema version),
-- import sessions, custodians, sources, inventory items and their content, e-document, e-mail and
-- appointment metadata, and export items; then the rest in the order of the engine's jobs. Columns
-- and types follow what the repositories read and bind and what the writers insert. The review
-- schema ([review]) and then the document delete ([dbo].[DeleteDocumentsForJobId]) come last. The
-- TAR job parameters (JobParameters_Insert/_Update) are not written.
-- Columns read as non-null get a default so the engine's inserts may leave them out.
-- The list types the repositories bind; the IXVARO part of the case may already hold IntList.
IF TYPE_ID(N'[dbo].[IntList]') IS NULL
    CREATE TYPE [dbo].[IntList] AS TABLE ([Value] INT NULL);
IF TYPE_ID(N'[dbo].[StringList]') IS NULL
    CREATE TYPE [dbo].[StringList] AS TABLE ([Value] NVARCHAR(4000) NULL);
IF TYPE_ID(N'[dbo].[GuidList]') IS NULL
    CREATE TYPE [dbo].[GuidList] AS TABLE ([Value] UNIQUEIDENTIFIER NULL);

CREATE TABLE [dbo].[CaseProperties] (
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [PK_CaseProperties] PRIMARY KEY,
    [Value] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CaseProperties_Value] DEFAULT (N''),
    [LastMod] DATETIME NOT NULL CONSTRAINT [DF_CaseProperties_LastMod] DEFAULT (GETUTCDATE()),
    [System] BIT NOT NULL CONSTRAINT [DF_CaseProperties_System] DEFAULT (0),
    [Flags] INT NOT NULL CONSTRAINT [DF_CaseProperties_Flags] DEFAULT (0)
);

CREATE TABLE [dbo].[ImportSessions] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ImportSessions] PRIMARY KEY,
    [Label] NVARCHAR(255) NOT NULL CONSTRAINT [DF_ImportSessions_Label] DEFAULT (N''),
    [Description] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ImportSessions_Description] DEFAULT (N''),
    [Creator] NVARCHAR(255) NOT NULL CONSTRAINT [DF_ImportSessions_Creator] DEFAULT (N''),
    [Created] DATETIME NOT NULL CONSTRAINT [DF_ImportSessions_Created] DEFAULT (GETUTCDATE())
);

CREATE TABLE [dbo].[Custodians] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Custodians] PRIMARY KEY,
    [Order] INT NOT NULL CONSTRAINT [DF_Custodians_Order] DEFAULT (0),
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Custodians_Name] DEFAULT (N''),
    [Description] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Custodians_Description] DEFAULT (N''),
    [Creator] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Custodians_Creator] DEFAULT (N''),
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Custodians_Created] DEFAULT (GETUTCDATE()),
    [LastMod] DATETIME NOT NULL CONSTRAINT [DF_Custodians_LastMod] DEFAULT (GETUTCDATE()),
    [DeletePending] INT NOT NULL CONSTRAINT [DF_Custodians_DeletePending] DEFAULT (0),
    [UfdrPhoneNumbers] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Custodians_UfdrPhoneNumbers] DEFAULT (N'')
);

CREATE TABLE [dbo].[Sources] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Sources] PRIMARY KEY,
    [Label] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Sources_Label] DEFAULT (N''),
    [Type] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Sources_Type] DEFAULT (N''),
    [Input] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Sources_Input] DEFAULT (N''),
    [Description] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Sources_Description] DEFAULT (N''),
    [Creator] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Sources_Creator] DEFAULT (N''),
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Sources_Created] DEFAULT (GETUTCDATE()),
    [InventoryCstdnId] INT NOT NULL CONSTRAINT [DF_Sources_InventoryCstdnId] DEFAULT (0),
    [ImportSessionId] INT NOT NULL CONSTRAINT [DF_Sources_ImportSessionId] DEFAULT (0),
    [InventoryFailureMessage] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Sources_InventoryFailureMessage] DEFAULT (N''),
    [AnalysisState] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Sources_AnalysisState] DEFAULT (N''),
    [SourceState] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Sources_SourceState] DEFAULT (N''),
    [InventoryState] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Sources_InventoryState] DEFAULT (N''),
    [ExcludedFolders] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Sources_ExcludedFolders] DEFAULT (N''),
    [UfdrPhoneNumbers] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Sources_UfdrPhoneNumbers] DEFAULT (N''),
    [Inventoried] INT NOT NULL CONSTRAINT [DF_Sources_Inventoried] DEFAULT (0),
    [Analyzed] INT NOT NULL CONSTRAINT [DF_Sources_Analyzed] DEFAULT (0),
    [AnalysisYield] INT NOT NULL CONSTRAINT [DF_Sources_AnalysisYield] DEFAULT (0),
    [Duplicates] INT NOT NULL CONSTRAINT [DF_Sources_Duplicates] DEFAULT (0),
    [Nisted] INT NOT NULL CONSTRAINT [DF_Sources_Nisted] DEFAULT (0),
    [Mailstores] INT NOT NULL CONSTRAINT [DF_Sources_Mailstores] DEFAULT (0),
    [Archives] INT NOT NULL CONSTRAINT [DF_Sources_Archives] DEFAULT (0),
    [ArchiveFiles] INT NOT NULL CONSTRAINT [DF_Sources_ArchiveFiles] DEFAULT (0),
    [Emails] INT NOT NULL CONSTRAINT [DF_Sources_Emails] DEFAULT (0),
    [EmailAttachments] INT NOT NULL CONSTRAINT [DF_Sources_EmailAttachments] DEFAULT (0),
    [CustomFileHashes] INT NOT NULL CONSTRAINT [DF_Sources_CustomFileHashes] DEFAULT (0),
    [ForensicImages] INT NOT NULL CONSTRAINT [DF_Sources_ForensicImages] DEFAULT (0),
    [ForensicImageAttachments] INT NOT NULL CONSTRAINT [DF_Sources_ForensicImageAttachments] DEFAULT (0),
    [AnalysisFailures] INT NOT NULL CONSTRAINT [DF_Sources_AnalysisFailures] DEFAULT (0),
    [Exceptions] INT NOT NULL CONSTRAINT [DF_Sources_Exceptions] DEFAULT (0),
    [Errors] INT NOT NULL CONSTRAINT [DF_Sources_Errors] DEFAULT (0),
    [Failures] INT NOT NULL CONSTRAINT [DF_Sources_Failures] DEFAULT (0),
    [Count] INT NOT NULL CONSTRAINT [DF_Sources_Count] DEFAULT (0),
    [FamilyCount] INT NOT NULL CONSTRAINT [DF_Sources_FamilyCount] DEFAULT (0),
    [FilterExclusions] INT NOT NULL CONSTRAINT [DF_Sources_FilterExclusions] DEFAULT (0),
    [FileTypeExclusions] INT NOT NULL CONSTRAINT [DF_Sources_FileTypeExclusions] DEFAULT (0),
    [Exported] INT NOT NULL CONSTRAINT [DF_Sources_Exported] DEFAULT (0),
    [ExportErrors] INT NOT NULL CONSTRAINT [DF_Sources_ExportErrors] DEFAULT (0),
    [InventorySize] BIGINT NOT NULL CONSTRAINT [DF_Sources_InventorySize] DEFAULT (0),
    [AnalysisYieldSize] BIGINT NOT NULL CONSTRAINT [DF_Sources_AnalysisYieldSize] DEFAULT (0),
    [DuplicatesSize] BIGINT NOT NULL CONSTRAINT [DF_Sources_DuplicatesSize] DEFAULT (0),
    [NistedSize] BIGINT NOT NULL CONSTRAINT [DF_Sources_NistedSize] DEFAULT (0),
    [Size] BIGINT NOT NULL CONSTRAINT [DF_Sources_Size] DEFAULT (0),
    [FamilySize] BIGINT NOT NULL CONSTRAINT [DF_Sources_FamilySize] DEFAULT (0),
    [FilterExclusionsSize] BIGINT NOT NULL CONSTRAINT [DF_Sources_FilterExclusionsSize] DEFAULT (0),
    [FileTypeExclusionsSize] BIGINT NOT NULL CONSTRAINT [DF_Sources_FileTypeExclusionsSize] DEFAULT (0),
    [ExportedSize] BIGINT NOT NULL CONSTRAINT [DF_Sources_ExportedSize] DEFAULT (0)
);

CREATE TABLE [dbo].[InventoryItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_InventoryItems] PRIMARY KEY,
    [GUID] UNIQUEIDENTIFIER NOT NULL CONSTRAINT [DF_InventoryItems_GUID] DEFAULT (NEWID()),
    [Analyzed] BIT NOT NULL CONSTRAINT [DF_InventoryItems_Analyzed] DEFAULT (0),
    [AnalysisFailed] BIT NOT NULL CONSTRAINT [DF_InventoryItems_AnalysisFailed] DEFAULT (0),
    [Duplicate] INT NOT NULL CONSTRAINT [DF_InventoryItems_Duplicate] DEFAULT (0),
    [IxvaroParentDupId] INT NOT NULL CONSTRAINT [DF_InventoryItems_IxvaroParentDupId] DEFAULT (0),
    [Nist] INT NOT NULL CONSTRAINT [DF_InventoryItems_Nist] DEFAULT (0),
    [CustomFileHash] INT NULL,
    [MetaType] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_MetaType] DEFAULT (0),
    [Originator] INT NOT NULL CONSTRAINT [DF_InventoryItems_Originator] DEFAULT (0),
    [ParentCat] INT NOT NULL CONSTRAINT [DF_InventoryItems_ParentCat] DEFAULT (0),
    [FileCat] INT NOT NULL CONSTRAINT [DF_InventoryItems_FileCat] DEFAULT (0),
    [SourceId] INT NOT NULL CONSTRAINT [DF_InventoryItems_SourceId] DEFAULT (0),
    [CustodianId] INT NOT NULL CONSTRAINT [DF_InventoryItems_CustodianId] DEFAULT (0),
    [DirectoryId] INT NOT NULL CONSTRAINT [DF_InventoryItems_DirectoryId] DEFAULT (0),
    [Filename] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryItems_Filename] DEFAULT (N''),
    [CompositeName] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryItems_CompositeName] DEFAULT (N''),
    [CompositeUri] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryItems_CompositeUri] DEFAULT (N''),
    [DocUri] NVARCHAR(MAX) NULL,
    [Hid] HIERARCHYID NULL,
    [CompressedSize] BIGINT NOT NULL CONSTRAINT [DF_InventoryItems_CompressedSize] DEFAULT (0),
    [Size] BIGINT NOT NULL CONSTRAINT [DF_InventoryItems_Size] DEFAULT (0),
    [Uuid] NVARCHAR(255) NOT NULL CONSTRAINT [DF_InventoryItems_Uuid] DEFAULT (N''),
    [MailStoreId] INT NOT NULL CONSTRAINT [DF_InventoryItems_MailStoreId] DEFAULT (0),
    [ContainerId] INT NOT NULL CONSTRAINT [DF_InventoryItems_ContainerId] DEFAULT (0),
    [InventoryPid] INT NOT NULL CONSTRAINT [DF_InventoryItems_InventoryPid] DEFAULT (0),
    [FamilyPid] INT NOT NULL CONSTRAINT [DF_InventoryItems_FamilyPid] DEFAULT (0),
    [Pid] INT NOT NULL CONSTRAINT [DF_InventoryItems_Pid] DEFAULT (0),
    [Lvl] INT NOT NULL CONSTRAINT [DF_InventoryItems_Lvl] DEFAULT (0),
    [EmbedOffset] INT NOT NULL CONSTRAINT [DF_InventoryItems_EmbedOffset] DEFAULT (0),
    [HasChildren] BIT NOT NULL CONSTRAINT [DF_InventoryItems_HasChildren] DEFAULT (0),
    [IdentStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_IdentStatus] DEFAULT (0),
    [MetaStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_MetaStatus] DEFAULT (0),
    [DigestStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_DigestStatus] DEFAULT (0),
    [ListingStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_ListingStatus] DEFAULT (0),
    [ContentStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_ContentStatus] DEFAULT (0),
    [LangIdStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_LangIdStatus] DEFAULT (0),
    [NistStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_NistStatus] DEFAULT (0),
    [OcrStatus] TINYINT NULL,
    [ContentPresent] BIT NOT NULL CONSTRAINT [DF_InventoryItems_ContentPresent] DEFAULT (0),
    [ContentAbstract] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryItems_ContentAbstract] DEFAULT (N''),
    [Encrypted] BIT NOT NULL CONSTRAINT [DF_InventoryItems_Encrypted] DEFAULT (0),
    [Decrypted] BIT NOT NULL CONSTRAINT [DF_InventoryItems_Decrypted] DEFAULT (0),
    [Password] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryItems_Password] DEFAULT (N''),
    [IndexId] INT NOT NULL CONSTRAINT [DF_InventoryItems_IndexId] DEFAULT (0),
    [IndexStorageId] INT NOT NULL CONSTRAINT [DF_InventoryItems_IndexStorageId] DEFAULT (0),
    [IndexStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_IndexStatus] DEFAULT (0),
    [Hash] NVARCHAR(255) NOT NULL CONSTRAINT [DF_InventoryItems_Hash] DEFAULT (N''),
    [Md5Hash] NVARCHAR(255) NOT NULL CONSTRAINT [DF_InventoryItems_Md5Hash] DEFAULT (N''),
    [Sha1Hash] NVARCHAR(255) NOT NULL CONSTRAINT [DF_InventoryItems_Sha1Hash] DEFAULT (N''),
    [EmailHashVersion] INT NOT NULL CONSTRAINT [DF_InventoryItems_EmailHashVersion] DEFAULT (0),
    [FileType] INT NOT NULL CONSTRAINT [DF_InventoryItems_FileType] DEFAULT (0),
    [FileTypeDesc] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryItems_FileTypeDesc] DEFAULT (N''),
    [MimeType] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryItems_MimeType] DEFAULT (N''),
    [Platform] BIGINT NOT NULL CONSTRAINT [DF_InventoryItems_Platform] DEFAULT (0),
    [ContentType] BIGINT NOT NULL CONSTRAINT [DF_InventoryItems_ContentType] DEFAULT (0),
    [StorageMethod] BIGINT NOT NULL CONSTRAINT [DF_InventoryItems_StorageMethod] DEFAULT (0),
    [FsCreated] DATETIME NULL,
    [FsLastMod] DATETIME NULL,
    [FsLastAccessed] DATETIME NULL,
    [FsAttributes] INT NOT NULL CONSTRAINT [DF_InventoryItems_FsAttributes] DEFAULT (0),
    [DateFilterLowerBound] DATETIME NULL,
    [DateFilterUpperBound] DATETIME NULL,
    [IsExportable] BIT NOT NULL CONSTRAINT [DF_InventoryItems_IsExportable] DEFAULT (0),
    [DeletePending] INT NOT NULL CONSTRAINT [DF_InventoryItems_DeletePending] DEFAULT (0),
    [Created] DATETIME NOT NULL CONSTRAINT [DF_InventoryItems_Created] DEFAULT (GETUTCDATE()),
    [IsFilterable] BIT NULL,
    [IsFiltered] BIT NULL,
    [IsFilteredFamily] BIT NULL,
    [FamilyCount] INT NOT NULL CONSTRAINT [DF_InventoryItems_FamilyCount] DEFAULT (0),
    [FamilySize] BIGINT NOT NULL CONSTRAINT [DF_InventoryItems_FamilySize] DEFAULT (0),
    [IsCompound] BIT NULL,
    [IsCompoundChild] BIT NULL,
    [ReviewPriorityId] INT NOT NULL CONSTRAINT [DF_InventoryItems_ReviewPriorityId] DEFAULT (0),
    [DedupStatus] TINYINT NOT NULL CONSTRAINT [DF_InventoryItems_DedupStatus] DEFAULT (0),
    [DocExt] NVARCHAR(MAX) NULL,
    [IsSuspectExt] BIT NULL,
    [ExtractedNativeFilePath] NVARCHAR(MAX) NULL,
    [FamilyLowerDate] DATETIME NULL,
    [FamilyUpperDate] DATETIME NULL,
    [RecalcFamily] BIT NOT NULL CONSTRAINT [DF_InventoryItems_RecalcFamily] DEFAULT (0)
);

CREATE TABLE [dbo].[ContentItems] (
    [InventoryId] INT NOT NULL CONSTRAINT [DF_ContentItems_InventoryId] DEFAULT (0),
    [Content] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ContentItems_Content] DEFAULT (N''),
    [Source] INT NOT NULL CONSTRAINT [DF_ContentItems_Source] DEFAULT (0),
    [ContentSize] BIGINT NOT NULL CONSTRAINT [DF_ContentItems_ContentSize] DEFAULT (0),
    [FileStorage] BIT NOT NULL CONSTRAINT [DF_ContentItems_FileStorage] DEFAULT (0),
    [Headers] NVARCHAR(MAX) NULL,
    [EmailThreadStatus] TINYINT NULL,
    [NearDupeStatus] TINYINT NULL
);

CREATE TABLE [dbo].[EDocuments] (
    [InventoryId] INT NOT NULL CONSTRAINT [DF_EDocuments_InventoryId] DEFAULT (0),
    [FsTitle] NVARCHAR(MAX) NULL,
    [FsSubject] NVARCHAR(MAX) NULL,
    [FsCategory] NVARCHAR(MAX) NULL,
    [FsKeywords] NVARCHAR(MAX) NULL,
    [FsComments] NVARCHAR(MAX) NULL,
    [FsSource] NVARCHAR(MAX) NULL,
    [FsAuthor] NVARCHAR(MAX) NULL,
    [FsRevision] INT NOT NULL CONSTRAINT [DF_EDocuments_FsRevision] DEFAULT (0),
    [DocTitle] NVARCHAR(MAX) NULL,
    [DocSubject] NVARCHAR(MAX) NULL,
    [DocCategory] NVARCHAR(MAX) NULL,
    [DocKeywords] NVARCHAR(MAX) NULL,
    [DocComments] NVARCHAR(MAX) NULL,
    [DocOrganization] NVARCHAR(MAX) NULL,
    [DocSource] NVARCHAR(MAX) NULL,
    [DocApplicationName] NVARCHAR(MAX) NULL,
    [DocTemplate] NVARCHAR(MAX) NULL,
    [DocAuthor] NVARCHAR(MAX) NULL,
    [DocLastAuthor] NVARCHAR(MAX) NULL,
    [DocRevision] INT NOT NULL CONSTRAINT [DF_EDocuments_DocRevision] DEFAULT (0),
    [DocCreated] DATETIME NULL,
    [DocLastMod] DATETIME NULL,
    [DocLastPrint] DATETIME NULL,
    [DateSource] TINYINT NOT NULL CONSTRAINT [DF_EDocuments_DateSource] DEFAULT (0),
    [DocHasComments] BIT NULL,
    [DocHasTrackedChanges] BIT NULL,
    [DocHasHiddenRowsCols] BIT NULL,
    [DocHasHiddenSheets] BIT NULL,
    [DocHasHiddenText] BIT NULL,
    [DocHasHiddenSlides] BIT NULL,
    [DocHasSpeakerNotes] BIT NULL,
    [DocHasImages] BIT NOT NULL CONSTRAINT [DF_EDocuments_DocHasImages] DEFAULT (0),
    [PropXml] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[Emails] (
    [InventoryId] INT NOT NULL CONSTRAINT [DF_Emails_InventoryId] DEFAULT (0),
    [UnRead] BIT NOT NULL CONSTRAINT [DF_Emails_UnRead] DEFAULT (0),
    [UnSent] BIT NOT NULL CONSTRAINT [DF_Emails_UnSent] DEFAULT (0),
    [ReadReceipt] BIT NOT NULL CONSTRAINT [DF_Emails_ReadReceipt] DEFAULT (0),
    [DelivReceipt] BIT NOT NULL CONSTRAINT [DF_Emails_DelivReceipt] DEFAULT (0),
    [IsPrivate] BIT NOT NULL CONSTRAINT [DF_Emails_IsPrivate] DEFAULT (0),
    [IsInsert] BIT NOT NULL CONSTRAINT [DF_Emails_IsInsert] DEFAULT (0),
    [IsEmailDescendant] BIT NOT NULL CONSTRAINT [DF_Emails_IsEmailDescendant] DEFAULT (0),
    [Importance] TINYINT NOT NULL CONSTRAINT [DF_Emails_Importance] DEFAULT (0),
    [Sensitivity] TINYINT NOT NULL CONSTRAINT [DF_Emails_Sensitivity] DEFAULT (0),
    [FlagIcon] TINYINT NOT NULL CONSTRAINT [DF_Emails_FlagIcon] DEFAULT (0),
    [Label] BIGINT NOT NULL CONSTRAINT [DF_Emails_Label] DEFAULT (0),
    [IconIndex] BIGINT NOT NULL CONSTRAINT [DF_Emails_IconIndex] DEFAULT (0),
    [CodePage] BIGINT NOT NULL CONSTRAINT [DF_Emails_CodePage] DEFAULT (0),
    [Subject] NVARCHAR(MAX) NULL,
    [From] NVARCHAR(MAX) NULL,
    [Domain] NVARCHAR(MAX) NULL,
    [To] NVARCHAR(MAX) NULL,
    [CC] NVARCHAR(MAX) NULL,
    [BCC] NVARCHAR(MAX) NULL,
    [Attach] NVARCHAR(MAX) NULL,
    [EmailClient] NVARCHAR(MAX) NULL,
    [EntryId] NVARCHAR(MAX) NULL,
    [ConversationTopic] NVARCHAR(MAX) NULL,
    [ConversationIndex] NVARCHAR(MAX) NULL,
    [ConversationID] NVARCHAR(44) NULL,
    [InReplyToID] NVARCHAR(MAX) NULL,
    [IntMsgId] NVARCHAR(MAX) NULL,
    [MsgClass] NVARCHAR(MAX) NULL,
    [Headers] NVARCHAR(MAX) NULL,
    [ContentHash] NVARCHAR(MAX) NULL,
    [Sent] DATETIME NULL,
    [Received] DATETIME NULL,
    [LastVerbExecutionTime] DATETIME NULL,
    [FlagDueBy] DATETIME NULL,
    [Categories] NVARCHAR(MAX) NULL,
    [Keywords] NVARCHAR(MAX) NULL,
    [SubjectPrefix] NVARCHAR(MAX) NULL,
    [LastVerbExecuted] NVARCHAR(MAX) NULL,
    [FlagStatus] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[EmailAppointments] (
    [InventoryId] INT NOT NULL CONSTRAINT [DF_EmailAppointments_InventoryId] DEFAULT (0),
    [IsAllDayEvent] BIT NOT NULL CONSTRAINT [DF_EmailAppointments_IsAllDayEvent] DEFAULT (0),
    [IsRecurring] BIT NOT NULL CONSTRAINT [DF_EmailAppointments_IsRecurring] DEFAULT (0),
    [Organizer] NVARCHAR(MAX) NULL,
    [Location] NVARCHAR(MAX) NULL,
    [Required] NVARCHAR(MAX) NULL,
    [Optional] NVARCHAR(MAX) NULL,
    [AppointmentStart] DATETIME NULL,
    [AppointmentEnd] DATETIME NULL,
    [RecurrenceType] NVARCHAR(MAX) NULL,
    [RecurrencePattern] NVARCHAR(MAX) NULL,
    [MeetingStatus] NVARCHAR(MAX) NULL,
    [Resources] NVARCHAR(MAX) NULL,
    [AppointmentType] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[ExportItems] (
    [ExportId] INT NOT NULL CONSTRAINT [DF_ExportItems_ExportId] DEFAULT (0),
    [InventoryItemID] INT NOT NULL CONSTRAINT [DF_ExportItems_InventoryItemID] DEFAULT (0),
    [IsExported] BIT NOT NULL CONSTRAINT [DF_ExportItems_IsExported] DEFAULT (0),
    [FileUri] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ExportItems_FileUri] DEFAULT (N''),
    [ExpandedCountExpected] INT NOT NULL CONSTRAINT [DF_ExportItems_ExpandedCountExpected] DEFAULT (0),
    [ExpandedCountActual] INT NOT NULL CONSTRAINT [DF_ExportItems_ExpandedCountActual] DEFAULT (0),
    [ErrorCount] INT NOT NULL CONSTRAINT [DF_ExportItems_ErrorCount] DEFAULT (0),
    [ExportNumber] NVARCHAR(MAX) NULL,
    [ExportPath] NVARCHAR(MAX) NULL,
    [ForceOverwrite] BIT NULL,
    [ExportLocationId] INT NULL,
    [OtherData] NVARCHAR(MAX) NULL,
    [WriteToTarget] BIT NULL,
    [ExportNativeFileTitle] NVARCHAR(MAX) NULL,
    [ExportTextFileTitle] NVARCHAR(MAX) NULL,
    [SourceFile] NVARCHAR(MAX) NULL,
    [AttachData] NVARCHAR(MAX) NULL,
    [DupData] NVARCHAR(MAX) NULL,
    [LangData] NVARCHAR(MAX) NULL,
    [TagData] NVARCHAR(MAX) NULL,
    [TextHash] NVARCHAR(MAX) NULL,
    [IsApiExported] BIT NOT NULL CONSTRAINT [DF_ExportItems_IsApiExported] DEFAULT (0),
    [Ordinal] INT NOT NULL CONSTRAINT [DF_ExportItems_Ordinal] DEFAULT (0),
    [ExportDate] DATETIME NULL,
    [NativeFileSize] BIGINT NULL
);

-- Case open, sessions and jobs, inventory and analysis: activities, agent instances, processing
-- sessions, the job and work queues, directories, mail stores and the extra item metadata the
-- analyzer writes; exceptions, the case cache and named time stamps.
CREATE TABLE [dbo].[Activities] (
    [ActivityId] INT NOT NULL CONSTRAINT [PK_Activities] PRIMARY KEY,
    [Label] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Activities_Label] DEFAULT (N''),
    [LastUpdated] DATETIME NOT NULL CONSTRAINT [DF_Activities_LastUpdated] DEFAULT (GETUTCDATE()),
    [PropertiesEx] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Activities_PropertiesEx] DEFAULT (N''),
    [QueueLastValidated] DATETIME NOT NULL CONSTRAINT [DF_Activities_QueueLastValidated] DEFAULT (GETUTCDATE()),
    [Running] BIT NOT NULL CONSTRAINT [DF_Activities_Running] DEFAULT (0),
    [StatusDesc] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Activities_StatusDesc] DEFAULT (N'')
);

CREATE TABLE [dbo].[AgentInstances] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_AgentInstances] PRIMARY KEY,
    [AgentType] NVARCHAR(255) NULL,
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_AgentInstances_AgentUid] DEFAULT (N''),
    [Creator] NVARCHAR(255) NULL
);

CREATE TABLE [dbo].[ProcessingSessions] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ProcessingSessions] PRIMARY KEY,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_ProcessingSessions_Created] DEFAULT (GETUTCDATE()),
    [Description] NVARCHAR(MAX) NULL,
    [LastUpdated] DATETIME NOT NULL CONSTRAINT [DF_ProcessingSessions_LastUpdated] DEFAULT (GETUTCDATE()),
    [SessionState] NVARCHAR(50) NOT NULL CONSTRAINT [DF_ProcessingSessions_SessionState] DEFAULT (N''),
    [SessionType] NVARCHAR(50) NOT NULL CONSTRAINT [DF_ProcessingSessions_SessionType] DEFAULT (N'')
);

CREATE TABLE [dbo].[ProcessingSessionItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ProcessingSessionItems] PRIMARY KEY,
    [ImportSessionId] INT NOT NULL CONSTRAINT [DF_ProcessingSessionItems_ImportSessionId] DEFAULT (0),
    [InventoryItemId] INT NOT NULL CONSTRAINT [DF_ProcessingSessionItems_InventoryItemId] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_ProcessingSessionItems_ProcSessId] DEFAULT (0),
    [SourceId] INT NOT NULL CONSTRAINT [DF_ProcessingSessionItems_SourceId] DEFAULT (0)
);

CREATE TABLE [dbo].[Jobs] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Jobs] PRIMARY KEY,
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Jobs_AgentUid] DEFAULT (N''),
    [Attempts] INT NOT NULL CONSTRAINT [DF_Jobs_Attempts] DEFAULT (0),
    [Config] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Jobs_Config] DEFAULT (N''),
    [ErrorMessage] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Jobs_ErrorMessage] DEFAULT (N''),
    [Locked] BIT NOT NULL CONSTRAINT [DF_Jobs_Locked] DEFAULT (0),
    [Parameter] INT NOT NULL CONSTRAINT [DF_Jobs_Parameter] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_Jobs_ProcSessId] DEFAULT (0),
    [Timestamp] DATETIME NOT NULL CONSTRAINT [DF_Jobs_Timestamp] DEFAULT (GETUTCDATE()),
    [Type] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Jobs_Type] DEFAULT (N'')
);

CREATE TABLE [dbo].[InventoryQueueItems] (
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_InventoryQueueItems_AgentUid] DEFAULT (N''),
    [Attempts] INT NOT NULL CONSTRAINT [DF_InventoryQueueItems_Attempts] DEFAULT (0),
    [CfgId] INT NOT NULL CONSTRAINT [DF_InventoryQueueItems_CfgId] DEFAULT (0),
    [ErrorMessage] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryQueueItems_ErrorMessage] DEFAULT (N''),
    [LocalTo] NVARCHAR(50) NOT NULL CONSTRAINT [DF_InventoryQueueItems_LocalTo] DEFAULT (N''),
    [Locked] BIT NOT NULL CONSTRAINT [DF_InventoryQueueItems_Locked] DEFAULT (0),
    [ProcessState] INT NOT NULL CONSTRAINT [DF_InventoryQueueItems_ProcessState] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_InventoryQueueItems_ProcSessId] DEFAULT (0),
    [SourceId] INT NOT NULL CONSTRAINT [DF_InventoryQueueItems_SourceId] DEFAULT (0)
);

CREATE TABLE [dbo].[AnalyzerQueueItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_AnalyzerQueueItems] PRIMARY KEY,
    [AdditionalData] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_AdditionalData] DEFAULT (N''),
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_AgentUid] DEFAULT (N''),
    [AnalysisAction] INT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_AnalysisAction] DEFAULT (0),
    [Attempts] INT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_Attempts] DEFAULT (0),
    [CfgId] INT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_CfgId] DEFAULT (0),
    [ErrorMessage] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_ErrorMessage] DEFAULT (N''),
    [InventoryId] INT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_InventoryId] DEFAULT (0),
    [Locked] BIT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_Locked] DEFAULT (0),
    [ProcessState] TINYINT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_ProcessState] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_ProcSessId] DEFAULT (0),
    [Size] BIGINT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_Size] DEFAULT (0),
    [SourceId] INT NOT NULL CONSTRAINT [DF_AnalyzerQueueItems_SourceId] DEFAULT (0)
);

CREATE TABLE [dbo].[ProcessQueueItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ProcessQueueItems] PRIMARY KEY,
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_ProcessQueueItems_AgentUid] DEFAULT (N''),
    [Attempts] INT NOT NULL CONSTRAINT [DF_ProcessQueueItems_Attempts] DEFAULT (0),
    [CfgId] INT NOT NULL CONSTRAINT [DF_ProcessQueueItems_CfgId] DEFAULT (0),
    [ErrorMessage] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ProcessQueueItems_ErrorMessage] DEFAULT (N''),
    [ExclusiveTo] NVARCHAR(50) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_ProcessQueueItems_InventoryId] DEFAULT (0),
    [Locked] BIT NOT NULL CONSTRAINT [DF_ProcessQueueItems_Locked] DEFAULT (0),
    [Process] INT NOT NULL CONSTRAINT [DF_ProcessQueueItems_Process] DEFAULT (0),
    [ProcessState] TINYINT NOT NULL CONSTRAINT [DF_ProcessQueueItems_ProcessState] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_ProcessQueueItems_ProcSessId] DEFAULT (0)
);

CREATE TABLE [dbo].[Directories] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Directories] PRIMARY KEY,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Directories_Created] DEFAULT (GETUTCDATE()),
    [Path] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Directories_Path] DEFAULT (N''),
    [PathChecksum] AS CAST(HASHBYTES('MD5', [Path]) AS VARBINARY(16)) PERSISTED
);

CREATE TABLE [dbo].[MailStores] (
    [CachePath] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_MailStores_CachePath] DEFAULT (N''),
    [EntryId] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_MailStores_InventoryId] DEFAULT (0),
    [IsCached] BIT NOT NULL CONSTRAINT [DF_MailStores_IsCached] DEFAULT (0),
    [SourceId] INT NOT NULL CONSTRAINT [DF_MailStores_SourceId] DEFAULT (0),
    [Created] DATETIME NOT NULL CONSTRAINT [DF_MailStores_Created] DEFAULT (GETUTCDATE()),
    [Format] NVARCHAR(50) NOT NULL CONSTRAINT [DF_MailStores_Format] DEFAULT (N'')
);

CREATE TABLE [dbo].[CustomProps] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_CustomProps] PRIMARY KEY,
    [FieldName] NVARCHAR(255) NULL,
    [FieldValue] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_CustomProps_InventoryId] DEFAULT (0)
);

CREATE TABLE [dbo].[DistributionListMembers] (
    [EmailAddress] NVARCHAR(255) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_DistributionListMembers_InventoryId] DEFAULT (0),
    [MemberName] NVARCHAR(255) NULL,
    [AddressType] NVARCHAR(50) NULL,
    [ContactAddressType] TINYINT NULL,
    [EntryId] NVARCHAR(512) NOT NULL CONSTRAINT [DF_DistributionListMembers_EntryId] DEFAULT (N''),
    [EntryIdType] TINYINT NULL
);

CREATE TABLE [dbo].[EmailContacts] (
    [AssistantName] NVARCHAR(MAX) NULL,
    [AssistantPhone] NVARCHAR(MAX) NULL,
    [Birthday] DATETIME NULL,
    [BusinessAddress] NVARCHAR(MAX) NULL,
    [BusinessFax] NVARCHAR(MAX) NULL,
    [BusinessHomePage] NVARCHAR(MAX) NULL,
    [BusinessPhone] NVARCHAR(MAX) NULL,
    [BusinessPhone2] NVARCHAR(MAX) NULL,
    [CellularPhone] NVARCHAR(MAX) NULL,
    [Company] NVARCHAR(MAX) NULL,
    [CompanyMainPhone] NVARCHAR(MAX) NULL,
    [ContactEmail] NVARCHAR(MAX) NULL,
    [ContactEmail2] NVARCHAR(MAX) NULL,
    [ContactEmail2DisplayAs] NVARCHAR(MAX) NULL,
    [ContactEmail3] NVARCHAR(MAX) NULL,
    [ContactEmail3DisplayAs] NVARCHAR(MAX) NULL,
    [ContactEmailDisplayAs] NVARCHAR(MAX) NULL,
    [CustomerId] NVARCHAR(MAX) NULL,
    [DepartmentName] NVARCHAR(MAX) NULL,
    [DisplayName] NVARCHAR(MAX) NULL,
    [DisplayNamePrefix] NVARCHAR(MAX) NULL,
    [GovernmentId] NVARCHAR(MAX) NULL,
    [HomeAddress] NVARCHAR(MAX) NULL,
    [HomeFax] NVARCHAR(MAX) NULL,
    [HomePhone] NVARCHAR(MAX) NULL,
    [HomePhone2] NVARCHAR(MAX) NULL,
    [InstantMessengerAddress] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_EmailContacts_InventoryId] DEFAULT (0),
    [JobTitle] NVARCHAR(MAX) NULL,
    [ManagerName] NVARCHAR(MAX) NULL,
    [OfficeLocation] NVARCHAR(MAX) NULL,
    [OtherAddress] NVARCHAR(MAX) NULL,
    [PersonalHomePage] NVARCHAR(MAX) NULL,
    [Spouse] NVARCHAR(MAX) NULL,
    [WeddingAnniversary] DATETIME NULL
);

CREATE TABLE [dbo].[EmailJournals] (
    [EndTime] DATETIME NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_EmailJournals_InventoryId] DEFAULT (0),
    [JournalType] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EmailJournals_JournalType] DEFAULT (N''),
    [JournalTypeDescription] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EmailJournals_JournalTypeDescription] DEFAULT (N''),
    [StartTime] DATETIME NULL
);

CREATE TABLE [dbo].[EmailTasks] (
    [ActualWork] BIGINT NOT NULL CONSTRAINT [DF_EmailTasks_ActualWork] DEFAULT (0),
    [CommonEndTime] DATETIME NULL,
    [CommonStartTime] DATETIME NULL,
    [Companies] NVARCHAR(MAX) NULL,
    [CompletedDate] DATETIME NULL,
    [DelegationState] NVARCHAR(MAX) NULL,
    [Delegator] NVARCHAR(MAX) NULL,
    [DueDate] DATETIME NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_EmailTasks_InventoryId] DEFAULT (0),
    [IsTaskCompleted] BIT NOT NULL CONSTRAINT [DF_EmailTasks_IsTaskCompleted] DEFAULT (0),
    [IsTeamTask] BIT NOT NULL CONSTRAINT [DF_EmailTasks_IsTeamTask] DEFAULT (0),
    [Owner] NVARCHAR(MAX) NULL,
    [Ownership] NVARCHAR(MAX) NULL,
    [PercentComplete] FLOAT NOT NULL CONSTRAINT [DF_EmailTasks_PercentComplete] DEFAULT (0),
    [Priority] NVARCHAR(MAX) NULL,
    [StartDate] DATETIME NULL,
    [Status] NVARCHAR(MAX) NULL,
    [TaskType] NVARCHAR(MAX) NULL,
    [TotalWork] BIGINT NOT NULL CONSTRAINT [DF_EmailTasks_TotalWork] DEFAULT (0)
);

CREATE TABLE [dbo].[CommunicationItems] (
    [Application] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_Application] DEFAULT (N''),
    [CallDuration] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_CallDuration] DEFAULT (N''),
    [CommunicationType] TINYINT NOT NULL CONSTRAINT [DF_CommunicationItems_CommunicationType] DEFAULT (0),
    [ContactFrom] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_ContactFrom] DEFAULT (N''),
    [ContactTo] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_ContactTo] DEFAULT (N''),
    [DailyThreadId] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_DailyThreadId] DEFAULT (N''),
    [DateSent] DATETIME NULL,
    [Deleted] BIT NOT NULL CONSTRAINT [DF_CommunicationItems_Deleted] DEFAULT (0),
    [EntryId] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_EntryId] DEFAULT (N''),
    [From] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_From] DEFAULT (N''),
    [Imei] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_Imei] DEFAULT (N''),
    [InventoryId] INT NOT NULL CONSTRAINT [DF_CommunicationItems_InventoryId] DEFAULT (0),
    [MasterThreadId] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_MasterThreadId] DEFAULT (N''),
    [Status] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_Status] DEFAULT (N''),
    [Subject] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_Subject] DEFAULT (N''),
    [To] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CommunicationItems_To] DEFAULT (N'')
);

CREATE TABLE [dbo].[LotusNotesAccounts] (
    [Author] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_LotusNotesAccounts_InventoryId] DEFAULT (0),
    [LoginName] NVARCHAR(MAX) NULL,
    [Name] NVARCHAR(255) NULL,
    [Protocol] NVARCHAR(MAX) NULL,
    [Server] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[LotusNotesGroups] (
    [GroupType] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_LotusNotesGroups_InventoryId] DEFAULT (0),
    [ListDescription] NVARCHAR(MAX) NULL,
    [ListName] NVARCHAR(MAX) NULL,
    [ListOwner] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[LotusNotesRules] (
    [Actions] NVARCHAR(MAX) NULL,
    [Conditions] NVARCHAR(MAX) NULL,
    [Exceptions] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_LotusNotesRules_InventoryId] DEFAULT (0),
    [IsEnabled] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[ExtractedFiles] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ExtractedFiles] PRIMARY KEY,
    [DownloadFileName] NVARCHAR(MAX) NULL,
    [ErrorMessage] NVARCHAR(MAX) NULL,
    [FileData] VARBINARY(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_ExtractedFiles_InventoryId] DEFAULT (0),
    [LastAccessed] DATETIME NULL,
    [Status] TINYINT NULL
);

CREATE TABLE [dbo].[Exceptions] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Exceptions] PRIMARY KEY,
    [Activity] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Exceptions_Activity] DEFAULT (N''),
    [AgentInstanceId] INT NULL,
    [Category] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Exceptions_Category] DEFAULT (N''),
    [Config] NVARCHAR(MAX) NULL,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Exceptions_Created] DEFAULT (GETUTCDATE()),
    [Detail] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exceptions_Detail] DEFAULT (N''),
    [ExceptionType] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Exceptions_ExceptionType] DEFAULT (N''),
    [ExcludeItem] BIT NOT NULL CONSTRAINT [DF_Exceptions_ExcludeItem] DEFAULT (0),
    [FileRef] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exceptions_FileRef] DEFAULT (N''),
    [InventoryID] INT NOT NULL CONSTRAINT [DF_Exceptions_InventoryID] DEFAULT (0),
    [Message] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exceptions_Message] DEFAULT (N''),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_Exceptions_ProcSessId] DEFAULT (0),
    [ReviewId] INT NULL,
    [SourceId] INT NOT NULL CONSTRAINT [DF_Exceptions_SourceId] DEFAULT (0)
);

CREATE TABLE [dbo].[CaseCacheItems] (
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [PK_CaseCacheItems] PRIMARY KEY,
    [LastMod] DATETIME NOT NULL CONSTRAINT [DF_CaseCacheItems_LastMod] DEFAULT (GETUTCDATE()),
    [Value] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_CaseCacheItems_Value] DEFAULT (N'')
);

CREATE TABLE [dbo].[TimeStamps] (
    [Key] NVARCHAR(255) NOT NULL CONSTRAINT [PK_TimeStamps] PRIMARY KEY,
    [Value] DATETIME NOT NULL CONSTRAINT [DF_TimeStamps_Value] DEFAULT (GETUTCDATE())
);

-- Filters and deduplication: filter definitions, dedup sessions, custom file hashes, deleted
-- documents, e-mail hashing, people monikers, languages and EDL compatibility values.
CREATE TABLE [dbo].[FilterDefinitions] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_FilterDefinitions] PRIMARY KEY,
    [Count] INT NOT NULL CONSTRAINT [DF_FilterDefinitions_Count] DEFAULT (0),
    [EndDate] DATETIME NULL,
    [FamilyCount] INT NOT NULL CONSTRAINT [DF_FilterDefinitions_FamilyCount] DEFAULT (0),
    [FamilySize] BIGINT NOT NULL CONSTRAINT [DF_FilterDefinitions_FamilySize] DEFAULT (0),
    [FilterType] NVARCHAR(50) NOT NULL CONSTRAINT [DF_FilterDefinitions_FilterType] DEFAULT (N''),
    [IncludeItems] BIT NULL,
    [RemainingCount] INT NOT NULL CONSTRAINT [DF_FilterDefinitions_RemainingCount] DEFAULT (0),
    [RemainingSize] BIGINT NOT NULL CONSTRAINT [DF_FilterDefinitions_RemainingSize] DEFAULT (0),
    [Size] BIGINT NOT NULL CONSTRAINT [DF_FilterDefinitions_Size] DEFAULT (0),
    [StartDate] DATETIME NULL,
    [Value] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_FilterDefinitions_Value] DEFAULT (N''),
    [ValueID] INT NOT NULL CONSTRAINT [DF_FilterDefinitions_ValueID] DEFAULT (0),
    [ValueHash] AS CONVERT(NVARCHAR(34), HASHBYTES('MD5', ISNULL([Value], N'')), 2)
);

CREATE TABLE [dbo].[InventoryItemFilters] (
    [FamilyPid] INT NOT NULL CONSTRAINT [DF_InventoryItemFilters_FamilyPid] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_InventoryItemFilters_ProcSessId] DEFAULT (0)
);

CREATE TABLE [dbo].[DedupeSession] (
    [FamilyPid] INT NOT NULL CONSTRAINT [DF_DedupeSession_FamilyPid] DEFAULT (0),
    [PriorDedupeState] INT NULL,
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_DedupeSession_ProcSessId] DEFAULT (0)
);

CREATE TABLE [dbo].[CustomFileHashes] (
    [Sha1] NVARCHAR(255) NOT NULL CONSTRAINT [DF_CustomFileHashes_Sha1] DEFAULT (N'')
);

CREATE TABLE [dbo].[DeletedDocuments] (
    [DirectoryId] INT NOT NULL CONSTRAINT [DF_DeletedDocuments_DirectoryId] DEFAULT (0),
    [DocPath] NVARCHAR(MAX) NULL,
    [DocUri] NVARCHAR(MAX) NULL,
    [GUID] UNIQUEIDENTIFIER NOT NULL,
    [IdentifierHash] VARCHAR(34) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_DeletedDocuments_InventoryId] DEFAULT (0),
    [PrevInventoryId] INT NOT NULL CONSTRAINT [DF_DeletedDocuments_PrevInventoryId] DEFAULT (0),
    [SourceId] INT NOT NULL CONSTRAINT [DF_DeletedDocuments_SourceId] DEFAULT (0),
    [TimeStamp] DATETIME NULL,
    [UserName] NVARCHAR(255) NULL
);

CREATE TABLE [dbo].[EmailHashArchive] (
    [CompositeName] NVARCHAR(MAX) NULL,
    [CompositeUri] NVARCHAR(MAX) NULL,
    [Errors] NVARCHAR(MAX) NULL,
    [Filename] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_EmailHashArchive_InventoryId] DEFAULT (0),
    [NewHash] NVARCHAR(255) NULL,
    [NewMd5Hash] NVARCHAR(255) NULL,
    [NewSha1Hash] NVARCHAR(255) NULL,
    [OldHash] NVARCHAR(255) NULL,
    [OldMd5Hash] NVARCHAR(255) NULL,
    [OldSha1Hash] NVARCHAR(255) NULL,
    [SourceId] INT NOT NULL CONSTRAINT [DF_EmailHashArchive_SourceId] DEFAULT (0)
);

CREATE TABLE [dbo].[EmailHashHistory] (
    [Hash] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EmailHashHistory_Hash] DEFAULT (N''),
    [InventoryId] INT NOT NULL CONSTRAINT [DF_EmailHashHistory_InventoryId] DEFAULT (0),
    [VersionNumber] INT NOT NULL CONSTRAINT [DF_EmailHashHistory_VersionNumber] DEFAULT (0)
);

CREATE TABLE [dbo].[EmailHashConfigurationMembers] (
    [MemberId] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationMembers_MemberId] DEFAULT (0),
    [SortOrder] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationMembers_SortOrder] DEFAULT (0)
);

CREATE TABLE [dbo].[EmailHashConfigurationHistory] (
    [MemberId] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationHistory_MemberId] DEFAULT (0),
    [SortOrder] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationHistory_SortOrder] DEFAULT (0),
    [VersionNumber] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationHistory_VersionNumber] DEFAULT (0)
);

CREATE TABLE [dbo].[EmailHashMemberValues] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EmailHashMemberValues] PRIMARY KEY,
    [ColumnName] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EmailHashMemberValues_ColumnName] DEFAULT (N''),
    [DisplayName] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EmailHashMemberValues_DisplayName] DEFAULT (N''),
    [PropertyName] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EmailHashMemberValues_PropertyName] DEFAULT (N''),
    [TableName] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EmailHashMemberValues_TableName] DEFAULT (N'')
);

CREATE TABLE [dbo].[PeopleMonikers] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_PeopleMonikers] PRIMARY KEY,
    [Moniker] NVARCHAR(450) NOT NULL CONSTRAINT [DF_PeopleMonikers_Moniker] DEFAULT (N'')
);

CREATE TABLE [dbo].[InventoryItemPeopleMonikers] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_InventoryItemPeopleMonikers] PRIMARY KEY,
    [PeopleMonikerID] INT NOT NULL CONSTRAINT [DF_InventoryItemPeopleMonikers_PeopleMonikerID] DEFAULT (0),
    [InventoryItemID] INT NOT NULL CONSTRAINT [DF_InventoryItemPeopleMonikers_InventoryItemID] DEFAULT (0),
    [MonikerSource] TINYINT NOT NULL CONSTRAINT [DF_InventoryItemPeopleMonikers_MonikerSource] DEFAULT (0)
);

CREATE TABLE [dbo].[InventoryItemLanguages] (
    [InventoryID] INT NOT NULL CONSTRAINT [DF_InventoryItemLanguages_InventoryID] DEFAULT (0),
    [LanguageID] INT NOT NULL CONSTRAINT [DF_InventoryItemLanguages_LanguageID] DEFAULT (0)
);

CREATE TABLE [dbo].[EDLCompatibilityValues] (
    [CompositeFileName] NVARCHAR(MAX) NULL,
    [ConversationIndex] NVARCHAR(MAX) NULL,
    [CustodianId] INT NOT NULL CONSTRAINT [DF_EDLCompatibilityValues_CustodianId] DEFAULT (0),
    [DocId] INT NOT NULL CONSTRAINT [DF_EDLCompatibilityValues_DocId] DEFAULT (0),
    [HashString] NVARCHAR(MAX) NULL,
    [InternetMessageId] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_EDLCompatibilityValues_InventoryId] DEFAULT (0),
    [MD5Hash] NVARCHAR(255) NULL,
    [SHA1Hash] NVARCHAR(255) NULL,
    [SourceFile] NVARCHAR(MAX) NULL
);

-- Indexing: the indexes and their queues.
CREATE TABLE [dbo].[Indexes] (
    [StorageId] INT NOT NULL CONSTRAINT [PK_Indexes] PRIMARY KEY,
    [IsIxvaroIndex] BIT NOT NULL CONSTRAINT [DF_Indexes_IsIxvaroIndex] DEFAULT (0),
    [Path] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Indexes_Path] DEFAULT (N''),
    [State] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Indexes_State] DEFAULT (N'')
);

CREATE TABLE [dbo].[IndexerQueueItems] (
    [Attempts] INT NOT NULL CONSTRAINT [DF_IndexerQueueItems_Attempts] DEFAULT (0),
    [ErrorMessages] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_IndexerQueueItems_ErrorMessages] DEFAULT (N''),
    [IndexStorageID] INT NOT NULL CONSTRAINT [DF_IndexerQueueItems_IndexStorageID] DEFAULT (0),
    [InventoryId] INT NOT NULL CONSTRAINT [DF_IndexerQueueItems_InventoryId] DEFAULT (0),
    [Pending] BIT NOT NULL CONSTRAINT [DF_IndexerQueueItems_Pending] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_IndexerQueueItems_ProcSessId] DEFAULT (0)
);

CREATE TABLE [dbo].[IndexerDeleteQueueItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_IndexerDeleteQueueItems] PRIMARY KEY,
    [IndexedFile] NVARCHAR(MAX) NULL,
    [IndexId] INT NOT NULL CONSTRAINT [DF_IndexerDeleteQueueItems_IndexId] DEFAULT (0),
    [IndexStorageID] INT NOT NULL CONSTRAINT [DF_IndexerDeleteQueueItems_IndexStorageID] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_IndexerDeleteQueueItems_ProcSessId] DEFAULT (0)
);

CREATE TABLE [dbo].[IndexOperationQueue] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_IndexOperationQueue] PRIMARY KEY,
    [Attempts] INT NOT NULL CONSTRAINT [DF_IndexOperationQueue_Attempts] DEFAULT (0),
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_IndexOperationQueue_AgentUid] DEFAULT (N''),
    [IndexOperation] NVARCHAR(50) NOT NULL CONSTRAINT [DF_IndexOperationQueue_IndexOperation] DEFAULT (N''),
    [IndexStorageId] INT NOT NULL CONSTRAINT [DF_IndexOperationQueue_IndexStorageId] DEFAULT (0),
    [Locked] BIT NOT NULL CONSTRAINT [DF_IndexOperationQueue_Locked] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_IndexOperationQueue_ProcSessId] DEFAULT (0)
);

-- Export and deletion: exports, their queue, errors and locations, excluded content and the
-- document and file delete queues.
CREATE TABLE [dbo].[Exports] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Exports] PRIMARY KEY,
    [Cancelled] BIT NOT NULL CONSTRAINT [DF_Exports_Cancelled] DEFAULT (0),
    [Config] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exports_Config] DEFAULT (N''),
    [Created] DATETIME NOT NULL CONSTRAINT [DF_Exports_Created] DEFAULT (GETUTCDATE()),
    [Detail] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exports_Detail] DEFAULT (N''),
    [Error] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exports_Error] DEFAULT (N''),
    [IncludeAllFilteredItems] BIT NOT NULL CONSTRAINT [DF_Exports_IncludeAllFilteredItems] DEFAULT (0),
    [IncludeEntireEmailThread] BIT NOT NULL CONSTRAINT [DF_Exports_IncludeEntireEmailThread] DEFAULT (0),
    [IsApiExport] BIT NOT NULL CONSTRAINT [DF_Exports_IsApiExport] DEFAULT (0),
    [IsDeleted] BIT NOT NULL CONSTRAINT [DF_Exports_IsDeleted] DEFAULT (0),
    [IxvaroSessionId] INT NOT NULL CONSTRAINT [DF_Exports_IxvaroSessionId] DEFAULT (0),
    [LastExport] DATETIME NULL,
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Exports_Name] DEFAULT (N''),
    [Pid] INT NOT NULL CONSTRAINT [DF_Exports_Pid] DEFAULT (0),
    [RunCount] INT NOT NULL CONSTRAINT [DF_Exports_RunCount] DEFAULT (0),
    [State] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Exports_State] DEFAULT (N''),
    [Statistics] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exports_Statistics] DEFAULT (N''),
    [TargetIxvaroCaseName] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exports_TargetIxvaroCaseName] DEFAULT (N''),
    [TargetIxvaroCaseProjectIni] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Exports_TargetIxvaroCaseProjectIni] DEFAULT (N''),
    [Type] NVARCHAR(50) NOT NULL CONSTRAINT [DF_Exports_Type] DEFAULT (N'')
);

CREATE TABLE [dbo].[ExportQueueItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ExportQueueItems] PRIMARY KEY,
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_ExportQueueItems_AgentUid] DEFAULT (N''),
    [Attempts] INT NOT NULL CONSTRAINT [DF_ExportQueueItems_Attempts] DEFAULT (0),
    [CfgId] INT NOT NULL CONSTRAINT [DF_ExportQueueItems_CfgId] DEFAULT (0),
    [ExportAction] INT NOT NULL CONSTRAINT [DF_ExportQueueItems_ExportAction] DEFAULT (0),
    [ExportId] INT NOT NULL CONSTRAINT [DF_ExportQueueItems_ExportId] DEFAULT (0),
    [InventoryId] INT NOT NULL CONSTRAINT [DF_ExportQueueItems_InventoryId] DEFAULT (0),
    [Locked] BIT NOT NULL CONSTRAINT [DF_ExportQueueItems_Locked] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_ExportQueueItems_ProcSessId] DEFAULT (0)
);

CREATE TABLE [dbo].[ExportErrors] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ExportErrors] PRIMARY KEY,
    [Category] NVARCHAR(50) NOT NULL CONSTRAINT [DF_ExportErrors_Category] DEFAULT (N''),
    [Created] DATETIME NOT NULL CONSTRAINT [DF_ExportErrors_Created] DEFAULT (GETUTCDATE()),
    [Data] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ExportErrors_Data] DEFAULT (N''),
    [DeletePending] INT NOT NULL CONSTRAINT [DF_ExportErrors_DeletePending] DEFAULT (0),
    [Detail] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ExportErrors_Detail] DEFAULT (N''),
    [ExcludeItem] BIT NOT NULL CONSTRAINT [DF_ExportErrors_ExcludeItem] DEFAULT (0),
    [ExportId] INT NOT NULL CONSTRAINT [DF_ExportErrors_ExportId] DEFAULT (0),
    [InventoryId] INT NOT NULL CONSTRAINT [DF_ExportErrors_InventoryId] DEFAULT (0),
    [Message] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ExportErrors_Message] DEFAULT (N''),
    [SourceId] INT NOT NULL CONSTRAINT [DF_ExportErrors_SourceId] DEFAULT (0)
);

CREATE TABLE [dbo].[ExportLocations] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ExportLocations] PRIMARY KEY,
    [ExportId] INT NOT NULL CONSTRAINT [DF_ExportLocations_ExportId] DEFAULT (0),
    [FileNameWithoutExtension] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ExportLocations_FileNameWithoutExtension] DEFAULT (N''),
    [IsComplete] BIT NOT NULL CONSTRAINT [DF_ExportLocations_IsComplete] DEFAULT (0)
);

CREATE TABLE [dbo].[ExcludedContent] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ExcludedContent] PRIMARY KEY,
    [DateModified] DATETIME NULL,
    [Phrase] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[DocumentDeleteQueueItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_DocumentDeleteQueueItems] PRIMARY KEY,
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_AgentUid] DEFAULT (N''),
    [Attempts] INT NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_Attempts] DEFAULT (0),
    [CustodianId] INT NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_CustodianId] DEFAULT (0),
    [ErrorMessage] NVARCHAR(MAX) NULL,
    [InventoryId] INT NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_InventoryId] DEFAULT (0),
    [IxvaroId] INT NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_IxvaroId] DEFAULT (0),
    [Locked] BIT NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_Locked] DEFAULT (0),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_ProcSessId] DEFAULT (0),
    [SourceId] INT NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_SourceId] DEFAULT (0),
    [UserName] NVARCHAR(255) NOT NULL CONSTRAINT [DF_DocumentDeleteQueueItems_UserName] DEFAULT (N'')
);

CREATE TABLE [dbo].[FileDeleteQueue] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_FileDeleteQueue] PRIMARY KEY,
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_FileDeleteQueue_AgentUid] DEFAULT (N''),
    [Attempts] INT NOT NULL CONSTRAINT [DF_FileDeleteQueue_Attempts] DEFAULT (0),
    [DeleteType] TINYINT NOT NULL CONSTRAINT [DF_FileDeleteQueue_DeleteType] DEFAULT (0),
    [Locked] BIT NOT NULL CONSTRAINT [DF_FileDeleteQueue_Locked] DEFAULT (0),
    [Path] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_FileDeleteQueue_Path] DEFAULT (N''),
    [ProcSessId] INT NOT NULL CONSTRAINT [DF_FileDeleteQueue_ProcSessId] DEFAULT (0)
);

-- Searches and tags.
CREATE TABLE [dbo].[SavedSearches] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_SavedSearches] PRIMARY KEY,
    [EndDate] DATETIME NULL,
    [Errors] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_SavedSearches_Errors] DEFAULT (N''),
    [Facets] NVARCHAR(MAX) NULL,
    [FamilySize] BIGINT NOT NULL CONSTRAINT [DF_SavedSearches_FamilySize] DEFAULT (0),
    [IsCustodianFilterEnabled] BIT NOT NULL CONSTRAINT [DF_SavedSearches_IsCustodianFilterEnabled] DEFAULT (0),
    [IsExportFilterEnabled] BIT NOT NULL CONSTRAINT [DF_SavedSearches_IsExportFilterEnabled] DEFAULT (0),
    [IsFileFilterEnabled] BIT NOT NULL CONSTRAINT [DF_SavedSearches_IsFileFilterEnabled] DEFAULT (0),
    [IsFolderFilterEnabled] BIT NOT NULL CONSTRAINT [DF_SavedSearches_IsFolderFilterEnabled] DEFAULT (0),
    [IsImportSessionFilterEnabled] BIT NOT NULL CONSTRAINT [DF_SavedSearches_IsImportSessionFilterEnabled] DEFAULT (0),
    [IsOtherSearchFilterEnabled] BIT NOT NULL CONSTRAINT [DF_SavedSearches_IsOtherSearchFilterEnabled] DEFAULT (0),
    [IsTagsFilterEnabled] BIT NOT NULL CONSTRAINT [DF_SavedSearches_IsTagsFilterEnabled] DEFAULT (0),
    [LastEdited] DATETIME NULL,
    [LastEditedTerm] DATETIME NULL,
    [LastExecuted] DATETIME NULL,
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_SavedSearches_Name] DEFAULT (N''),
    [ResultCount] INT NOT NULL CONSTRAINT [DF_SavedSearches_ResultCount] DEFAULT (0),
    [SearchGroupId] INT NULL,
    [SearchTerm] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_SavedSearches_SearchTerm] DEFAULT (N''),
    [Size] BIGINT NOT NULL CONSTRAINT [DF_SavedSearches_Size] DEFAULT (0),
    [StartDate] DATETIME NULL,
    [Status] NVARCHAR(50) NOT NULL CONSTRAINT [DF_SavedSearches_Status] DEFAULT (N''),
    [UniqueFamilyResultCount] INT NOT NULL CONSTRAINT [DF_SavedSearches_UniqueFamilyResultCount] DEFAULT (0),
    [UniqueResultCount] INT NOT NULL CONSTRAINT [DF_SavedSearches_UniqueResultCount] DEFAULT (0)
);

CREATE TABLE [dbo].[SavedSearchFilters] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_SavedSearchFilters] PRIMARY KEY,
    [FilterID] INT NOT NULL CONSTRAINT [DF_SavedSearchFilters_FilterID] DEFAULT (0),
    [FilterType] NVARCHAR(50) NOT NULL CONSTRAINT [DF_SavedSearchFilters_FilterType] DEFAULT (N''),
    [IncludeFilterResults] BIT NOT NULL CONSTRAINT [DF_SavedSearchFilters_IncludeFilterResults] DEFAULT (0),
    [Label] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_SavedSearchFilters_Label] DEFAULT (N''),
    [SavedSearchID] INT NOT NULL CONSTRAINT [DF_SavedSearchFilters_SavedSearchID] DEFAULT (0)
);

CREATE TABLE [dbo].[SavedSearchResults] (
    [InventoryItemID] INT NOT NULL CONSTRAINT [DF_SavedSearchResults_InventoryItemID] DEFAULT (0),
    [SavedSearchID] INT NOT NULL CONSTRAINT [DF_SavedSearchResults_SavedSearchID] DEFAULT (0)
);

CREATE TABLE [dbo].[SearchGroup] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_SearchGroup] PRIMARY KEY,
    [FamilySize] BIGINT NOT NULL CONSTRAINT [DF_SearchGroup_FamilySize] DEFAULT (0),
    [LastEdited] DATETIME NULL,
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_SearchGroup_Name] DEFAULT (N''),
    [ResultCount] INT NOT NULL CONSTRAINT [DF_SearchGroup_ResultCount] DEFAULT (0)
);

CREATE TABLE [dbo].[Tags] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Tags] PRIMARY KEY,
    [Count] INT NOT NULL CONSTRAINT [DF_Tags_Count] DEFAULT (0),
    [CountFiltered] INT NOT NULL CONSTRAINT [DF_Tags_CountFiltered] DEFAULT (0),
    [Description] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Tags_Description] DEFAULT (N''),
    [Exclude] BIT NOT NULL CONSTRAINT [DF_Tags_Exclude] DEFAULT (0),
    [Export] BIT NOT NULL CONSTRAINT [DF_Tags_Export] DEFAULT (0),
    [FamilyCount] INT NOT NULL CONSTRAINT [DF_Tags_FamilyCount] DEFAULT (0),
    [FamilySize] BIGINT NOT NULL CONSTRAINT [DF_Tags_FamilySize] DEFAULT (0),
    [IncludeTagWithExport] BIT NOT NULL CONSTRAINT [DF_Tags_IncludeTagWithExport] DEFAULT (0),
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Tags_Name] DEFAULT (N''),
    [Size] BIGINT NOT NULL CONSTRAINT [DF_Tags_Size] DEFAULT (0)
);

CREATE TABLE [dbo].[InventoryItemTags] (
    [TagID] INT NOT NULL CONSTRAINT [DF_InventoryItemTags_TagID] DEFAULT (0),
    [InventoryItemID] INT NOT NULL CONSTRAINT [DF_InventoryItemTags_InventoryItemID] DEFAULT (0),
    [IsTagged] BIT NOT NULL CONSTRAINT [DF_InventoryItemTags_IsTagged] DEFAULT (0)
);

CREATE TABLE [dbo].[InventoryGroupTags] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_InventoryGroupTags] PRIMARY KEY,
    [GroupID] INT NOT NULL CONSTRAINT [DF_InventoryGroupTags_GroupID] DEFAULT (0),
    [GroupName] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_InventoryGroupTags_GroupName] DEFAULT (N''),
    [GroupType] NVARCHAR(50) NOT NULL CONSTRAINT [DF_InventoryGroupTags_GroupType] DEFAULT (N''),
    [TagID] INT NOT NULL CONSTRAINT [DF_InventoryGroupTags_TagID] DEFAULT (0)
);

CREATE TABLE [dbo].[WebExploreSavedCriteria] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_WebExploreSavedCriteria] PRIMARY KEY,
    [EndDate] NVARCHAR(50) NULL,
    [IncludeItemsWithoutDates] BIT NOT NULL CONSTRAINT [DF_WebExploreSavedCriteria_IncludeItemsWithoutDates] DEFAULT (0),
    [LastSaved] DATETIME NOT NULL CONSTRAINT [DF_WebExploreSavedCriteria_LastSaved] DEFAULT (GETUTCDATE()),
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_WebExploreSavedCriteria_Name] DEFAULT (N''),
    [SearchTerm] NVARCHAR(MAX) NULL,
    [SelectedCriteriaJSON] NVARCHAR(MAX) NULL,
    [StartDate] NVARCHAR(50) NULL,
    [UserId] UNIQUEIDENTIFIER NOT NULL
);

-- Audits and content viewer activity.
CREATE TABLE [dbo].[Audits] (
    [ID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Audits] PRIMARY KEY,
    [Timestamp] DATETIME NOT NULL CONSTRAINT [DF_Audits_Timestamp] DEFAULT (GETUTCDATE()),
    [UserName] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Audits_UserName] DEFAULT (N''),
    [Action] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Audits_Action] DEFAULT (N''),
    [Type] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Audits_Type] DEFAULT (N''),
    [AffectedID] INT NOT NULL CONSTRAINT [DF_Audits_AffectedID] DEFAULT (0),
    [AffectedDescription] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Audits_AffectedDescription] DEFAULT (N''),
    [Value] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Audits_Value] DEFAULT (N''),
    [ValueData] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_Audits_ValueData] DEFAULT (N'')
);

CREATE TABLE [dbo].[ContentViewerRecentActivity] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ContentViewerRecentActivity] PRIMARY KEY,
    [CaseUuid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_ContentViewerRecentActivity_CaseUuid] DEFAULT (N''),
    [CreatedDate] DATETIME NOT NULL CONSTRAINT [DF_ContentViewerRecentActivity_CreatedDate] DEFAULT (GETUTCDATE()),
    [ResourceId] INT NOT NULL CONSTRAINT [DF_ContentViewerRecentActivity_ResourceId] DEFAULT (0),
    [UpdatedDate] DATETIME NOT NULL CONSTRAINT [DF_ContentViewerRecentActivity_UpdatedDate] DEFAULT (GETUTCDATE()),
    [UserId] UNIQUEIDENTIFIER NOT NULL
);

-- The tag views: an item's tags come from its own tag rows (IsTagged = 1) and from the groups it
-- belongs to (the results of a saved search that is not deleted, or the exceptions of a type);
-- the family view spreads each tag to the whole family, TagOrigin 1 for the family parent and 2
-- for the other members, as the tag repository's own totals query does.
GO
CREATE VIEW [dbo].[TaggedGroupItems_View]
AS
SELECT igt.[GroupType], igt.[GroupID], igt.[TagID], ssr.[InventoryItemID], CAST(1 AS BIT) AS [IsTagged]
FROM [dbo].[InventoryGroupTags] igt
    JOIN [dbo].[SavedSearches] ss ON igt.[GroupID] = ss.[ID] AND igt.[GroupType] = 'Search' AND ss.[Status] <> 'Deleted'
    JOIN [dbo].[SavedSearchResults] ssr ON ssr.[SavedSearchID] = ss.[ID]
UNION ALL
SELECT igt.[GroupType], igt.[GroupID], igt.[TagID], ex.[InventoryID], CAST(1 AS BIT) AS [IsTagged]
FROM [dbo].[InventoryGroupTags] igt
    JOIN [dbo].[Exceptions] ex ON igt.[GroupName] = ex.[ExceptionType] AND igt.[GroupType] = 'Exception';
GO
CREATE VIEW [dbo].[TaggedItems_View]
AS
SELECT ti.[InventoryItemID], ti.[TagID], t.[Name] AS [TagName]
FROM (
    SELECT [InventoryItemID], [TagID] FROM [dbo].[InventoryItemTags] WHERE [IsTagged] = 1
    UNION
    SELECT [InventoryItemID], [TagID] FROM [dbo].[TaggedGroupItems_View]
) ti
    JOIN [dbo].[Tags] t ON t.[ID] = ti.[TagID];
GO
CREATE VIEW [dbo].[TaggedItemsFamily_View]
AS
SELECT fam.[InventoryItemID], fam.[FamilyPid], fam.[TagID], t.[Name] AS [TagName], fam.[IsFiltered], fam.[Size], MIN(fam.[TagOrigin]) AS [TagOrigin]
FROM (
    SELECT ii.[Id] AS [InventoryItemID], ii.[FamilyPid], ti.[TagID], parii.[IsFilteredFamily] AS [IsFiltered], ii.[Size],
           CASE WHEN ii.[Id] = ii.[FamilyPid] THEN 1 ELSE 2 END AS [TagOrigin]
    FROM [dbo].[InventoryItems] ii
        JOIN [dbo].[InventoryItems] parii ON parii.[Id] = ii.[FamilyPid]
        JOIN [dbo].[TaggedItems_View] ti ON ti.[InventoryItemID] = ii.[Id]
    UNION ALL
    SELECT famii.[Id], famii.[FamilyPid], ti.[TagID], famii.[IsFilteredFamily], famii.[Size],
           CASE WHEN famii.[Id] = famii.[FamilyPid] THEN 1 ELSE 2 END
    FROM [dbo].[InventoryItems] famii
        JOIN [dbo].[InventoryItems] famchild ON famchild.[FamilyPid] = famii.[FamilyPid]
        JOIN [dbo].[TaggedItems_View] ti ON ti.[InventoryItemID] = famchild.[Id]
) fam
    JOIN [dbo].[Tags] t ON t.[ID] = fam.[TagID]
GROUP BY fam.[InventoryItemID], fam.[FamilyPid], fam.[TagID], t.[Name], fam.[IsFiltered], fam.[Size];
GO
-- Stores one slice of a saved search's results (the engine sends them 1000 at a time).
CREATE PROCEDURE [dbo].[InsertSearchResults]
    @searchId INT,
    @resultsToSave [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO [dbo].[SavedSearchResults] ([SavedSearchID], [InventoryItemID])
    SELECT @searchId, r.[Value] FROM @resultsToSave r;
END
GO
-- The review schema: review projects (016's review repositories, through Dapper, and 048's tag
-- and source checks). A review holds its chosen inventory items (ReviewInventoryItems), split
-- into batches (ReviewBatches) whose items (ReviewBatchItems) reviewers claim and code; its
-- users, the users a batch is assigned to, its tags (one primary tag, ReviewTagTypeId 1, and
-- optional tags, 2) and the document sources it was built from (tags, saved searches or exports
-- by id). State and type columns hold the engine's byte enums: review states (1 Pending,
-- 2 InProgress, 3 Complete, 4 CreationInProgress, 5 Paused), batch states (1 Available,
-- 2 Assigned, 3 Completed), item states (0 Pending, 1 Skipped, 2 Complete, 3 PrimaryYes,
-- 4 PrimaryNo); a document source id names a tag (source type 1), a saved search (2) or an
-- export (5). Durations are milliseconds.
GO
CREATE SCHEMA [review];
GO
CREATE TABLE [review].[Reviews] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Reviews] PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Reviews_Name] DEFAULT (N''),
    [ParentId] INT NULL,
    [ReviewTypeId] TINYINT NOT NULL CONSTRAINT [DF_Reviews_ReviewTypeId] DEFAULT (1),
    [ReviewStateId] TINYINT NOT NULL CONSTRAINT [DF_Reviews_ReviewStateId] DEFAULT (1),
    [DocumentSourceTypeId] TINYINT NOT NULL CONSTRAINT [DF_Reviews_DocumentSourceTypeId] DEFAULT (3),
    [SamplingTypeId] TINYINT NOT NULL CONSTRAINT [DF_Reviews_SamplingTypeId] DEFAULT (4),
    [PercentDocuments] DECIMAL(18,4) NULL,
    [ConfidenceLevelId] TINYINT NULL,
    [ConfidenceIntervalId] TINYINT NULL,
    [DocumentCount] INT NULL,
    [SourceDocumentCount] INT NOT NULL CONSTRAINT [DF_Reviews_SourceDocumentCount] DEFAULT (0),
    [FixedDocumentCount] INT NULL,
    [Instruction] NVARCHAR(MAX) NULL,
    [MaxBatchSize] INT NOT NULL CONSTRAINT [DF_Reviews_MaxBatchSize] DEFAULT (0),
    [BatchMethodId] TINYINT NOT NULL CONSTRAINT [DF_Reviews_BatchMethodId] DEFAULT (4),
    [BatchSortDirection] INT NOT NULL CONSTRAINT [DF_Reviews_BatchSortDirection] DEFAULT (0),
    [DocumentSourceIncludeFamilyId] TINYINT NOT NULL CONSTRAINT [DF_Reviews_DocumentSourceIncludeFamilyId] DEFAULT (0),
    [CreatedBy] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Reviews_CreatedBy] DEFAULT (N''),
    [CreatedOn] DATETIME NOT NULL CONSTRAINT [DF_Reviews_CreatedOn] DEFAULT (GETUTCDATE()),
    [UpdatedBy] NVARCHAR(255) NOT NULL CONSTRAINT [DF_Reviews_UpdatedBy] DEFAULT (N''),
    [UpdatedOn] DATETIME NOT NULL CONSTRAINT [DF_Reviews_UpdatedOn] DEFAULT (GETUTCDATE())
);

CREATE TABLE [review].[ReviewInventoryItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReviewInventoryItems] PRIMARY KEY,
    [ReviewId] INT NOT NULL,
    [InventoryItemId] INT NOT NULL,
    CONSTRAINT [UQ_ReviewInventoryItems_ReviewId_InventoryItemId] UNIQUE ([ReviewId], [InventoryItemId])
);

CREATE TABLE [review].[ReviewBatches] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReviewBatches] PRIMARY KEY,
    [ReviewId] INT NOT NULL,
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_ReviewBatches_Name] DEFAULT (N''),
    [DocumentCount] INT NOT NULL CONSTRAINT [DF_ReviewBatches_DocumentCount] DEFAULT (0),
    [ReviewBatchStateId] TINYINT NOT NULL CONSTRAINT [DF_ReviewBatches_ReviewBatchStateId] DEFAULT (1),
    [CreatedBy] NVARCHAR(255) NOT NULL CONSTRAINT [DF_ReviewBatches_CreatedBy] DEFAULT (N''),
    [CreatedOn] DATETIME NOT NULL CONSTRAINT [DF_ReviewBatches_CreatedOn] DEFAULT (GETUTCDATE())
);

CREATE TABLE [review].[ReviewBatchItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReviewBatchItems] PRIMARY KEY,
    [ReviewBatchId] INT NOT NULL,
    [ReviewInventoryItemId] INT NOT NULL,
    [ReviewBatchItemStateId] TINYINT NOT NULL CONSTRAINT [DF_ReviewBatchItems_ReviewBatchItemStateId] DEFAULT (0),
    [ClaimTime] DATETIME NULL,
    [ClaimFlag] NVARCHAR(255) NULL,
    [Duration] BIGINT NOT NULL CONSTRAINT [DF_ReviewBatchItems_Duration] DEFAULT (0),
    [ReviewedBy] NVARCHAR(255) NULL,
    [ReviewedByUserId] UNIQUEIDENTIFIER NULL,
    [ReviewedOn] DATETIME NULL
);

CREATE TABLE [review].[ReviewBatchUsers] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReviewBatchUsers] PRIMARY KEY,
    [ReviewBatchId] INT NOT NULL,
    [UserId] UNIQUEIDENTIFIER NOT NULL
);

CREATE TABLE [review].[ReviewUsers] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReviewUsers] PRIMARY KEY,
    [ReviewId] INT NOT NULL,
    [UserId] UNIQUEIDENTIFIER NOT NULL
);

CREATE TABLE [review].[ReviewTags] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ReviewTags] PRIMARY KEY,
    [ReviewId] INT NOT NULL,
    [TagId] INT NOT NULL,
    [ReviewTagTypeId] TINYINT NOT NULL CONSTRAINT [DF_ReviewTags_ReviewTagTypeId] DEFAULT (2),
    [Order] INT NOT NULL CONSTRAINT [DF_ReviewTags_Order] DEFAULT (0)
);

CREATE TABLE [review].[DocumentSources] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_DocumentSources] PRIMARY KEY,
    [ReviewId] INT NOT NULL,
    [DocumentSourceTypeId] TINYINT NOT NULL,
    [DocumentSourceId] INT NOT NULL
);

-- Batch figures: items, skipped and decided items (Complete, PrimaryYes, PrimaryNo) and the time
-- spent on them.
GO
CREATE VIEW [review].[ReviewBatchStatistics_View]
AS
SELECT rb.[Id] AS [ReviewBatchId], rb.[ReviewId], rb.[ReviewBatchStateId] AS [ReviewBatchState],
       COUNT(rbi.[Id]) AS [TotalItems],
       ISNULL(SUM(CASE WHEN rbi.[ReviewBatchItemStateId] = 1 THEN 1 ELSE 0 END), 0) AS [Skipped],
       ISNULL(SUM(CASE WHEN rbi.[ReviewBatchItemStateId] IN (2, 3, 4) THEN 1 ELSE 0 END), 0) AS [Reviewed],
       ISNULL(SUM(rbi.[Duration]), CAST(0 AS BIGINT)) AS [TotalDuration]
FROM [review].[ReviewBatches] rb
    LEFT JOIN [review].[ReviewBatchItems] rbi ON rbi.[ReviewBatchId] = rb.[Id]
GROUP BY rb.[Id], rb.[ReviewId], rb.[ReviewBatchStateId];
GO
-- Primary tag figures of a batch: an item counts as reviewed yes when it was coded PrimaryYes and
-- still carries the review's primary tag, and as reviewed no when it was coded PrimaryNo and does
-- not; an item whose tag was changed elsewhere counts in neither, so its batch is not finished.
CREATE VIEW [review].[ReviewBatchTagStats_View]
AS
SELECT rb.[Id] AS [ReviewBatchId], rb.[ReviewId], ISNULL(pt.[TagId], 0) AS [TagId], t.[Name] AS [TagName],
       ISNULL(SUM(CASE WHEN rbi.[ReviewBatchItemStateId] = 3 AND tg.[Tagged] = 1 THEN 1 ELSE 0 END), 0) AS [ReviewedTaggedYes],
       ISNULL(SUM(CASE WHEN rbi.[ReviewBatchItemStateId] = 4 AND tg.[Tagged] IS NULL THEN 1 ELSE 0 END), 0) AS [ReviewedTaggedNo]
FROM [review].[ReviewBatches] rb
    LEFT JOIN [review].[ReviewTags] pt ON pt.[ReviewId] = rb.[ReviewId] AND pt.[ReviewTagTypeId] = 1
    LEFT JOIN [dbo].[Tags] t ON t.[ID] = pt.[TagId]
    LEFT JOIN [review].[ReviewBatchItems] rbi ON rbi.[ReviewBatchId] = rb.[Id]
    LEFT JOIN [review].[ReviewInventoryItems] rii ON rii.[Id] = rbi.[ReviewInventoryItemId]
    OUTER APPLY (SELECT TOP 1 1 AS [Tagged] FROM [dbo].[InventoryItemTags] iit
                 WHERE iit.[InventoryItemID] = rii.[InventoryItemId] AND iit.[TagID] = pt.[TagId] AND iit.[IsTagged] = 1) tg
GROUP BY rb.[Id], rb.[ReviewId], pt.[TagId], t.[Name];
GO
-- A review with its primary tag and the totals of its batches.
CREATE VIEW [review].[ReviewInfo_View]
AS
SELECT r.[Id] AS [ReviewId], ISNULL(r.[ParentId], 0) AS [ParentId], r.[Name], r.[ReviewStateId] AS [ReviewState],
       r.[ReviewTypeId] AS [ReviewType], r.[DocumentSourceTypeId] AS [DocumentSourceType],
       r.[ConfidenceIntervalId] AS [ConfidenceInterval], r.[ConfidenceLevelId] AS [ConfidenceLevel], r.[CreatedOn],
       ISNULL(r.[DocumentCount], 0) AS [DocumentCount], r.[Instruction] AS [Instructions],
       ISNULL(pt.[TagId], 0) AS [TagId], t.[Name] AS [TagName],
       ISNULL(bs.[TaggedYes], 0) AS [TaggedYes], ISNULL(bs.[TaggedNo], 0) AS [TaggedNo],
       ISNULL(bs.[DocumentsReviewed], 0) AS [DocumentsReviewed], ISNULL(bs.[Skipped], 0) AS [Skipped],
       ISNULL(bs.[TotalDuration], CAST(0 AS BIGINT)) AS [TotalDuration]
FROM [review].[Reviews] r
    LEFT JOIN [review].[ReviewTags] pt ON pt.[ReviewId] = r.[Id] AND pt.[ReviewTagTypeId] = 1
    LEFT JOIN [dbo].[Tags] t ON t.[ID] = pt.[TagId]
    LEFT JOIN (
        SELECT s.[ReviewId], SUM(ts.[ReviewedTaggedYes]) AS [TaggedYes], SUM(ts.[ReviewedTaggedNo]) AS [TaggedNo],
               SUM(s.[Reviewed]) AS [DocumentsReviewed], SUM(s.[Skipped]) AS [Skipped], SUM(s.[TotalDuration]) AS [TotalDuration]
        FROM [review].[ReviewBatchStatistics_View] s
            JOIN [review].[ReviewBatchTagStats_View] ts ON ts.[ReviewBatchId] = s.[ReviewBatchId]
        GROUP BY s.[ReviewId]
    ) bs ON bs.[ReviewId] = r.[Id];
GO
-- The name of each document source of a review: the tag, saved search or export it names.
CREATE VIEW [review].[ReviewDocumentSourceNames_View]
AS
SELECT ds.[ReviewId], ds.[DocumentSourceId], ds.[DocumentSourceTypeId] AS [DocumentSourceType],
       CASE ds.[DocumentSourceTypeId] WHEN 1 THEN t.[Name] WHEN 2 THEN ss.[Name] WHEN 5 THEN ex.[Name] ELSE N'' END AS [Name]
FROM [review].[DocumentSources] ds
    LEFT JOIN [dbo].[Tags] t ON ds.[DocumentSourceTypeId] = 1 AND t.[ID] = ds.[DocumentSourceId]
    LEFT JOIN [dbo].[SavedSearches] ss ON ds.[DocumentSourceTypeId] = 2 AND ss.[ID] = ds.[DocumentSourceId]
    LEFT JOIN [dbo].[Exports] ex ON ds.[DocumentSourceTypeId] = 5 AND ex.[Id] = ds.[DocumentSourceId];
GO
-- The document list of a batch: each batch item with its document's list columns (e-mail and
-- e-document metadata, custodian) and whether the document carries the review's primary tag.
CREATE VIEW [review].[ReviewItemDocList_View]
AS
SELECT rbi.[ReviewBatchId], rbi.[Id] AS [ReviewBatchItemId], rbi.[ReviewBatchItemStateId],
       rbi.[ReviewBatchItemStateId] AS [ReviewItemState],
       CAST(CASE WHEN tg.[Tagged] = 1 THEN 1 ELSE 0 END AS BIT) AS [PrimaryTagState],
       ii.[Id] AS [InventoryItemId], ii.[Uuid], ii.[Filename], ii.[FileCat], ii.[ParentCat], ii.[Pid], ii.[InventoryPid],
       ii.[Lvl], ii.[HasChildren], ii.[FamilyCount], CAST(ii.[Size] AS INT) AS [Size], ii.[FileType] AS [FileTypeId],
       ii.[FileTypeDesc] AS [FileTypeDescription], ii.[ContentAbstract] AS [Content], c.[Name] AS [CustodianName],
       CAST(CASE WHEN e.[InventoryId] IS NULL THEN 0 ELSE 1 END AS BIT) AS [IsEmail],
       CAST(CASE WHEN ed.[InventoryId] IS NULL THEN 0 ELSE 1 END AS BIT) AS [IsEdoc],
       e.[Subject] AS [EmailSubject], e.[From], e.[To], e.[CC], e.[BCC], e.[Attach], e.[Domain], e.[Sent], e.[Received],
       ed.[DocTitle], ed.[DocSubject], ed.[DocCategory],
       COALESCE(ed.[DocCreated], ii.[FsCreated]) AS [CreatedDate], COALESCE(ed.[DocLastMod], ii.[FsLastMod]) AS [LastModDate]
FROM [review].[ReviewBatchItems] rbi
    JOIN [review].[ReviewBatches] rb ON rb.[Id] = rbi.[ReviewBatchId]
    JOIN [review].[ReviewInventoryItems] rii ON rii.[Id] = rbi.[ReviewInventoryItemId]
    JOIN [dbo].[InventoryItems] ii ON ii.[Id] = rii.[InventoryItemId]
    LEFT JOIN [dbo].[Custodians] c ON c.[Id] = ii.[CustodianId]
    LEFT JOIN [dbo].[Emails] e ON e.[InventoryId] = ii.[Id]
    LEFT JOIN [dbo].[EDocuments] ed ON ed.[InventoryId] = ii.[Id]
    LEFT JOIN [review].[ReviewTags] pt ON pt.[ReviewId] = rb.[ReviewId] AND pt.[ReviewTagTypeId] = 1
    OUTER APPLY (SELECT TOP 1 1 AS [Tagged] FROM [dbo].[InventoryItemTags] iit
                 WHERE iit.[InventoryItemID] = ii.[Id] AND iit.[TagID] = pt.[TagId] AND iit.[IsTagged] = 1) tg;
GO
-- Reviews. A filter left out (NULL) does not filter.
CREATE PROCEDURE [review].[Reviews_Select]
    @Id INT = NULL,
    @ReviewType TINYINT = NULL,
    @ReviewState TINYINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT r.[Id], r.[Name], r.[ParentId], r.[ReviewTypeId] AS [ReviewType], r.[ReviewStateId] AS [ReviewState],
           r.[DocumentSourceTypeId] AS [DocumentSourceType], r.[SamplingTypeId] AS [SamplingType], r.[PercentDocuments],
           r.[ConfidenceLevelId] AS [ConfidenceLevel], r.[ConfidenceIntervalId] AS [ConfidenceInterval], r.[DocumentCount],
           r.[SourceDocumentCount], r.[FixedDocumentCount], r.[Instruction], r.[MaxBatchSize], r.[BatchMethodId] AS [BatchMethod],
           r.[BatchSortDirection], r.[DocumentSourceIncludeFamilyId] AS [DocumentSourceIncludeFamily],
           r.[CreatedBy], r.[CreatedOn], r.[UpdatedBy], r.[UpdatedOn]
    FROM [review].[Reviews] r
    WHERE (@Id IS NULL OR r.[Id] = @Id)
        AND (@ReviewType IS NULL OR r.[ReviewTypeId] = @ReviewType)
        AND (@ReviewState IS NULL OR r.[ReviewStateId] = @ReviewState)
    ORDER BY r.[Id];
END
GO
-- The review and the reviews whose parent it is.
CREATE PROCEDURE [review].[Reviews_Select_WithChildren]
    @Id INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT r.[Id], r.[Name], r.[ParentId], r.[ReviewTypeId] AS [ReviewType], r.[ReviewStateId] AS [ReviewState],
           r.[DocumentSourceTypeId] AS [DocumentSourceType], r.[SamplingTypeId] AS [SamplingType], r.[PercentDocuments],
           r.[ConfidenceLevelId] AS [ConfidenceLevel], r.[ConfidenceIntervalId] AS [ConfidenceInterval], r.[DocumentCount],
           r.[SourceDocumentCount], r.[FixedDocumentCount], r.[Instruction], r.[MaxBatchSize], r.[BatchMethodId] AS [BatchMethod],
           r.[BatchSortDirection], r.[DocumentSourceIncludeFamilyId] AS [DocumentSourceIncludeFamily],
           r.[CreatedBy], r.[CreatedOn], r.[UpdatedBy], r.[UpdatedOn]
    FROM [review].[Reviews] r
    WHERE r.[Id] = @Id OR r.[ParentId] = @Id
    ORDER BY r.[Id];
END
GO
CREATE PROCEDURE [review].[Reviews_Insert]
    @Name NVARCHAR(255),
    @ParentId INT = NULL,
    @ReviewType TINYINT,
    @ReviewState TINYINT,
    @DocumentSourceType TINYINT,
    @SamplingType TINYINT,
    @PercentDocuments DECIMAL(18,4) = NULL,
    @ConfidenceLevel TINYINT = NULL,
    @ConfidenceInterval TINYINT = NULL,
    @DocumentCount INT = NULL,
    @SourceDocumentCount INT,
    @Instruction NVARCHAR(MAX) = NULL,
    @CreatedBy NVARCHAR(255),
    @FixedDocumentCount INT = NULL,
    @MaxBatchSize INT,
    @BatchMethod TINYINT,
    @DocumentSourceIncludeFamily TINYINT,
    @BatchSortDirection INT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO [review].[Reviews] ([Name], [ParentId], [ReviewTypeId], [ReviewStateId], [DocumentSourceTypeId], [SamplingTypeId],
        [PercentDocuments], [ConfidenceLevelId], [ConfidenceIntervalId], [DocumentCount], [SourceDocumentCount], [Instruction],
        [CreatedBy], [CreatedOn], [UpdatedBy], [UpdatedOn], [FixedDocumentCount], [MaxBatchSize], [BatchMethodId],
        [DocumentSourceIncludeFamilyId], [BatchSortDirection])
    VALUES (ISNULL(@Name, N''), @ParentId, @ReviewType, @ReviewState, @DocumentSourceType, @SamplingType,
        @PercentDocuments, @ConfidenceLevel, @ConfidenceInterval, @DocumentCount, @SourceDocumentCount, @Instruction,
        ISNULL(@CreatedBy, N''), GETUTCDATE(), ISNULL(@CreatedBy, N''), GETUTCDATE(), @FixedDocumentCount, @MaxBatchSize, @BatchMethod,
        @DocumentSourceIncludeFamily, @BatchSortDirection);
    SELECT CAST(SCOPE_IDENTITY() AS INT);
END
GO
-- Parent, type, creator and batch sort direction stay as created.
CREATE PROCEDURE [review].[Reviews_Update]
    @Id INT,
    @Name NVARCHAR(255),
    @ReviewState TINYINT,
    @DocumentSourceType TINYINT,
    @SamplingType TINYINT,
    @PercentDocuments DECIMAL(18,4) = NULL,
    @ConfidenceLevel TINYINT = NULL,
    @ConfidenceInterval TINYINT = NULL,
    @DocumentCount INT = NULL,
    @SourceDocumentCount INT,
    @Instruction NVARCHAR(MAX) = NULL,
    @UpdatedBy NVARCHAR(255) = NULL,
    @FixedDocumentCount INT = NULL,
    @MaxBatchSize INT,
    @BatchMethod TINYINT,
    @DocumentSourceIncludeFamily TINYINT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE [review].[Reviews]
    SET [Name] = ISNULL(@Name, N''), [ReviewStateId] = @ReviewState, [DocumentSourceTypeId] = @DocumentSourceType,
        [SamplingTypeId] = @SamplingType, [PercentDocuments] = @PercentDocuments, [ConfidenceLevelId] = @ConfidenceLevel,
        [ConfidenceIntervalId] = @ConfidenceInterval, [DocumentCount] = @DocumentCount, [SourceDocumentCount] = @SourceDocumentCount,
        [Instruction] = @Instruction, [UpdatedBy] = ISNULL(@UpdatedBy, N''), [UpdatedOn] = GETUTCDATE(),
        [FixedDocumentCount] = @FixedDocumentCount, [MaxBatchSize] = @MaxBatchSize, [BatchMethodId] = @BatchMethod,
        [DocumentSourceIncludeFamilyId] = @DocumentSourceIncludeFamily
    WHERE [Id] = @Id;
END
GO
-- Deletes the review, its child reviews and everything that belongs to them.
CREATE PROCEDURE [review].[Reviews_Delete]
    @Id INT
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;
    DECLARE @ReviewIds TABLE ([Id] INT PRIMARY KEY);
    INSERT INTO @ReviewIds ([Id]) SELECT [Id] FROM [review].[Reviews] WHERE [Id] = @Id OR [ParentId] = @Id;
    BEGIN TRANSACTION;
    DELETE rbu FROM [review].[ReviewBatchUsers] rbu
        JOIN [review].[ReviewBatches] rb ON rb.[Id] = rbu.[ReviewBatchId] JOIN @ReviewIds ids ON ids.[Id] = rb.[ReviewId];
    DELETE rbi FROM [review].[ReviewBatchItems] rbi
        JOIN [review].[ReviewBatches] rb ON rb.[Id] = rbi.[ReviewBatchId] JOIN @ReviewIds ids ON ids.[Id] = rb.[ReviewId];
    DELETE rb FROM [review].[ReviewBatches] rb JOIN @ReviewIds ids ON ids.[Id] = rb.[ReviewId];
    DELETE rii FROM [review].[ReviewInventoryItems] rii JOIN @ReviewIds ids ON ids.[Id] = rii.[ReviewId];
    DELETE rt FROM [review].[ReviewTags] rt JOIN @ReviewIds ids ON ids.[Id] = rt.[ReviewId];
    DELETE ru FROM [review].[ReviewUsers] ru JOIN @ReviewIds ids ON ids.[Id] = ru.[ReviewId];
    DELETE ds FROM [review].[DocumentSources] ds JOIN @ReviewIds ids ON ids.[Id] = ds.[ReviewId];
    DELETE r FROM [review].[Reviews] r JOIN @ReviewIds ids ON ids.[Id] = r.[Id];
    COMMIT TRANSACTION;
END
GO
-- Undoes the part of a review update that added documents: the batch items and review items of
-- these inventory items, the batches left empty, and the listed document sources.
CREATE PROCEDURE [review].[Reviews_DeleteBatchDetails]
    @ReviewId INT,
    @InventoryIds [dbo].[IntList] READONLY,
    @DocumentSourceIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;
    BEGIN TRANSACTION;
    DELETE rbi FROM [review].[ReviewBatchItems] rbi
        JOIN [review].[ReviewBatches] rb ON rb.[Id] = rbi.[ReviewBatchId]
        JOIN [review].[ReviewInventoryItems] rii ON rii.[Id] = rbi.[ReviewInventoryItemId]
        JOIN @InventoryIds ids ON ids.[Value] = rii.[InventoryItemId]
    WHERE rb.[ReviewId] = @ReviewId;
    DELETE rbu FROM [review].[ReviewBatchUsers] rbu
        JOIN [review].[ReviewBatches] rb ON rb.[Id] = rbu.[ReviewBatchId]
    WHERE rb.[ReviewId] = @ReviewId AND NOT EXISTS (SELECT 1 FROM [review].[ReviewBatchItems] rbi WHERE rbi.[ReviewBatchId] = rb.[Id]);
    DELETE rb FROM [review].[ReviewBatches] rb
    WHERE rb.[ReviewId] = @ReviewId AND NOT EXISTS (SELECT 1 FROM [review].[ReviewBatchItems] rbi WHERE rbi.[ReviewBatchId] = rb.[Id]);
    DELETE rii FROM [review].[ReviewInventoryItems] rii
        JOIN @InventoryIds ids ON ids.[Value] = rii.[InventoryItemId]
    WHERE rii.[ReviewId] = @ReviewId;
    DELETE ds FROM [review].[DocumentSources] ds
        JOIN @DocumentSourceIds ids ON ids.[Value] = ds.[DocumentSourceId]
    WHERE ds.[ReviewId] = @ReviewId;
    COMMIT TRANSACTION;
END
GO
-- The number of the review's batches that are not in the given state.
CREATE PROCEDURE [review].[Reviews_GetUncompletedBatchCount]
    @ReviewId INT,
    @State TINYINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(rb.[Id]) FROM [review].[ReviewBatches] rb
    WHERE rb.[ReviewId] = @ReviewId AND rb.[ReviewBatchStateId] <> @State;
END
GO
-- The state of the review's (latest) child review of the given type.
CREATE PROCEDURE [review].[Reviews_GetChildState]
    @ReviewId INT,
    @ChildReviewTypeId TINYINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 r.[ReviewStateId] FROM [review].[Reviews] r
    WHERE r.[ParentId] = @ReviewId AND r.[ReviewTypeId] = @ChildReviewTypeId
    ORDER BY r.[Id] DESC;
END
GO
-- The review a batch reports to: the parent of the batch's review, or that review itself when it
-- has no parent.
CREATE PROCEDURE [review].[Reviews_GetParentIdByBatch]
    @ReviewBatchId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ISNULL(r.[ParentId], r.[Id]) FROM [review].[ReviewBatches] rb
        JOIN [review].[Reviews] r ON r.[Id] = rb.[ReviewId]
    WHERE rb.[Id] = @ReviewBatchId;
END
GO
-- One review (or all of them) with the totals of its batches, for administrators.
CREATE PROCEDURE [review].[Reviews_GetAdminReviewInfo]
    @ReviewId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT v.[ReviewId], v.[ParentId], v.[Name], v.[ReviewState], v.[ReviewType], v.[DocumentSourceType], v.[ConfidenceInterval],
           v.[ConfidenceLevel], v.[CreatedOn], v.[DocumentCount], v.[Instructions], v.[TagId], v.[TagName], v.[TaggedYes],
           v.[TaggedNo], v.[DocumentsReviewed], v.[Skipped], v.[TotalDuration]
    FROM [review].[ReviewInfo_View] v
    WHERE @ReviewId IS NULL OR v.[ReviewId] = @ReviewId
    ORDER BY v.[ReviewId];
END
GO
-- The reviews a user is assigned to (or one of them), with the review's totals and the user's
-- share: open (available) batches, the user's open batches, the user's own decisions, skips and
-- time.
CREATE PROCEDURE [review].[Reviews_GetUserReviewInfo]
    @UserId UNIQUEIDENTIFIER,
    @ReviewId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT v.[ReviewId], v.[ParentId], v.[Name], v.[ReviewState], v.[ReviewType], v.[DocumentSourceType], v.[ConfidenceInterval],
           v.[ConfidenceLevel], v.[CreatedOn], v.[DocumentCount], v.[Instructions], v.[TagId], v.[TagName], v.[TaggedYes],
           v.[TaggedNo],
           b.[CompletedBatches], b.[OpenBatches], b.[FirstAvailableBatch],
           ub.[UserBatches], ub.[FirstAssignedBatch],
           ui.[UserReviewed], ui.[UserSkipped], ui.[UserDuration]
    FROM [review].[ReviewInfo_View] v
        CROSS APPLY (
            SELECT ISNULL(SUM(CASE WHEN rb.[ReviewBatchStateId] = 3 THEN 1 ELSE 0 END), 0) AS [CompletedBatches],
                   ISNULL(SUM(CASE WHEN rb.[ReviewBatchStateId] = 1 THEN 1 ELSE 0 END), 0) AS [OpenBatches],
                   MIN(CASE WHEN rb.[ReviewBatchStateId] = 1 THEN rb.[Id] END) AS [FirstAvailableBatch]
            FROM [review].[ReviewBatches] rb WHERE rb.[ReviewId] = v.[ReviewId]) b
        CROSS APPLY (
            SELECT COUNT(rb.[Id]) AS [UserBatches], MIN(rb.[Id]) AS [FirstAssignedBatch]
            FROM [review].[ReviewBatches] rb
            WHERE rb.[ReviewId] = v.[ReviewId] AND rb.[ReviewBatchStateId] <> 3
                AND EXISTS (SELECT 1 FROM [review].[ReviewBatchUsers] rbu WHERE rbu.[ReviewBatchId] = rb.[Id] AND rbu.[UserId] = @UserId)) ub
        CROSS APPLY (
            SELECT ISNULL(SUM(CASE WHEN rbi.[ReviewBatchItemStateId] IN (2, 3, 4) THEN 1 ELSE 0 END), 0) AS [UserReviewed],
                   ISNULL(SUM(CASE WHEN rbi.[ReviewBatchItemStateId] = 1 THEN 1 ELSE 0 END), 0) AS [UserSkipped],
                   ISNULL(SUM(rbi.[Duration]), CAST(0 AS BIGINT)) AS [UserDuration]
            FROM [review].[ReviewBatchItems] rbi
                JOIN [review].[ReviewBatches] rb ON rb.[Id] = rbi.[ReviewBatchId]
            WHERE rb.[ReviewId] = v.[ReviewId] AND rbi.[ReviewedByUserId] = @UserId) ui
    WHERE (@ReviewId IS NULL OR v.[ReviewId] = @ReviewId)
        AND EXISTS (SELECT 1 FROM [review].[ReviewUsers] ru WHERE ru.[ReviewId] = v.[ReviewId] AND ru.[UserId] = @UserId)
    ORDER BY v.[ReviewId];
END
GO
-- Batches.
CREATE PROCEDURE [review].[ReviewBatches_Select]
    @Id INT = NULL,
    @ReviewId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT rb.[Id], rb.[ReviewId], rb.[Name], rb.[DocumentCount], rb.[ReviewBatchStateId] AS [ReviewBatchState], rb.[CreatedBy], rb.[CreatedOn]
    FROM [review].[ReviewBatches] rb
    WHERE (@Id IS NULL OR rb.[Id] = @Id) AND (@ReviewId IS NULL OR rb.[ReviewId] = @ReviewId)
    ORDER BY rb.[Id];
END
GO
CREATE PROCEDURE [review].[ReviewBatches_Insert]
    @ReviewId INT,
    @Name NVARCHAR(255),
    @DocumentCount INT,
    @CreatedBy NVARCHAR(255)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO [review].[ReviewBatches] ([ReviewId], [Name], [DocumentCount], [ReviewBatchStateId], [CreatedBy], [CreatedOn])
    VALUES (@ReviewId, ISNULL(@Name, N''), @DocumentCount, 1, ISNULL(@CreatedBy, N''), GETUTCDATE());
    SELECT CAST(SCOPE_IDENTITY() AS INT);
END
GO
-- Deletes one batch (@Id) or all batches of a review (@ReviewId), with their items and users.
CREATE PROCEDURE [review].[ReviewBatches_Delete]
    @Id INT = NULL,
    @ReviewId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;
    DECLARE @BatchIds TABLE ([Id] INT PRIMARY KEY);
    INSERT INTO @BatchIds ([Id]) SELECT [Id] FROM [review].[ReviewBatches] WHERE [Id] = @Id OR [ReviewId] = @ReviewId;
    BEGIN TRANSACTION;
    DELETE rbu FROM [review].[ReviewBatchUsers] rbu JOIN @BatchIds ids ON ids.[Id] = rbu.[ReviewBatchId];
    DELETE rbi FROM [review].[ReviewBatchItems] rbi JOIN @BatchIds ids ON ids.[Id] = rbi.[ReviewBatchId];
    DELETE rb FROM [review].[ReviewBatches] rb JOIN @BatchIds ids ON ids.[Id] = rb.[Id];
    COMMIT TRANSACTION;
END
GO
-- The review's first batch that no one holds.
CREATE PROCEDURE [review].[ReviewBatches_GetFirstAvailableBatch]
    @ReviewId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 rb.[Id], rb.[ReviewId], rb.[Name], rb.[DocumentCount], rb.[ReviewBatchStateId] AS [ReviewBatchState], rb.[CreatedBy], rb.[CreatedOn]
    FROM [review].[ReviewBatches] rb
    WHERE rb.[ReviewId] = @ReviewId AND rb.[ReviewBatchStateId] = 1
    ORDER BY rb.[Id];
END
GO
-- The number of the review's batches, or of those assigned to the user when one is given.
CREATE PROCEDURE [review].[ReviewBatches_Select_BatchCount]
    @UserId UNIQUEIDENTIFIER = NULL,
    @ReviewId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(rb.[Id]) FROM [review].[ReviewBatches] rb
    WHERE rb.[ReviewId] = @ReviewId
        AND (@UserId IS NULL OR EXISTS (SELECT 1 FROM [review].[ReviewBatchUsers] rbu WHERE rbu.[ReviewBatchId] = rb.[Id] AND rbu.[UserId] = @UserId));
END
GO
-- A page of the review's batches (of those assigned to the user when one is given) with their
-- figures; a batch counts as paused while its review is paused.
CREATE PROCEDURE [review].[ReviewBatches_Select_BatchDetails]
    @ReviewId INT,
    @UserId UNIQUEIDENTIFIER = NULL,
    @SkipBatches INT,
    @TakeBatches INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT rb.[Name], CAST(CASE WHEN r.[ReviewStateId] = 5 THEN 1 ELSE 0 END AS BIT) AS [IsBatchPaused], rb.[Id] AS [ReviewBatchId],
           s.[Reviewed] AS [ReviewedDocuments], s.[Skipped] AS [SkippedDocuments], ts.[ReviewedTaggedNo] AS [TaggedNo],
           ts.[ReviewedTaggedYes] AS [TaggedYes], ts.[TagId], ts.[TagName], s.[TotalItems] AS [TotalDocuments], s.[TotalDuration],
           rb.[ReviewBatchStateId] AS [ReviewBatchState], bu.[UserId]
    FROM [review].[ReviewBatches] rb
        JOIN [review].[Reviews] r ON r.[Id] = rb.[ReviewId]
        JOIN [review].[ReviewBatchStatistics_View] s ON s.[ReviewBatchId] = rb.[Id]
        JOIN [review].[ReviewBatchTagStats_View] ts ON ts.[ReviewBatchId] = rb.[Id]
        OUTER APPLY (SELECT TOP 1 rbu.[UserId] FROM [review].[ReviewBatchUsers] rbu
                     WHERE rbu.[ReviewBatchId] = rb.[Id] AND (@UserId IS NULL OR rbu.[UserId] = @UserId) ORDER BY rbu.[Id]) bu
    WHERE rb.[ReviewId] = @ReviewId AND (@UserId IS NULL OR bu.[UserId] IS NOT NULL)
    ORDER BY rb.[Id]
    OFFSET @SkipBatches ROWS FETCH NEXT @TakeBatches ROWS ONLY;
END
GO
-- Batch items. The values given are review inventory item ids.
CREATE PROCEDURE [review].[ReviewBatchItems_Insert]
    @ReviewBatchId INT,
    @InventoryItemIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO [review].[ReviewBatchItems] ([ReviewBatchId], [ReviewInventoryItemId])
    SELECT @ReviewBatchId, ids.[Value] FROM @InventoryItemIds ids;
END
GO
-- Adds inventory items to a batch through the review items of the batch's review, or of the
-- given parent review whose items the batch is made from.
CREATE PROCEDURE [review].[ReviewBatchItems_Insert_InventoryIds]
    @ReviewBatchId INT,
    @InventoryItemIds [dbo].[IntList] READONLY,
    @ParentReviewId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ItemsReviewId INT = ISNULL(@ParentReviewId, (SELECT [ReviewId] FROM [review].[ReviewBatches] WHERE [Id] = @ReviewBatchId));
    INSERT INTO [review].[ReviewBatchItems] ([ReviewBatchId], [ReviewInventoryItemId])
    SELECT @ReviewBatchId, rii.[Id]
    FROM @InventoryItemIds ids
        JOIN [review].[ReviewInventoryItems] rii ON rii.[InventoryItemId] = ids.[Value] AND rii.[ReviewId] = @ItemsReviewId;
END
GO
-- Batch items with their documents and primary tag state. A filter left out does not filter;
-- an empty state list takes every state.
CREATE PROCEDURE [review].[ReviewBatchItems_Select]
    @ReviewBatchItemId INT = NULL,
    @ReviewBatchId INT = NULL,
    @InventoryItemIds INT = NULL,
    @ReviewBatchItemStateIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    SELECT rbi.[Id] AS [ReviewBatchItemId], rbi.[ReviewBatchId], rii.[InventoryItemId], rii.[Id] AS [ReviewInventoryItemId],
           CAST(CASE WHEN tg.[Tagged] = 1 THEN 1 ELSE 0 END AS BIT) AS [PrimaryTagState],
           rbi.[ReviewedBy], rbi.[ReviewedOn], rbi.[ReviewBatchItemStateId] AS [ReviewItemState]
    FROM [review].[ReviewBatchItems] rbi
        JOIN [review].[ReviewBatches] rb ON rb.[Id] = rbi.[ReviewBatchId]
        JOIN [review].[ReviewInventoryItems] rii ON rii.[Id] = rbi.[ReviewInventoryItemId]
        LEFT JOIN [review].[ReviewTags] pt ON pt.[ReviewId] = rb.[ReviewId] AND pt.[ReviewTagTypeId] = 1
        OUTER APPLY (SELECT TOP 1 1 AS [Tagged] FROM [dbo].[InventoryItemTags] iit
                     WHERE iit.[InventoryItemID] = rii.[InventoryItemId] AND iit.[TagID] = pt.[TagId] AND iit.[IsTagged] = 1) tg
    WHERE (@ReviewBatchItemId IS NULL OR rbi.[Id] = @ReviewBatchItemId)
        AND (@ReviewBatchId IS NULL OR rbi.[ReviewBatchId] = @ReviewBatchId)
        AND (@InventoryItemIds IS NULL OR rii.[InventoryItemId] = @InventoryItemIds)
        AND (NOT EXISTS (SELECT 1 FROM @ReviewBatchItemStateIds)
             OR rbi.[ReviewBatchItemStateId] IN (SELECT [Value] FROM @ReviewBatchItemStateIds))
    ORDER BY rbi.[Id];
END
GO
CREATE PROCEDURE [review].[ReviewBatchItems_Select_InventoryIds]
    @ReviewBatchId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT rii.[InventoryItemId]
    FROM [review].[ReviewBatchItems] rbi
        JOIN [review].[ReviewInventoryItems] rii ON rii.[Id] = rbi.[ReviewInventoryItemId]
    WHERE rbi.[ReviewBatchId] = @ReviewBatchId
    ORDER BY rbi.[Id];
END
GO
-- Each tag of the item's review (primary first, then the optional tags in order) and whether the
-- item's document carries it.
CREATE PROCEDURE [review].[ReviewBatchItems_GetTagStates]
    @ReviewBatchItemId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(CASE WHEN tg.[Tagged] = 1 THEN 1 ELSE 0 END AS BIT) AS [IsTagged], rt.[ReviewTagTypeId] AS [ReviewTagType],
           rt.[TagId], t.[Name] AS [TagName]
    FROM [review].[ReviewBatchItems] rbi
        JOIN [review].[ReviewBatches] rb ON rb.[Id] = rbi.[ReviewBatchId]
        JOIN [review].[ReviewInventoryItems] rii ON rii.[Id] = rbi.[ReviewInventoryItemId]
        JOIN [review].[ReviewTags] rt ON rt.[ReviewId] = rb.[ReviewId]
        LEFT JOIN [dbo].[Tags] t ON t.[ID] = rt.[TagId]
        OUTER APPLY (SELECT TOP 1 1 AS [Tagged] FROM [dbo].[InventoryItemTags] iit
                     WHERE iit.[InventoryItemID] = rii.[InventoryItemId] AND iit.[TagID] = rt.[TagId] AND iit.[IsTagged] = 1) tg
    WHERE rbi.[Id] = @ReviewBatchItemId
    ORDER BY rt.[ReviewTagTypeId], rt.[Order], rt.[Id];
END
GO
-- One page (numbered from 1) of a batch's document list; an empty state list takes every state.
CREATE PROCEDURE [review].[ReviewBatchInventroyItems_SelectDocList]
    @ReviewBatchId INT,
    @Page INT,
    @PageSize INT,
    @ReviewBatchItemStateIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    SELECT dl.[Attach], dl.[BCC], dl.[CC], dl.[Content], dl.[CreatedDate], dl.[CustodianName], dl.[DocCategory], dl.[DocSubject],
           dl.[DocTitle], dl.[Domain], dl.[EmailSubject], dl.[FamilyCount], dl.[FileCat], dl.[Filename], dl.[FileTypeDescription],
           dl.[FileTypeId], dl.[From], dl.[HasChildren], dl.[InventoryItemId], dl.[InventoryPid], dl.[IsEdoc], dl.[IsEmail],
           dl.[LastModDate], dl.[Lvl], dl.[ParentCat], dl.[Pid], dl.[Received], dl.[Sent], dl.[Size], dl.[To], dl.[Uuid],
           dl.[PrimaryTagState], dl.[ReviewBatchItemId], dl.[ReviewItemState]
    FROM [review].[ReviewItemDocList_View] dl
    WHERE dl.[ReviewBatchId] = @ReviewBatchId
        AND (NOT EXISTS (SELECT 1 FROM @ReviewBatchItemStateIds)
             OR dl.[ReviewBatchItemStateId] IN (SELECT [Value] FROM @ReviewBatchItemStateIds))
    ORDER BY dl.[ReviewBatchItemId]
    OFFSET (@Page - 1) * @PageSize ROWS FETCH NEXT @PageSize ROWS ONLY;
END
GO
-- Replaces the users a batch is assigned to with the given list (an empty list clears it).
CREATE PROCEDURE [review].[ReviewBatchUsers_SetUsers]
    @ReviewBatchId INT,
    @UserIds [dbo].[GuidList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    DELETE rbu FROM [review].[ReviewBatchUsers] rbu
    WHERE rbu.[ReviewBatchId] = @ReviewBatchId
        AND NOT EXISTS (SELECT 1 FROM @UserIds u WHERE u.[Value] = rbu.[UserId]);
    INSERT INTO [review].[ReviewBatchUsers] ([ReviewBatchId], [UserId])
    SELECT DISTINCT @ReviewBatchId, u.[Value] FROM @UserIds u
    WHERE u.[Value] IS NOT NULL
        AND NOT EXISTS (SELECT 1 FROM [review].[ReviewBatchUsers] rbu WHERE rbu.[ReviewBatchId] = @ReviewBatchId AND rbu.[UserId] = u.[Value]);
END
GO
-- Replaces the users of a review with the given list.
CREATE PROCEDURE [review].[ReviewUsers_SetUsers]
    @ReviewId INT,
    @UserIds [dbo].[GuidList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    DELETE ru FROM [review].[ReviewUsers] ru
    WHERE ru.[ReviewId] = @ReviewId
        AND NOT EXISTS (SELECT 1 FROM @UserIds u WHERE u.[Value] = ru.[UserId]);
    INSERT INTO [review].[ReviewUsers] ([ReviewId], [UserId])
    SELECT DISTINCT @ReviewId, u.[Value] FROM @UserIds u
    WHERE u.[Value] IS NOT NULL
        AND NOT EXISTS (SELECT 1 FROM [review].[ReviewUsers] ru WHERE ru.[ReviewId] = @ReviewId AND ru.[UserId] = u.[Value]);
END
GO
-- Review items: the inventory items a review is made of.
CREATE PROCEDURE [review].[ReviewInventoryItems_Insert]
    @ReviewId INT,
    @InventoryIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO [review].[ReviewInventoryItems] ([ReviewId], [InventoryItemId])
    SELECT DISTINCT @ReviewId, ids.[Value] FROM @InventoryIds ids
    WHERE ids.[Value] IS NOT NULL
        AND NOT EXISTS (SELECT 1 FROM [review].[ReviewInventoryItems] rii WHERE rii.[ReviewId] = @ReviewId AND rii.[InventoryItemId] = ids.[Value]);
END
GO
-- Removes inventory items from a review, with their batch items.
CREATE PROCEDURE [review].[ReviewInventoryItems_Delete]
    @ReviewId INT,
    @InventoryIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    DELETE rbi FROM [review].[ReviewBatchItems] rbi
        JOIN [review].[ReviewInventoryItems] rii ON rii.[Id] = rbi.[ReviewInventoryItemId]
        JOIN @InventoryIds ids ON ids.[Value] = rii.[InventoryItemId]
    WHERE rii.[ReviewId] = @ReviewId;
    DELETE rii FROM [review].[ReviewInventoryItems] rii
        JOIN @InventoryIds ids ON ids.[Value] = rii.[InventoryItemId]
    WHERE rii.[ReviewId] = @ReviewId;
END
GO
-- The inventory item ids of a review, or of the given review items.
CREATE PROCEDURE [review].[ReviewInventoryItems_Select]
    @ReviewId INT = NULL,
    @ReviewInventoryItemIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    SELECT rii.[InventoryItemId] FROM [review].[ReviewInventoryItems] rii
    WHERE (@ReviewId IS NOT NULL AND rii.[ReviewId] = @ReviewId)
        OR rii.[Id] IN (SELECT [Value] FROM @ReviewInventoryItemIds)
    ORDER BY rii.[Id];
END
GO
-- The review item ids of a review.
CREATE PROCEDURE [review].[ReviewInventoryItems_Select_Ids]
    @ReviewId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT rii.[Id] FROM [review].[ReviewInventoryItems] rii
    WHERE rii.[ReviewId] = @ReviewId
    ORDER BY rii.[Id];
END
GO
-- Review tags.
CREATE PROCEDURE [review].[ReviewTags_Insert]
    @ReviewId INT,
    @TagId INT,
    @ReviewTagType TINYINT,
    @Order INT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO [review].[ReviewTags] ([ReviewId], [TagId], [ReviewTagTypeId], [Order])
    VALUES (@ReviewId, @TagId, @ReviewTagType, @Order);
    SELECT CAST(SCOPE_IDENTITY() AS INT);
END
GO
-- Makes the given tags the review's optional tags: optional tags not in the list go, listed tags
-- the review does not hold yet are added after the others; the primary tag stays.
CREATE PROCEDURE [review].[ReviewTags_Update]
    @ReviewId INT,
    @TagIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    DELETE rt FROM [review].[ReviewTags] rt
    WHERE rt.[ReviewId] = @ReviewId AND rt.[ReviewTagTypeId] = 2
        AND NOT EXISTS (SELECT 1 FROM @TagIds ids WHERE ids.[Value] = rt.[TagId]);
    DECLARE @LastOrder INT = ISNULL((SELECT MAX([Order]) FROM [review].[ReviewTags] WHERE [ReviewId] = @ReviewId), 0);
    INSERT INTO [review].[ReviewTags] ([ReviewId], [TagId], [ReviewTagTypeId], [Order])
    SELECT @ReviewId, n.[Value], 2, @LastOrder + ROW_NUMBER() OVER (ORDER BY n.[Value])
    FROM (SELECT DISTINCT ids.[Value] FROM @TagIds ids
          WHERE ids.[Value] IS NOT NULL
              AND NOT EXISTS (SELECT 1 FROM [review].[ReviewTags] rt WHERE rt.[ReviewId] = @ReviewId AND rt.[TagId] = ids.[Value])) n;
END
GO
CREATE PROCEDURE [review].[ReviewTags_Select]
    @Id INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT rt.[Id], t.[Name], rt.[ReviewTagTypeId] AS [ReviewTagType], rt.[TagId]
    FROM [review].[ReviewTags] rt
        LEFT JOIN [dbo].[Tags] t ON t.[ID] = rt.[TagId]
    WHERE rt.[Id] = @Id;
END
GO
CREATE PROCEDURE [review].[ReviewTags_SelectForReview]
    @ReviewId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT rt.[Id], t.[Name], rt.[ReviewTagTypeId] AS [ReviewTagType], rt.[TagId]
    FROM [review].[ReviewTags] rt
        LEFT JOIN [dbo].[Tags] t ON t.[ID] = rt.[TagId]
    WHERE rt.[ReviewId] = @ReviewId
    ORDER BY rt.[ReviewTagTypeId], rt.[Order], rt.[Id];
END
GO
-- Document sources: the tags, saved searches or exports a review was built from.
CREATE PROCEDURE [review].[DocumentSources_Insert]
    @ReviewId INT,
    @DocumentSourceTypeId TINYINT,
    @DocumentSourceIds [dbo].[IntList] READONLY
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO [review].[DocumentSources] ([ReviewId], [DocumentSourceTypeId], [DocumentSourceId])
    SELECT DISTINCT @ReviewId, @DocumentSourceTypeId, ids.[Value] FROM @DocumentSourceIds ids
    WHERE ids.[Value] IS NOT NULL
        AND NOT EXISTS (SELECT 1 FROM [review].[DocumentSources] ds WHERE ds.[ReviewId] = @ReviewId AND ds.[DocumentSourceId] = ids.[Value]);
END
GO
CREATE PROCEDURE [review].[DocumentSources_Delete]
    @ReviewId INT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM [review].[DocumentSources] WHERE [ReviewId] = @ReviewId;
END
GO
CREATE PROCEDURE [review].[DocumentSources_Select]
    @ReviewId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ds.[DocumentSourceId] FROM [review].[DocumentSources] ds
    WHERE ds.[ReviewId] = @ReviewId
    ORDER BY ds.[Id];
END
GO
-- Deletes the documents of one delete (016's DeleteManager, for the DocumentDelete process): the
-- inventory items and IXVARO documents (tblDoc) that 048 flagged with DeletePending = @DeletedId,
-- with their rows in the case tables; the surviving parents of their families are marked for
-- recalculation. Returns the deleted documents (IXVARO id, EDA id; 0 where that side has none),
-- then the IXVARO native-file folders left without a document (volume 1's $EDD\$NativeFiles\AA\BB\CC
-- holds the files of ids AABBCC00 to AABBCC99, as 077's file manager lays them out; relative to the
-- IXVARO case folder when volume 1 is that folder, "."). With @UpdateDedup, an IXVARO dup group that
-- lost its primary ("P") takes its first remaining top-level document and that document's family
-- as primary, and a group left with one top-level document is no longer a duplicate ("N"). The
-- delete is audited (Delete, Documents) under the user's name, the agent instance in its text.
CREATE PROCEDURE [dbo].[DeleteDocumentsForJobId]
    @DeletedId INT,
    @UpdateDedup BIT,
    @UserName NVARCHAR(255),
    @AgentInstanceId INT
AS
BEGIN
    SET NOCOUNT ON;
    SET XACT_ABORT ON;
    -- 0 is the DeletePending of every document that is not flagged.
    IF @DeletedId <= 0
        RETURN;
    DECLARE @Deleted TABLE ([IxvaroId] INT NOT NULL, [EdaId] INT NOT NULL);
    DECLARE @DupIds TABLE ([Id] INT PRIMARY KEY, [LostPrimary] BIT NOT NULL);
    BEGIN TRANSACTION;
    INSERT INTO @Deleted ([IxvaroId], [EdaId])
    SELECT ISNULL(d.[ID], 0), ii.[Id]
    FROM [dbo].[InventoryItems] ii
        LEFT JOIN [dbo].[tblDoc] d ON d.[EdaId] = ii.[Id] AND d.[DeletePending] = @DeletedId
    WHERE ii.[DeletePending] = @DeletedId
    UNION ALL
    SELECT d.[ID], 0
    FROM [dbo].[tblDoc] d
    WHERE d.[DeletePending] = @DeletedId
        AND NOT EXISTS (SELECT 1 FROM [dbo].[InventoryItems] ii WHERE ii.[Id] = d.[EdaId] AND ii.[DeletePending] = @DeletedId);
    INSERT INTO @DupIds ([Id], [LostPrimary])
    SELECT [_DupID], MAX(CASE WHEN [DupStatus] = 'P' THEN 1 ELSE 0 END) FROM [dbo].[tblDoc]
    WHERE [DeletePending] = @DeletedId AND [_DupID] > 0 AND @UpdateDedup = 1 GROUP BY [_DupID];

    UPDATE p SET p.[RecalcFamily] = 1
    FROM [dbo].[InventoryItems] p JOIN [dbo].[InventoryItems] ii ON ii.[FamilyPid] = p.[Id]
    WHERE ii.[DeletePending] = @DeletedId AND p.[DeletePending] <> @DeletedId;
    DELETE t FROM [dbo].[ContentItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[EDocuments] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[Emails] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[EmailAppointments] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[ExportItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryItemID] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[ExportQueueItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[ExportErrors] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[ProcessingSessionItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryItemId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[AnalyzerQueueItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[ProcessQueueItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[IndexerQueueItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[MailStores] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[CustomProps] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[DistributionListMembers] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[EmailContacts] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[EmailJournals] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[EmailTasks] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[CommunicationItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[LotusNotesAccounts] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[LotusNotesGroups] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[LotusNotesRules] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[ExtractedFiles] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[Exceptions] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryID] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[InventoryItemFilters] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[FamilyPid] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[DedupeSession] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[FamilyPid] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[EmailHashArchive] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[EmailHashHistory] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[InventoryItemPeopleMonikers] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryItemID] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[InventoryItemLanguages] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryID] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[EDLCompatibilityValues] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[SavedSearchResults] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryItemID] WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[InventoryItemTags] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryItemID] WHERE ii.[DeletePending] = @DeletedId;
    DELETE rbi FROM [review].[ReviewBatchItems] rbi
        JOIN [review].[ReviewInventoryItems] rii ON rii.[Id] = rbi.[ReviewInventoryItemId]
        JOIN [dbo].[InventoryItems] ii ON ii.[Id] = rii.[InventoryItemId]
    WHERE ii.[DeletePending] = @DeletedId;
    DELETE t FROM [review].[ReviewInventoryItems] t JOIN [dbo].[InventoryItems] ii ON ii.[Id] = t.[InventoryItemId] WHERE ii.[DeletePending] = @DeletedId;
    DELETE FROM [dbo].[InventoryItems] WHERE [DeletePending] = @DeletedId;

    DELETE t FROM [dbo].[tblExtendedProps] t JOIN [dbo].[tblDoc] d ON d.[ID] = t.[DocID] WHERE d.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[tblPage] t JOIN [dbo].[tblDoc] d ON d.[ID] = t.[ID] WHERE d.[DeletePending] = @DeletedId;
    DELETE t FROM [dbo].[tblTextIndexQueue] t JOIN [dbo].[tblDoc] d ON d.[ID] = t.[DocId] WHERE d.[DeletePending] = @DeletedId;
    DELETE FROM [dbo].[tblDoc] WHERE [DeletePending] = @DeletedId;
    UPDATE d SET d.[DupStatus] = 'P'
    FROM [dbo].[tblDoc] d
        JOIN (SELECT MIN(g.[ID]) AS [Id] FROM [dbo].[tblDoc] g JOIN @DupIds ids ON ids.[Id] = g.[_DupID]
              WHERE g.[AttachLvl] = 0 AND ids.[LostPrimary] = 1 GROUP BY g.[_DupID] HAVING MAX(CASE WHEN g.[DupStatus] = 'P' THEN 1 ELSE 0 END) = 0) p
        ON d.[ID] = p.[Id] OR d.[AttachPID] = p.[Id];
    UPDATE d SET d.[DupStatus] = 'N'
    FROM [dbo].[tblDoc] d
        JOIN (SELECT g.[_DupID] FROM [dbo].[tblDoc] g JOIN @DupIds ids ON ids.[Id] = g.[_DupID]
              WHERE g.[AttachLvl] = 0 GROUP BY g.[_DupID] HAVING COUNT(*) = 1) s ON s.[_DupID] = d.[_DupID];

    INSERT INTO [dbo].[Audits] ([UserName], [Action], [Type], [AffectedID], [AffectedDescription], [Value])
    SELECT ISNULL(@UserName, N''), N'Delete', N'Documents', @DeletedId,
           CONCAT(COUNT(*), N' documents were deleted (Delete Id: ', @DeletedId, N', agent instance: ', @AgentInstanceId, N')'), CONCAT(COUNT(*), N'')
    FROM @Deleted HAVING COUNT(*) > 0;
    COMMIT TRANSACTION;

    SELECT [IxvaroId], [EdaId] FROM @Deleted;
    SELECT DISTINCT CASE v.[Path] WHEN N'.' THEN N'' ELSE v.[Path] + N'\' END + N'$EDD\$NativeFiles\'
           + STUFF(STUFF(LEFT(RIGHT('0000000' + CAST(x.[IxvaroId] AS VARCHAR(8)), 8), 6), 5, 0, '\'), 3, 0, '\') AS [Folder]
    FROM @Deleted x
        JOIN [dbo].[tblVolume] v ON v.[ID] = 1
    WHERE x.[IxvaroId] > 0
        AND NOT EXISTS (SELECT 1 FROM [dbo].[tblDoc] d WHERE d.[ID] / 100 = x.[IxvaroId] / 100);
END
GO
