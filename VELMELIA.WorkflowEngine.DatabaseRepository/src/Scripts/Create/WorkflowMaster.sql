-- Workflow engine repository schema, run batch by batch (split on GO) by
-- RepositoryDatabaseAdministrator.CreateDatabaseAsync on a newly created database.
-- Tables and columns are those the 051 repositories read and write.

CREATE TYPE [dbo].[IntList] AS TABLE ( [Value] INT NOT NULL );
GO

CREATE TABLE [dbo].[WorkspaceStatusEnum] ( [ID] TINYINT NOT NULL PRIMARY KEY, [Label] NVARCHAR(255) NOT NULL );
CREATE TABLE [dbo].[WorkflowStatusEnum] ( [ID] TINYINT NOT NULL PRIMARY KEY, [Label] NVARCHAR(255) NOT NULL );
CREATE TABLE [dbo].[TaskWorkStatusEnum] ( [ID] TINYINT NOT NULL PRIMARY KEY, [Label] NVARCHAR(255) NOT NULL );
CREATE TABLE [dbo].[FailedTaskActionEnum] ( [ID] TINYINT NOT NULL PRIMARY KEY, [Label] NVARCHAR(255) NOT NULL );
CREATE TABLE [dbo].[WorkflowTypeEnum] ( [ID] TINYINT NOT NULL PRIMARY KEY, [Label] NVARCHAR(255) NOT NULL );
GO

CREATE TABLE [dbo].[GeneralConfiguration] (
  [ConfigurationKey] NVARCHAR(255) NOT NULL PRIMARY KEY,
  [ConfigurationValue] NVARCHAR(MAX) NOT NULL
);

-- ValidateDatabaseVersion accepts only schema version 1.
INSERT INTO [dbo].[GeneralConfiguration] ( [ConfigurationKey], [ConfigurationValue] ) VALUES ( N'WorkflowDataSchemaVersion', N'1' );
GO

CREATE TABLE [dbo].[AuditLog] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [EntryTime] DATETIME NOT NULL,
  [EventDescription] NVARCHAR(MAX) NOT NULL
);

CREATE TABLE [dbo].[AgentApplicationVersion] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [ApplicationName] NVARCHAR(255) NOT NULL,
  [Version] NVARCHAR(255) NOT NULL,
  [IsLatestVersion] BIT NOT NULL
);

CREATE TABLE [dbo].[BaseAgentLibraryPaths] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [PathName] NVARCHAR(255) NOT NULL,
  [BaseDirectoryPath] NVARCHAR(MAX) NOT NULL
);

CREATE TABLE [dbo].[TaskDefinitions] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [Activity] NVARCHAR(255) NOT NULL,
  [Description] NVARCHAR(MAX) NOT NULL,
  [ApplicationName] NVARCHAR(255) NOT NULL,
  [Is32Bit] BIT NOT NULL,
  [BaseExePath] INT NOT NULL,
  [AgentWrapperExePath] NVARCHAR(MAX) NOT NULL,
  [BaseLibraryPath] INT NOT NULL,
  [TaskLibraryFileLocation] NVARCHAR(MAX) NOT NULL,
  [QueryForNumberOfInstances] BIT NOT NULL,
  [MaxNumberOfInstancesPerWorkspace] INT NOT NULL,
  [MaxNumberOfNewInstancesToSpawn] INT NOT NULL,
  [FailureAction] TINYINT NOT NULL,
  [AvailableSlotChecksIgnoreOtherTaskTypes] BIT NOT NULL
);

CREATE TABLE [dbo].[WorkflowDefinitions] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [Name] NVARCHAR(255) NOT NULL,
  [Description] NVARCHAR(MAX) NOT NULL,
  [WorkflowVersion] NVARCHAR(255) NOT NULL,
  [MaxNumberOfWorkflowsPerWorkspace] INT NOT NULL,
  [TypeOfWorkflow] TINYINT NOT NULL,
  [TypeConfiguration] NVARCHAR(MAX) NOT NULL,
  [IsBlocking] BIT NOT NULL
);

-- StepDefinitionId is a TaskDefinitions ID, or a WorkflowDefinitions ID when IsWorkflowStep is 1.
CREATE TABLE [dbo].[WorkflowSteps] (
  [WorkflowDefinitionId] INT NOT NULL,
  [Sequence] INT NOT NULL,
  [StepDefinitionId] INT NOT NULL,
  [IsBlocking] BIT NOT NULL,
  [IsWorkflowStep] BIT NOT NULL
);
GO

CREATE TABLE [dbo].[ActiveWorkflows] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [StartTime] DATETIME NOT NULL,
  [LastUpdate] DATETIME NOT NULL,
  [ParentWorkflowID] INT NOT NULL,
  [WorkflowDefinitionID] INT NOT NULL,
  [WorkflowStep] INT NOT NULL,
  [Workspace] NVARCHAR(255) NOT NULL,
  [Status] TINYINT NOT NULL,
  [CurrentExecutingStep] INT NOT NULL,
  [ProgressInfo] NVARCHAR(MAX) NOT NULL,
  [Priority] INT NOT NULL,
  [ApplicationVersions] NVARCHAR(MAX) NOT NULL,
  [TaskInformation] NVARCHAR(MAX) NOT NULL
);

