-- Explore part of the management database: the tables and views the engine's management
-- repositories (048) read and write. First the shared properties (schema version, file-type
-- database setting, service version), the case listings and the agent rows the portal's jobs
-- reach; then the blacklists, service clients and their log, clients and users, audits, e-mail
-- notifications, default file-type filters, recent activity, the e-mail hash configurations, and
-- the case status and agent activity views.
CREATE TYPE [dbo].[IntList] AS TABLE ([Value] INT NULL);
CREATE TYPE [dbo].[StringList] AS TABLE ([Value] NVARCHAR(4000) NULL);
CREATE TYPE [dbo].[GuidList] AS TABLE ([Value] UNIQUEIDENTIFIER NULL);

CREATE TABLE [dbo].[EdaSharedProperties] (
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [PK_EdaSharedProperties] PRIMARY KEY,
    [Value] NVARCHAR(MAX) NOT NULL,
    [LastMod] DATETIME NOT NULL CONSTRAINT [DF_EdaSharedProperties_LastMod] DEFAULT (GETUTCDATE()),
    [System] BIT NOT NULL CONSTRAINT [DF_EdaSharedProperties_System] DEFAULT (0),
    [Flags] INT NOT NULL CONSTRAINT [DF_EdaSharedProperties_Flags] DEFAULT (0)
);

CREATE TABLE [dbo].[EdaCaseListings] (
    [Uuid] NVARCHAR(50) NOT NULL,
    [Name] NVARCHAR(255) NOT NULL,
    [HomeDir] NVARCHAR(MAX) NOT NULL,
    [Description] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaCaseListings_Description] DEFAULT (N''),
    [Client] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaCaseListings_Client] DEFAULT (N''),
    [ClientId] INT NULL,
    [Matter] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaCaseListings_Matter] DEFAULT (N''),
    [LastOpened] DATETIME NULL,
    [LastOpenedBy] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaCaseListings_LastOpenedBy] DEFAULT (N''),
    [Server] NVARCHAR(255) NOT NULL,
    [DatabaseName] NVARCHAR(255) NOT NULL,
    [AuthMode] INT NOT NULL,
    [Login] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaCaseListings_Login] DEFAULT (N''),
    [Pwd] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaCaseListings_Pwd] DEFAULT (N''),
    [Deleted] BIT NOT NULL CONSTRAINT [DF_EdaCaseListings_Deleted] DEFAULT (0),
    [Active] BIT NOT NULL,
    [DateInactive] DATETIME NULL,
    [WorkPending] BIT NOT NULL CONSTRAINT [DF_EdaCaseListings_WorkPending] DEFAULT (0),
    [WorkPriority] INT NOT NULL CONSTRAINT [DF_EdaCaseListings_WorkPriority] DEFAULT (0),
    [WorkDesc] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaCaseListings_WorkDesc] DEFAULT (N''),
    [WorkRules] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaCaseListings_WorkRules] DEFAULT (N''),
    [PropertiesEx] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaCaseListings_PropertiesEx] DEFAULT (N''),
    [Suspended] BIT NOT NULL CONSTRAINT [DF_EdaCaseListings_Suspended] DEFAULT (0),
    [SuspensionType] INT NOT NULL CONSTRAINT [DF_EdaCaseListings_SuspensionType] DEFAULT (0),
    [SuspendedBy] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaCaseListings_SuspendedBy] DEFAULT (N''),
    [SuspendedOn] DATETIME NULL,
    [Created] DATETIME NULL,
    [Creator] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaCaseListings_Creator] DEFAULT (N''),
    [SchemaVersion] INT NOT NULL
);

-- Uid is the key: the agent registration inserts and falls back to an update when the insert fails.
CREATE TABLE [dbo].[EdaAgents] (
    [Uid] NVARCHAR(50) NOT NULL CONSTRAINT [PK_EdaAgents] PRIMARY KEY,
    [ServiceUid] NVARCHAR(50) NOT NULL,
    [CaseUuid] NVARCHAR(50) NOT NULL,
    [AgentProcess] INT NOT NULL,
    [AgentProcessDetail] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaAgents_AgentProcessDetail] DEFAULT (N''),
    [Running] BIT NOT NULL,
    [Pid] INT NOT NULL,
    [SessionId] INT NOT NULL CONSTRAINT [DF_EdaAgents_SessionId] DEFAULT (0),
    [LastUpdated] DATETIME NOT NULL,
    [Cancel] BIT NOT NULL CONSTRAINT [DF_EdaAgents_Cancel] DEFAULT (0),
    [CancelReason] INT NOT NULL CONSTRAINT [DF_EdaAgents_CancelReason] DEFAULT (0),
    [Throughput] FLOAT NOT NULL CONSTRAINT [DF_EdaAgents_Throughput] DEFAULT (0),
    [ContainerProcessed] BIGINT NOT NULL CONSTRAINT [DF_EdaAgents_ContainerProcessed] DEFAULT (0),
    [CurrentFile] NVARCHAR(MAX) NULL,
    [CurrentFileStart] DATETIME NULL,
    [CurrentFileSize] BIGINT NULL,
    [RetryCount] INT NULL
);

