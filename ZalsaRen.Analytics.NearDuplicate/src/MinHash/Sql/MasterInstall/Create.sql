-- NearDupe (MinHash) schema, run by MinHashSchemaManager.InstallSchema after it has created the
-- schema and before it writes [NearDupe].[VersionHistory]. Batches are split on GO lines.
-- Tables, types and procedures are those the MinHash repositories read, write and call.

-- Table-valued parameter types; columns in the order of the SqlMetaData in SqlHelpers.
CREATE TYPE [NearDupe].[IngestionRecord] AS TABLE (
  [docId] NVARCHAR(100) NOT NULL,
  [textSize] INT NOT NULL,
  [hashCode] BINARY(16) NOT NULL,
  [fingerprint] VARBINARY(8000) NOT NULL
);
CREATE TYPE [NearDupe].[DocIdList] AS TABLE ( [docId] NVARCHAR(100) NOT NULL );
CREATE TYPE [NearDupe].[IntegerList] AS TABLE ( [value] INT NOT NULL );
CREATE TYPE [NearDupe].[ComparisonResultList] AS TABLE ( [id] INT NOT NULL, [similars] VARBINARY(MAX) NULL );
CREATE TYPE [NearDupe].[ClusterAssignment] AS TABLE ( [fingerprint] INT NOT NULL, [master] INT NOT NULL );
CREATE TYPE [NearDupe].[SimilarityRecord] AS TABLE ( [original] INT NOT NULL, [similar] INT NOT NULL, [similarity] REAL NOT NULL );
GO

-- One row per distinct fingerprint; documents with the same text share it. [similars] holds the
-- 8-byte (id, similarity) entries written by SqlHelpers.BinaryEncode.
CREATE TABLE [NearDupe].[Fingerprint] (
  [id] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [textSize] INT NOT NULL,
  [hashCode] BINARY(16) NOT NULL,
  [fingerprint] VARBINARY(8000) NOT NULL,
  [similars] VARBINARY(MAX) NULL,
  [indexUpToDate] BIT NOT NULL,
  [lastActivity] DATETIME NULL
);

CREATE TABLE [NearDupe].[Document] (
  [docId] NVARCHAR(100) NOT NULL PRIMARY KEY,
  [fingerprintId] INT NOT NULL
);

-- A name used twice fails on the unique key (error 2627), which CreateResultSet turns into
-- DuplicateNameException.
CREATE TABLE [NearDupe].[ResultSet] (
  [id] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [name] NVARCHAR(255) NOT NULL UNIQUE,
  [notes] NVARCHAR(MAX) NULL
);

CREATE TABLE [NearDupe].[Grouping] (
  [resultSet] INT NOT NULL,
  [fingerprint] INT NOT NULL,
  [clusterMaster] INT NOT NULL,
  [familyMaster] INT NULL,
  [familyMasterDoc] NVARCHAR(100) NULL,
  [similarity] REAL NULL,
  PRIMARY KEY ( [resultSet], [fingerprint] )
);
GO

-- Adds the fingerprints not stored yet, then the documents. Returns one row per input document:
-- the MERGE action ('INSERT' for a new document, 'UPDATE' for a docId already stored) and the docId.
CREATE PROCEDURE [NearDupe].[Insert_Documents]
  @input [NearDupe].[IngestionRecord] READONLY
AS
BEGIN
  SET NOCOUNT ON;

  INSERT INTO [NearDupe].[Fingerprint] ( [textSize], [hashCode], [fingerprint], [indexUpToDate], [lastActivity] )
  SELECT DISTINCT i.[textSize], i.[hashCode], i.[fingerprint], 0, GETDATE()
  FROM @input i
  WHERE NOT EXISTS ( SELECT * FROM [NearDupe].[Fingerprint] f
                     WHERE f.[hashCode] = i.[hashCode] AND f.[textSize] = i.[textSize] );

  MERGE INTO [NearDupe].[Document] AS d
  USING ( SELECT i.[docId], MIN(f.[id]) AS [fingerprintId]
          FROM @input i
          JOIN [NearDupe].[Fingerprint] f ON f.[hashCode] = i.[hashCode] AND f.[textSize] = i.[textSize]
          GROUP BY i.[docId] ) AS s
  ON d.[docId] = s.[docId]
  WHEN MATCHED THEN
    UPDATE SET d.[fingerprintId] = d.[fingerprintId]
  WHEN NOT MATCHED THEN
    INSERT ( [docId], [fingerprintId] ) VALUES ( s.[docId], s.[fingerprintId] )
  OUTPUT $action, s.[docId];
END
GO
