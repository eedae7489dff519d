-- IXVARO part of the management database: the case list the portal adapter (014) browses and the
-- EDA integration (002) registers new cases in.
CREATE TABLE [dbo].[TblCases] (
    [CaseID] INT IDENTITY(1,1) NOT NULL CONSTRAINT [PK_TblCases] PRIMARY KEY,
    [CaseName] NVARCHAR(255) NOT NULL,
    [CaseDir] NVARCHAR(MAX) NOT NULL,
    [Description] NVARCHAR(MAX) NULL,
    [ProjectID] INT NULL,
    [DataEngine] INT NULL,
    [ProphetEnabled] NVARCHAR(10) NULL,
    [Active] BIT NULL,
    [DateInactive] DATETIME NULL,
    [DateCreated] DATETIME NULL,
    [DateLastOpened] DATETIME NULL,
    [ProcessingEngine] SMALLINT NULL
);