CREATE TABLE [dbo].[EdaCaseBlackListings] (
    [Active] BIT NOT NULL CONSTRAINT [DF_EdaCaseBlackListings_Active] DEFAULT (0),
    [Attempts] INT NOT NULL CONSTRAINT [DF_EdaCaseBlackListings_Attempts] DEFAULT (0),
    [CaseUuid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_EdaCaseBlackListings_CaseUuid] DEFAULT (N''),
    [Created] DATETIME NOT NULL CONSTRAINT [DF_EdaCaseBlackListings_Created] DEFAULT (GETUTCDATE()),
    [Detail] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaCaseBlackListings_Detail] DEFAULT (N''),
    [Reason] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaCaseBlackListings_Reason] DEFAULT (N''),
    [ServiceUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_EdaCaseBlackListings_ServiceUid] DEFAULT (N'')
);

CREATE TABLE [dbo].[EdaServiceClients] (
    [Uid] NVARCHAR(50) NOT NULL CONSTRAINT [PK_EdaServiceClients] PRIMARY KEY,
    [ClientType] INT NOT NULL CONSTRAINT [DF_EdaServiceClients_ClientType] DEFAULT (0),
    [LastUpdated] DATETIME NOT NULL CONSTRAINT [DF_EdaServiceClients_LastUpdated] DEFAULT (GETUTCDATE()),
    [LoggedOnAs] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaServiceClients_LoggedOnAs] DEFAULT (N''),
    [MaxAgents] INT NOT NULL CONSTRAINT [DF_EdaServiceClients_MaxAgents] DEFAULT (0),
    [ReloadConfiguration] BIT NOT NULL CONSTRAINT [DF_EdaServiceClients_ReloadConfiguration] DEFAULT (0),
    [Running] BIT NOT NULL CONSTRAINT [DF_EdaServiceClients_Running] DEFAULT (0),
    [ServiceConfig] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaServiceClients_ServiceConfig] DEFAULT (N''),
    [ServiceInfo] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaServiceClients_ServiceInfo] DEFAULT (N''),
    [ServiceState] INT NOT NULL CONSTRAINT [DF_EdaServiceClients_ServiceState] DEFAULT (0),
    [SuspendUntil] DATETIME NULL,
    [Versions] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaServiceClients_Versions] DEFAULT (N'')
);

CREATE TABLE [dbo].[EdaServiceClientLog] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EdaServiceClientLog] PRIMARY KEY,
    [Created] DATETIME NOT NULL CONSTRAINT [DF_EdaServiceClientLog_Created] DEFAULT (GETUTCDATE()),
    [Detail] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaServiceClientLog_Detail] DEFAULT (N''),
    [Event] NVARCHAR(50) NOT NULL CONSTRAINT [DF_EdaServiceClientLog_Event] DEFAULT (N''),
    [Message] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaServiceClientLog_Message] DEFAULT (N''),
    [ServiceUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_EdaServiceClientLog_ServiceUid] DEFAULT (N''),
    [Type] NVARCHAR(50) NOT NULL CONSTRAINT [DF_EdaServiceClientLog_Type] DEFAULT (N'')
);

CREATE TABLE [dbo].[EdaClients] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EdaClients] PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaClients_Name] DEFAULT (N'')
);

CREATE TABLE [dbo].[EdaClientUsers] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EdaClientUsers] PRIMARY KEY,
    [ClientId] INT NOT NULL CONSTRAINT [DF_EdaClientUsers_ClientId] DEFAULT (0),
    [UserId] UNIQUEIDENTIFIER NOT NULL
);

CREATE TABLE [dbo].[EdaCaseUsers] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EdaCaseUsers] PRIMARY KEY,
    [CaseUuid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_EdaCaseUsers_CaseUuid] DEFAULT (N''),
    [UserId] UNIQUEIDENTIFIER NOT NULL
);

CREATE TABLE [dbo].[EdaUserAudits] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EdaUserAudits] PRIMARY KEY,
    [Action] INT NOT NULL CONSTRAINT [DF_EdaUserAudits_Action] DEFAULT (0),
    [Changes] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaUserAudits_Changes] DEFAULT (N''),
    [PerformedBy] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaUserAudits_PerformedBy] DEFAULT (N''),
    [PerformedOn] DATETIME NOT NULL CONSTRAINT [DF_EdaUserAudits_PerformedOn] DEFAULT (GETUTCDATE()),
    [UserId] UNIQUEIDENTIFIER NOT NULL,
    [Username] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EdaUserAudits_Username] DEFAULT (N'')
);

CREATE TABLE [dbo].[GlobalAudits] (
    [Action] INT NOT NULL CONSTRAINT [DF_GlobalAudits_Action] DEFAULT (0),
    [AdditionalData] NVARCHAR(MAX) NULL,
    [AffectedDescription] NVARCHAR(MAX) NULL,
    [AffectedId] INT NOT NULL CONSTRAINT [DF_GlobalAudits_AffectedId] DEFAULT (0),
    [Timestamp] DATETIME NOT NULL CONSTRAINT [DF_GlobalAudits_Timestamp] DEFAULT (GETUTCDATE()),
    [Type] NVARCHAR(255) NOT NULL CONSTRAINT [DF_GlobalAudits_Type] DEFAULT (N''),
    [UserName] NVARCHAR(255) NOT NULL CONSTRAINT [DF_GlobalAudits_UserName] DEFAULT (N'')
);

