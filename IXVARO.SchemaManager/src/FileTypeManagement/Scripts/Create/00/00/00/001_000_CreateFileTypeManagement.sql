-- File-type management schema: the file-type catalogue and the applications it names, as the
-- interop's FtmDatabaseReader and the portal's importer read them (tblFileTypes joined to tblApps).
CREATE TABLE [dbo].[tblApps] (
    [_AppCode] INT NOT NULL CONSTRAINT [PK_tblApps] PRIMARY KEY,
    [_AppName] NVARCHAR(255) NOT NULL
);

CREATE TABLE [dbo].[tblFileTypes] (
    [_fiIndex] INT NOT NULL CONSTRAINT [PK_tblFileTypes] PRIMARY KEY,
    [_fiExt] NVARCHAR(MAX) NOT NULL,
    [_fiActiveExt] NVARCHAR(255) NOT NULL,
    [_fiText] BIT NOT NULL,
    [_fiInc] BIT NOT NULL,
    [_fiExc] BIT NOT NULL,
    [_fiAppID] INT NOT NULL
);
