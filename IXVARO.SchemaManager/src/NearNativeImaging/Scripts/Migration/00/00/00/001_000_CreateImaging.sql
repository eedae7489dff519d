-- Near-native imaging schema: the sessions, items and work queues that ImagingRepository reads and
-- writes under [img], the state lookup rows its item counts group by, and the table types it binds.
-- The same script runs in a case database, so the shared dbo.IntList type is created only if absent.
CREATE SCHEMA [img] AUTHORIZATION [dbo];
GO

IF TYPE_ID(N'[dbo].[IntList]') IS NULL
    CREATE TYPE [dbo].[IntList] AS TABLE ([Value] INT NULL);
GO

CREATE TABLE [img].[ImagingItemStates] (
    [Id] TINYINT NOT NULL CONSTRAINT [PK_ImagingItemStates] PRIMARY KEY,
    [Name] NVARCHAR(50) NOT NULL
);

INSERT INTO [img].[ImagingItemStates] ([Id], [Name])
VALUES (0, N'Pending'), (1, N'Success'), (2, N'Fail'), (3, N'Canceled'), (4, N'Blocked');

CREATE TABLE [img].[ResizingItemStates] (
    [Id] TINYINT NOT NULL CONSTRAINT [PK_ResizingItemStates] PRIMARY KEY,
    [Name] NVARCHAR(50) NOT NULL
);

INSERT INTO [img].[ResizingItemStates] ([Id], [Name])
VALUES (0, N'Pending'), (1, N'DownsizedEightFiveByEleven'), (2, N'DownsizedElevenBySeventeen'),
    (11, N'UpsizedKeepImageSize'), (12, N'UpsizedFitToPage'),
    (21, N'BothEightFiveByElevenAndKeepImageSize'), (22, N'BothElevenBySeventeenAndKeepImageSize'),
    (23, N'BothEightFiveByElevenAndFitToPage'), (24, N'BothElevenBySeventeenAndFitToPage'),
    (97, N'ResizeNotRequired'), (98, N'Fail'), (99, N'Canceled'),
    (100, N'ResizeOversizeCriticalError'), (101, N'ResizeUndersizeCriticalError'), (102, N'ResizeJpegError');

CREATE TABLE [img].[ImagingSessions] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ImagingSessions] PRIMARY KEY,
    [SessionName] NVARCHAR(255) NOT NULL,
    [Creator] NVARCHAR(255) NOT NULL,
    [OutputLocation] NVARCHAR(MAX) NULL,
    [CaseIdentifier] NVARCHAR(255) NOT NULL,
    [Created] DATETIME NOT NULL,
    [StateId] TINYINT NOT NULL,
    [IsFinalized] BIT NOT NULL CONSTRAINT [DF_ImagingSessions_IsFinalized] DEFAULT (0),
    [TotalDocsToBeImaged] INT NOT NULL CONSTRAINT [DF_ImagingSessions_TotalDocsToBeImaged] DEFAULT (0),
    [ProcessedDocuments] INT NOT NULL CONSTRAINT [DF_ImagingSessions_ProcessedDocuments] DEFAULT (0),
    [ProcessedPages] INT NOT NULL CONSTRAINT [DF_ImagingSessions_ProcessedPages] DEFAULT (0),
    [OutputTypeId] TINYINT NOT NULL,
    [ColorTypeId] TINYINT NOT NULL,
    [OutputFormatId] TINYINT NOT NULL,
    [HorizontalResolution] INT NOT NULL,
    [VerticalResolution] INT NOT NULL,
    [TimeOut] INT NULL,
    [SessionStartTime] DATETIME NULL,
    [LastUpdated] DATETIME NULL,
    [ErrorMessage] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ImagingSessions_ErrorMessage] DEFAULT (N''),
    [PixelFormatId] TINYINT NOT NULL,
    [Passwords] NVARCHAR(MAX) NOT NULL,
    [ResizingTypeId] TINYINT NOT NULL,
    [ResizingStartTime] DATETIME NULL,
    [TotalDocsToBeResized] INT NOT NULL CONSTRAINT [DF_ImagingSessions_TotalDocsToBeResized] DEFAULT (0),
    [ResizedDocuments] INT NOT NULL CONSTRAINT [DF_ImagingSessions_ResizedDocuments] DEFAULT (0),
    [ResizedPages] INT NOT NULL CONSTRAINT [DF_ImagingSessions_ResizedPages] DEFAULT (0),
    [PowerPointImagingTypeId] TINYINT NOT NULL
);