CREATE TABLE [dbo].[ActiveTasks] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [ParentWorkflowID] INT NOT NULL,
  [TaskDefinitionID] INT NOT NULL,
  [WorkflowStep] INT NOT NULL,
  [Workspace] NVARCHAR(255) NOT NULL,
  [ForcedAssignToServerName] NVARCHAR(255) NOT NULL,
  [StartTime] DATETIME NOT NULL,
  [LastUpdate] DATETIME NOT NULL,
  [Status] TINYINT NOT NULL,
  [StatusComment] NVARCHAR(MAX) NOT NULL,
  [NumberOfDesiredTaskInstances] INT NOT NULL,
  [NumberRetries] INT NOT NULL,
  [Priority] INT NOT NULL,
  [TaskInformation] NVARCHAR(MAX) NOT NULL,
  [ApplicationVersion] INT NOT NULL
);

CREATE TABLE [dbo].[ActiveTaskInstances] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [ParentTaskID] INT NOT NULL,
  [StartTime] DATETIME NOT NULL,
  [LastUpdate] DATETIME NOT NULL,
  [Status] TINYINT NOT NULL,
  [StatusComment] NVARCHAR(255) NOT NULL,
  [TaskWorkComplete] BIT NOT NULL,
  [ServerName] NVARCHAR(255) NOT NULL,
  [ProcessID] INT NOT NULL,
  [Progress] NVARCHAR(MAX) NOT NULL
);
GO

-- History rows keep the ID of the active row they were archived from.
CREATE TABLE [dbo].[WorkflowHistory] (
  [ID] INT NOT NULL PRIMARY KEY,
  [StartTime] DATETIME NOT NULL,
  [LastUpdate] DATETIME NOT NULL,
  [ParentWorkflowID] INT NOT NULL,
  [WorkflowDefinitionID] INT NOT NULL,
  [WorkflowStep] INT NOT NULL,
  [Workspace] NVARCHAR(255) NOT NULL,
  [Status] TINYINT NOT NULL,
  [Priority] INT NOT NULL,
  [ApplicationVersions] NVARCHAR(MAX) NOT NULL,
  [TaskInformation] NVARCHAR(MAX) NOT NULL,
  [Name] NVARCHAR(255) NOT NULL,
  [ApplicationVersionsDescription] NVARCHAR(MAX) NOT NULL
);

CREATE TABLE [dbo].[TaskHistory] (
  [ID] INT NOT NULL PRIMARY KEY,
  [ParentWorkflowID] INT NOT NULL,
  [TaskDefinitionID] INT NOT NULL,
  [WorkflowStep] INT NOT NULL,
  [Workspace] NVARCHAR(255) NOT NULL,
  [ApplicationVersion] NVARCHAR(255) NOT NULL,
  [ForcedAssignToServerName] NVARCHAR(255) NOT NULL,
  [StartTime] DATETIME NOT NULL,
  [LastUpdate] DATETIME NOT NULL,
  [Status] TINYINT NOT NULL,
  [StatusComment] NVARCHAR(MAX) NOT NULL,
  [NumberRetries] INT NOT NULL,
  [Priority] INT NOT NULL,
  [TaskInformation] NVARCHAR(MAX) NOT NULL,
  [Activity] NVARCHAR(255) NOT NULL,
  [WorkflowName] NVARCHAR(255) NOT NULL
);

CREATE TABLE [dbo].[TaskInstanceHistory] (
  [ID] INT NOT NULL PRIMARY KEY,
  [ParentTaskID] INT NOT NULL,
  [StartTime] DATETIME NOT NULL,
  [LastUpdate] DATETIME NOT NULL,
  [Status] TINYINT NOT NULL,
  [StatusComment] NVARCHAR(255) NOT NULL,
  [TaskWorkComplete] BIT NOT NULL,
  [ServerName] NVARCHAR(255) NOT NULL,
  [ProcessID] INT NOT NULL,
  [Activity] NVARCHAR(255) NOT NULL
);
GO

CREATE TABLE [dbo].[ServerConfiguration] (
  [ServerName] NVARCHAR(255) NOT NULL PRIMARY KEY,
  [LastStatusCheck] DATETIME NOT NULL,
  [InstalledApplicationVersions] NVARCHAR(MAX) NOT NULL,
  [NumberOfCores] INT NOT NULL,
  [ConnectionInfo] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[BrokerInstanceInfo] (
  [ServerName] NVARCHAR(255) NOT NULL PRIMARY KEY,
  [IsPrimaryBroker] BIT NOT NULL,
  [ConnectionInfo] NVARCHAR(MAX) NULL,
  [Priority] INT NOT NULL
);

CREATE TABLE [dbo].[TaskInstanceConstraints] (
  [TaskDefinitionID] INT NOT NULL,
  [ServerName] NVARCHAR(255) NOT NULL,
  [NumberOfAllowedInstances] INT NOT NULL,
  PRIMARY KEY ( [TaskDefinitionID], [ServerName] )
);

CREATE TABLE [dbo].[TaskServerConstraints] (
  [TaskDefinitionID] INT NOT NULL,
  [ServerName] NVARCHAR(255) NOT NULL,
  [Allowed] BIT NOT NULL,
  [Exclusive] BIT NOT NULL,
  PRIMARY KEY ( [TaskDefinitionID], [ServerName] )
);

CREATE TABLE [dbo].[WorkspaceHolds] (
  [Workspace] NVARCHAR(255) NOT NULL PRIMARY KEY,
  [Status] TINYINT NOT NULL,
  [HoldApplied] BIT NOT NULL,
  [LastUpdate] DATETIME NOT NULL
);
GO
