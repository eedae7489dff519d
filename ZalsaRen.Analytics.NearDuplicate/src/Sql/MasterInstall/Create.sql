-- Polaris (legacy T-code) schema, run by PolarisSchemaManager.InstallSchema after the Polaris
-- schema is created and before [Polaris].[VersionHistory] is written. Batches are split on GO lines.
-- Tables, types and procedures are those the Project/Database repositories and SqlServerProject
-- read, write and call.

-- Table-valued parameter types; columns in the order of the callers' SqlMetaData.
CREATE TYPE [Polaris].[DocumentList] AS TABLE (
  [docId] NVARCHAR(100) NOT NULL,
  [numBytes] INT NOT NULL,
  [hash] VARBINARY(32) NOT NULL,
  [tCode] VARBINARY(MAX) NOT NULL,
  [characterCount] INT NOT NULL,
  [SourceTimestamp] DATETIME NULL
);
CREATE TYPE [Polaris].[DocIdList] AS TABLE ( [docId] NVARCHAR(100) NOT NULL );
CREATE TYPE [Polaris].[SimilarList] AS TABLE (
  [hash1] INT NOT NULL,
  [hash2] INT NOT NULL,
  [clusterScore] TINYINT NOT NULL,
  [familyScore] TINYINT NULL
);
GO

CREATE TABLE [Polaris].[Settings] (
  [Name] NVARCHAR(128) NOT NULL PRIMARY KEY,
  [Value] NVARCHAR(MAX) NOT NULL
);

-- One set per ingestion call (DocSet_Create); [BatchId] is the batch its documents carry.
CREATE TABLE [Polaris].[DocSets] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [BatchId] INT NOT NULL
);

-- One row per distinct text hash; its T-code has the same ID.
CREATE TABLE [Polaris].[Hashes] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [DocSet] INT NOT NULL,
  [HashCode] VARBINARY(32) NOT NULL
);

CREATE TABLE [Polaris].[TCodes] (
  [ID] INT NOT NULL PRIMARY KEY,
  [CharacterCount] INT NOT NULL,
  [Code] VARBINARY(MAX) NOT NULL
);

-- [HashID] is 0 for a document without text (no hash row).
CREATE TABLE [Polaris].[Documents] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [DocID] NVARCHAR(100) NOT NULL UNIQUE,
  [Batch] INT NOT NULL,
  [HashID] INT NOT NULL,
  [NumBytes] INT NOT NULL,
  [SourceTimeStamp] DATETIME NULL
);

-- A comparison of the hashes of two document sets. [Status]: 0 waiting, 1 taken, 2 done.
CREATE TABLE [Polaris].[WorkUnits] (
  [Set1] INT NOT NULL,
  [Set2] INT NOT NULL,
  [Status] TINYINT NOT NULL,
  [LastActivity] DATETIME NULL,
  [Progress] TINYINT NOT NULL,
  [Workstation] NVARCHAR(16) NULL,
  PRIMARY KEY ( [Set1], [Set2] )
);

CREATE TABLE [Polaris].[Similars] (
  [Hash1] INT NOT NULL,
  [Hash2] INT NOT NULL,
  [ClusterScore] TINYINT NOT NULL,
  [FamilyScore] TINYINT NULL
);

CREATE TABLE [Polaris].[ExportStats] (
  [ID] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [Name] NVARCHAR(255) NOT NULL,
  [ClusterThreshold] TINYINT NOT NULL,
  [FamilyThreshold] TINYINT NOT NULL,
  [CreationDate] DATETIME NOT NULL,
  [BasedOn] INT NULL
);

-- [DocID] is a Hashes ID.
CREATE TABLE [Polaris].[ExportResults] (
  [ExportID] INT NOT NULL,
  [DocID] INT NOT NULL,
  [ClusterSort] INT NOT NULL,
  [FamilySort] INT NOT NULL,
  [DocumentSort] INT NOT NULL,
  [IsMaster] BIT NOT NULL,
  [Score] TINYINT NOT NULL
);
GO