CREATE TABLE [img].[ImagingItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ImagingItems] PRIMARY KEY,
    [ImagingSessionId] INT NOT NULL,
    [DocumentIdentifier] UNIQUEIDENTIFIER NOT NULL,
    [ProducedImageFileName] NVARCHAR(MAX) NULL,
    [SourceFile] NVARCHAR(MAX) NOT NULL,
    [TimeZoneId] NVARCHAR(255) NOT NULL,
    [SourceFileTypeId] INT NOT NULL,
    [Password] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ImagingItems_Password] DEFAULT (N''),
    [ItemStateId] TINYINT NOT NULL CONSTRAINT [DF_ImagingItems_ItemStateId] DEFAULT (0),
    [StartTime] DATETIME NULL,
    [EndTime] DATETIME NULL,
    [TotalPages] INT NULL,
    [FileList] NVARCHAR(MAX) NULL,
    [ErrorMessage] NVARCHAR(MAX) NULL,
    [ResizingItemStateId] TINYINT NOT NULL CONSTRAINT [DF_ImagingItems_ResizingItemStateId] DEFAULT (0),
    [ResizingStartTime] DATETIME NULL,
    [ResizingEndTime] DATETIME NULL
);

CREATE TABLE [img].[ImagingQueueItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ImagingQueueItems] PRIMARY KEY,
    [ImagingSessionId] INT NOT NULL,
    [ImagingItemId] INT NOT NULL,
    [Locked] BIT NOT NULL CONSTRAINT [DF_ImagingQueueItems_Locked] DEFAULT (0),
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_ImagingQueueItems_AgentUid] DEFAULT (N''),
    [Attempts] INT NOT NULL CONSTRAINT [DF_ImagingQueueItems_Attempts] DEFAULT (0),
    [ErrorMessage] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ImagingQueueItems_ErrorMessage] DEFAULT (N'')
);

CREATE TABLE [img].[ResizingQueueItems] (
    [Id] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_ResizingQueueItems] PRIMARY KEY,
    [ImagingSessionId] INT NOT NULL,
    [ImagingItemId] INT NOT NULL,
    [Locked] BIT NOT NULL CONSTRAINT [DF_ResizingQueueItems_Locked] DEFAULT (0),
    [AgentUid] NVARCHAR(50) NOT NULL CONSTRAINT [DF_ResizingQueueItems_AgentUid] DEFAULT (N''),
    [Attempts] INT NOT NULL CONSTRAINT [DF_ResizingQueueItems_Attempts] DEFAULT (0),
    [ErrorMessage] NVARCHAR(MAX) NOT NULL CONSTRAINT [DF_ResizingQueueItems_ErrorMessage] DEFAULT (N'')
);

-- Column order follows the DataTables ImagingItemRepository fills for each type.
CREATE TYPE [img].[ImagingItemsTVP] AS TABLE (
    [ImagingSessionId] INT NOT NULL,
    [DocumentIdentifier] UNIQUEIDENTIFIER NOT NULL,
    [ProducedImageFileName] NVARCHAR(MAX) NULL,
    [SourceFile] NVARCHAR(MAX) NOT NULL,
    [TimeZoneId] NVARCHAR(255) NOT NULL,
    [SourceFileTypeId] INT NOT NULL,
    [Password] NVARCHAR(MAX) NOT NULL
);

CREATE TYPE [img].[ImagingItemsList] AS TABLE (
    [Id] INT NOT NULL,
    [StartTime] DATETIME NULL,
    [EndTime] DATETIME NULL,
    [ItemStateId] TINYINT NOT NULL,
    [TotalPages] INT NULL,
    [FileList] NVARCHAR(MAX) NULL,
    [ErrorMessage] NVARCHAR(MAX) NULL
);

CREATE TYPE [img].[ResizingItemsList] AS TABLE (
    [Id] INT NOT NULL,
    [ResizingStartTime] DATETIME NULL,
    [ResizingEndTime] DATETIME NULL,
    [ResizingItemStateId] TINYINT NOT NULL,
    [ErrorMessage] NVARCHAR(MAX) NULL
);