CREATE TABLE [dbo].[EmailNotifications] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EmailNotifications] PRIMARY KEY,
    [EmailAddresses] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EmailNotifications_EmailAddresses] DEFAULT (N''),
    [EventType] INT NOT NULL CONSTRAINT [DF_EmailNotifications_EventType] DEFAULT (0),
    [Scope] NVARCHAR(50) NULL
);

CREATE TABLE [dbo].[EmailNotificationEvents] (
    [ActivityId] INT NOT NULL CONSTRAINT [DF_EmailNotificationEvents_ActivityId] DEFAULT (0),
    [EventTypeId] INT NOT NULL CONSTRAINT [DF_EmailNotificationEvents_EventTypeId] DEFAULT (0),
    [Description] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EmailNotificationEvents_Description] DEFAULT (N'')
);

CREATE TABLE [dbo].[EdaDefaultFileTypeFilters] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EdaDefaultFileTypeFilters] PRIMARY KEY,
    [FileTypeId] INT NOT NULL CONSTRAINT [DF_EdaDefaultFileTypeFilters_FileTypeId] DEFAULT (0),
    [Include] BIT NOT NULL CONSTRAINT [DF_EdaDefaultFileTypeFilters_Include] DEFAULT (0)
);

CREATE TABLE [dbo].[EdaExploreRecentActivity] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EdaExploreRecentActivity] PRIMARY KEY,
    [CaseUuid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_EdaExploreRecentActivity_CaseUuid] DEFAULT (N''),
    [CreatedDate] DATETIME NOT NULL CONSTRAINT [DF_EdaExploreRecentActivity_CreatedDate] DEFAULT (GETUTCDATE()),
    [Filters] NVARCHAR(MAX) NULL,
    [ResourceId] INT NOT NULL CONSTRAINT [DF_EdaExploreRecentActivity_ResourceId] DEFAULT (0),
    [Title] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_EdaExploreRecentActivity_Title] DEFAULT (N''),
    [Type] NVARCHAR(50) NOT NULL CONSTRAINT [DF_EdaExploreRecentActivity_Type] DEFAULT (N''),
    [UpdatedDate] DATETIME NOT NULL CONSTRAINT [DF_EdaExploreRecentActivity_UpdatedDate] DEFAULT (GETUTCDATE()),
    [UserId] UNIQUEIDENTIFIER NOT NULL
);

CREATE TABLE [dbo].[EmailHashConfigurations] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_EmailHashConfigurations] PRIMARY KEY,
    [ConfigurationMemberHash] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EmailHashConfigurations_ConfigurationMemberHash] DEFAULT (N''),
    [ConfigurationName] NVARCHAR(255) NOT NULL CONSTRAINT [DF_EmailHashConfigurations_ConfigurationName] DEFAULT (N''),
    [VersionNumber] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurations_VersionNumber] DEFAULT (0)
);

CREATE TABLE [dbo].[EmailHashConfigurationMembers] (
    [ConfigurationId] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationMembers_ConfigurationId] DEFAULT (0),
    [MemberId] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationMembers_MemberId] DEFAULT (0),
    [SortOrder] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationMembers_SortOrder] DEFAULT (0)
);

CREATE TABLE [dbo].[EmailHashConfigurationHistory] (
    [ConfigurationId] INT NOT NULL CONSTRAINT [DF_EmailHashConfigurationHistory_ConfigurationId] DEFAULT (0),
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

-- A case's status as the case list shows it, from the listing's own flags.
GO
CREATE VIEW [dbo].[CaseListStatus_View]
AS
SELECT ecl.[Uuid], ecl.[Name], ecl.[HomeDir], ecl.[LastOpened] AS [Last Accessed], ecl.[WorkPending], ecl.[WorkPriority],
       CASE WHEN ecl.[Deleted] = 1 THEN N'Deleted'
            WHEN ecl.[Suspended] = 1 THEN N'Suspended'
            WHEN ecl.[Active] = 0 THEN N'Inactive'
            ELSE N'Active' END AS [Status]
FROM [dbo].[EdaCaseListings] ecl;
GO
-- The running agents and the file each one is on: the agent, the service that runs it, its
-- activity (the detail text, else the activity number), the current file and its retries.
CREATE VIEW [dbo].[AgentActivity_View]
AS
SELECT a.[Uid] AS [Agent], a.[ServiceUid] AS [Machine],
       COALESCE(NULLIF(a.[AgentProcessDetail], N''), CAST(a.[AgentProcess] AS NVARCHAR(50))) AS [Activity],
       a.[CurrentFileStart] AS [StartTime], a.[CurrentFile] AS [FileName], a.[CurrentFileSize] AS [FileSize],
       a.[RetryCount] AS [Attempts], a.[CaseUuid]
FROM [dbo].[EdaAgents] a
WHERE a.[Running] = 1;
GO