-- Stores one ingestion batch as a new document set: its new hashes with their T-codes, its
-- documents, and a work unit pairing the new set with every set that has hashes (itself included).
-- Returns ($action, docId) per input document: 'INSERT' for a new document, 'UPDATE' for a docId
-- already stored (left as it was).
CREATE PROCEDURE [Polaris].[DocSet_Create]
  @input [Polaris].[DocumentList] READONLY
AS
BEGIN
  SET NOCOUNT ON;
  DECLARE @batch INT = ( SELECT ISNULL(MAX([BatchId]), 0) + 1 FROM [Polaris].[DocSets] );
  DECLARE @docSet INT;
  DECLARE @newHashes TABLE ( [ID] INT NOT NULL, [HashCode] VARBINARY(32) NOT NULL );

  INSERT INTO [Polaris].[DocSets] ( [BatchId] ) VALUES ( @batch );
  SET @docSet = CAST(SCOPE_IDENTITY() AS INT);

  INSERT INTO [Polaris].[Hashes] ( [DocSet], [HashCode] )
  OUTPUT INSERTED.[ID], INSERTED.[HashCode] INTO @newHashes
  SELECT @docSet, i.[hash]
  FROM ( SELECT DISTINCT [hash] FROM @input WHERE [numBytes] > 0 ) i
  WHERE NOT EXISTS ( SELECT * FROM [Polaris].[Hashes] h WHERE h.[HashCode] = i.[hash] );

  INSERT INTO [Polaris].[TCodes] ( [ID], [CharacterCount], [Code] )
  SELECT n.[ID], x.[characterCount], x.[tCode]
  FROM @newHashes n
  CROSS APPLY ( SELECT TOP (1) i.[characterCount], i.[tCode] FROM @input i WHERE i.[hash] = n.[HashCode] ) x;

  MERGE INTO [Polaris].[Documents] AS d
  USING ( SELECT i.[docId], i.[numBytes], i.[SourceTimestamp],
                 CASE WHEN i.[numBytes] > 0 THEN ( SELECT h.[ID] FROM [Polaris].[Hashes] h WHERE h.[HashCode] = i.[hash] ) ELSE 0 END AS [HashID]
          FROM @input i ) AS s
  ON d.[DocID] = s.[docId]
  WHEN MATCHED THEN
    UPDATE SET d.[Batch] = d.[Batch]
  WHEN NOT MATCHED THEN
    INSERT ( [DocID], [Batch], [HashID], [NumBytes], [SourceTimeStamp] )
    VALUES ( s.[docId], @batch, s.[HashID], s.[numBytes], s.[SourceTimestamp] )
  OUTPUT $action, s.[docId];

  IF EXISTS ( SELECT * FROM @newHashes )
    INSERT INTO [Polaris].[WorkUnits] ( [Set1], [Set2], [Status], [LastActivity], [Progress], [Workstation] )
    SELECT @docSet, ds.[ID], 0, NULL, 0, NULL
    FROM [Polaris].[DocSets] ds
    WHERE EXISTS ( SELECT * FROM [Polaris].[Hashes] h WHERE h.[DocSet] = ds.[ID] );
END
GO

-- Deletes the documents, then the hashes no document uses any more with their T-codes and similars.
CREATE PROCEDURE [Polaris].[Documents_Delete]
  @input [Polaris].[DocIdList] READONLY
AS
BEGIN
  SET NOCOUNT ON;
  DECLARE @orphans TABLE ( [ID] INT NOT NULL PRIMARY KEY );

  DELETE FROM [Polaris].[Documents] WHERE [DocID] IN ( SELECT [docId] FROM @input );

  INSERT INTO @orphans ( [ID] )
  SELECT h.[ID] FROM [Polaris].[Hashes] h
  WHERE NOT EXISTS ( SELECT * FROM [Polaris].[Documents] d WHERE d.[HashID] = h.[ID] );

  DELETE FROM [Polaris].[Similars] WHERE [Hash1] IN ( SELECT [ID] FROM @orphans ) OR [Hash2] IN ( SELECT [ID] FROM @orphans );
  DELETE FROM [Polaris].[TCodes] WHERE [ID] IN ( SELECT [ID] FROM @orphans );
  DELETE FROM [Polaris].[Hashes] WHERE [ID] IN ( SELECT [ID] FROM @orphans );
END
GO
