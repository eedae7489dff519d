-- Explore part of the management database: the shared properties (schema version, file-type
-- database setting, service version), the case listings and the agent rows the portal's jobs read
-- and write through the engine's management repositories (048). The engine's other management
-- tables (clients and users, audits, notifications, blacklists, file-type filter defaults, e-mail
-- hash configurations, service clients, recent activity and their views) are not written.
CREATE TYPE [dbo].[IntList] AS TABLE ([Value] INT NULL);
CREATE TYPE [dbo].[StringList] AS TABLE ([Value] NVARCHAR(4000) NULL);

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
