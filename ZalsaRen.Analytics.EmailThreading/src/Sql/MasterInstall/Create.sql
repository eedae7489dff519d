-- Threading schema, run by SchemaManager.InstallThreadingSchema after the Threading schema is
-- created and before [Threading].[VersionHistory] is written. Batches are split on GO lines.
-- Tables, types, the view and the procedures are those the 040 repositories read, write and call.

-- Table-valued parameter types.
CREATE TYPE [Threading].[DocIdList] AS TABLE ( [docId] NVARCHAR(128) NOT NULL );
CREATE TYPE [Threading].[MessageListTable] AS TABLE ( [id] INT NOT NULL );
CREATE TYPE [Threading].[NamesInsertTable] AS TABLE ( [name] NVARCHAR(256) NULL, [address] NVARCHAR(256) NULL );
CREATE TYPE [Threading].[ParagraphsInsertTable] AS TABLE ( [hash] BINARY(20) NOT NULL, [text] NVARCHAR(MAX) NOT NULL );
CREATE TYPE [Threading].[RecipientListInsertTable] AS TABLE ( [messageId] INT NOT NULL, [nameSet] INT NOT NULL );
CREATE TYPE [Threading].[ThreadDataTable] AS TABLE (
  [resultSet] INT NOT NULL,
  [docId] NVARCHAR(128) NOT NULL,
  [parentId] NVARCHAR(128) NULL,
  [isDuplicate] BIT NOT NULL,
  [thread] INT NOT NULL,
  [threadSize] INT NOT NULL,
  [threadModified] DATETIME NOT NULL,
  [indexString] NVARCHAR(MAX) NOT NULL,
  [inclusiveMessage] BIT NOT NULL,
  [inclusiveAttachment] BIT NOT NULL,
  [sort] INT NOT NULL
);
GO

-- A load of documents (LoadRepository.CreateLoad); [Documents].[batch] refers to it.
CREATE TABLE [Threading].[Batches] (
  [id] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [name] NVARCHAR(128) NOT NULL,
  [complete] BIT NOT NULL
);

-- [parentId] is NULL for a top-level document and the parent's docId for an attachment.
CREATE TABLE [Threading].[Documents] (
  [docId] NVARCHAR(128) NOT NULL CONSTRAINT [pk__documents__docid] PRIMARY KEY,
  [parentId] NVARCHAR(128) NULL,
  [batch] INT NOT NULL,
  [fileHash] NVARCHAR(MAX) NULL
);

CREATE TABLE [Threading].[Names] (
  [id] INT IDENTITY(1, 1) NOT NULL CONSTRAINT [pk__names__id] PRIMARY KEY,
  [name] NVARCHAR(256) NULL,
  [address] NVARCHAR(256) NULL,
  CONSTRAINT [uq__names__address_name] UNIQUE ( [address], [name] )
);

CREATE TABLE [Threading].[Paragraphs] (
  [id] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [hash] BINARY(20) NOT NULL CONSTRAINT [unique_paragraphs_hash] UNIQUE,
  [text] NVARCHAR(MAX) NOT NULL
);

-- One row per message of a document: the top message has quoteOrder 0, each quoted message the
-- next number. [sent] holds DateTime ticks. [groupid] is the id of the message this one is a
-- duplicate of (its own id for a master), NULL until deduplicated.
CREATE TABLE [Threading].[Messages] (
  [id] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [docId] NVARCHAR(128) NOT NULL,
  [quoteOrder] INT NOT NULL,
  [sent] BIGINT NOT NULL,
  [subject] NVARCHAR(200) NOT NULL,
  [from] INT NOT NULL,
  [body] INT NOT NULL,
  [conversationIndex] NVARCHAR(MAX) NULL,
  [groupid] INT NULL
);

CREATE TABLE [Threading].[Messages_to] (
  [messageId] INT NOT NULL,
  [nameSet] INT NOT NULL,
  CONSTRAINT [pk__messages_to__messageid_nameset] PRIMARY KEY ( [messageId], [nameSet] )
);

CREATE TABLE [Threading].[Messages_cc] (
  [messageId] INT NOT NULL,
  [nameSet] INT NOT NULL,
  CONSTRAINT [pk__messages_cc__messageid_nameset] PRIMARY KEY ( [messageId], [nameSet] )
);

CREATE TABLE [Threading].[Messages_bcc] (
  [messageId] INT NOT NULL,
  [nameSet] INT NOT NULL,
  PRIMARY KEY ( [messageId], [nameSet] )
);

CREATE TABLE [Threading].[Messages_attachments] (
  [messageId] INT NOT NULL,
  [value] NVARCHAR(MAX) NOT NULL
);

-- Inferred name matches, stored in both directions.
CREATE TABLE [Threading].[NameMatch] (
  [name1] INT NOT NULL,
  [name2] INT NOT NULL,
  PRIMARY KEY ( [name1], [name2] )
);

CREATE TABLE [Threading].[Threads] (
  [id] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY
);

-- [id] is the first column: GetFailedResultSets reads it from SELECT *.
CREATE TABLE [Threading].[ResultSets] (
  [id] INT IDENTITY(1, 1) NOT NULL PRIMARY KEY,
  [name] NVARCHAR(MAX) NOT NULL,
  [creationDate] DATETIME NOT NULL,
  [complete] BIT NOT NULL
);

-- Thread data per result set. New rows carry [indexString] (e.g. "12.1.2", "12.1.A1"); [index]
-- and [AttachSort] are the hierarchy form GetThreadMembers and Result_GetIndexData_ForDocument
-- fall back on when [indexString] is NULL.
CREATE TABLE [Threading].[ThreadIndex] (
  [resultSet] INT NOT NULL,
  [docId] NVARCHAR(128) NOT NULL,
  [parentId] NVARCHAR(128) NULL,
  [isDuplicate] BIT NOT NULL,
  [thread] INT NULL,
  [threadSize] INT NOT NULL,
  [threadModified] DATETIME NOT NULL,
  [indexString] NVARCHAR(MAX) NULL,
  [index] HIERARCHYID NULL,
  [AttachSort] INT NULL,
  [inclusiveMessage] BIT NOT NULL,
  [inclusiveAttachment] BIT NOT NULL,
  [sort] INT NOT NULL,
  CONSTRAINT [pk__threadindex__resultset_docid] PRIMARY KEY ( [resultSet], [docId] )
);
GO

CREATE VIEW [Threading].[Results]
AS
SELECT [resultSet], [thread], [threadModified] AS [TimeStamp], [docId]
FROM [Threading].[ThreadIndex];
GO

-- Loads and documents.
CREATE PROCEDURE [Threading].[Batch_Create] @name NVARCHAR(128)
AS
BEGIN
  SET NOCOUNT ON;
  INSERT INTO [Threading].[Batches] ( [name], [complete] ) OUTPUT INSERTED.[id] VALUES ( @name, 0 );
END
GO

CREATE PROCEDURE [Threading].[Batch_Complete] @id INT
AS
  UPDATE [Threading].[Batches] SET [complete] = 1 WHERE [id] = @id;
GO

-- IngestionRepository passes a document's own docId as parent when it has none.
CREATE PROCEDURE [Threading].[Document_Insert] @docId NVARCHAR(128), @parentId NVARCHAR(128), @batch INT, @fileHash NVARCHAR(MAX)
AS
  INSERT INTO [Threading].[Documents] ( [docId], [parentId], [batch], [fileHash] )
  VALUES ( @docId, NULLIF(@parentId, @docId), @batch, @fileHash );
GO

CREATE PROCEDURE [Threading].[Document_GetAttachmentFileHashes] @parentId NVARCHAR(128)
AS
  SELECT [fileHash] FROM [Threading].[Documents] WHERE [parentId] = @parentId AND [fileHash] IS NOT NULL;
GO

-- Returns (id, name, address) of every input name set, adding the ones not stored yet.
CREATE PROCEDURE [Threading].[Name_Upsert] @input [Threading].[NamesInsertTable] READONLY
AS
BEGIN
  SET NOCOUNT ON;
  INSERT INTO [Threading].[Names] ( [name], [address] )
  SELECT DISTINCT i.[name], i.[address]
  FROM @input i
  WHERE NOT EXISTS ( SELECT * FROM [Threading].[Names] n
                     WHERE EXISTS ( SELECT n.[name], n.[address] INTERSECT SELECT i.[name], i.[address] ) );

  SELECT DISTINCT n.[id], n.[name], n.[address]
  FROM @input i
  JOIN [Threading].[Names] n ON EXISTS ( SELECT n.[name], n.[address] INTERSECT SELECT i.[name], i.[address] );
END
GO

-- Returns the id of the paragraph with the input hash, adding it when not stored yet.
CREATE PROCEDURE [Threading].[Paragraph_Upsert] @input [Threading].[ParagraphsInsertTable] READONLY
AS
BEGIN
  SET NOCOUNT ON;
  INSERT INTO [Threading].[Paragraphs] ( [hash], [text] )
  SELECT i.[hash], i.[text] FROM @input i
  WHERE NOT EXISTS ( SELECT * FROM [Threading].[Paragraphs] p WHERE p.[hash] = i.[hash] );

  SELECT TOP (1) p.[id] FROM [Threading].[Paragraphs] p JOIN @input i ON p.[hash] = i.[hash];
END
GO

CREATE PROCEDURE [Threading].[Message_InsertBaseDetails]
  @docId NVARCHAR(128), @quoteOrder INT, @sent BIGINT, @subject NVARCHAR(200), @from INT, @body INT, @conversationIndex NVARCHAR(MAX)
AS
BEGIN
  SET NOCOUNT ON;
  INSERT INTO [Threading].[Messages] ( [docId], [quoteOrder], [sent], [subject], [from], [body], [conversationIndex] )
  OUTPUT INSERTED.[id]
  VALUES ( @docId, @quoteOrder, @sent, @subject, @from, @body, @conversationIndex );
END
GO

CREATE PROCEDURE [Threading].[Message_to_Insert] @input [Threading].[RecipientListInsertTable] READONLY
AS
  INSERT INTO [Threading].[Messages_to] ( [messageId], [nameSet] ) SELECT DISTINCT [messageId], [nameSet] FROM @input;
GO

CREATE PROCEDURE [Threading].[Message_cc_Insert] @input [Threading].[RecipientListInsertTable] READONLY
AS
  INSERT INTO [Threading].[Messages_cc] ( [messageId], [nameSet] ) SELECT DISTINCT [messageId], [nameSet] FROM @input;
GO

CREATE PROCEDURE [Threading].[Message_bcc_Insert] @input [Threading].[RecipientListInsertTable] READONLY
AS
  INSERT INTO [Threading].[Messages_bcc] ( [messageId], [nameSet] ) SELECT DISTINCT [messageId], [nameSet] FROM @input;
GO

CREATE PROCEDURE [Threading].[Message_attachments_Insert] @messageId INT, @attachment NVARCHAR(MAX)
AS
  INSERT INTO [Threading].[Messages_attachments] ( [messageId], [value] ) VALUES ( @messageId, @attachment );
GO

-- Reading messages. A message's docId identifies its document; the top message has quoteOrder 0.
CREATE PROCEDURE [Threading].[Message_GetBaseDetails] @docid NVARCHAR(128)
AS
  -- Deepest quotation first, so MessageRepository.CreateMessages ends on the top message.
  SELECT m.[id], m.[groupid], m.[sent], m.[subject], m.[from], n.[name], n.[address], m.[quoteOrder],
         p.[id], p.[hash], p.[text], m.[conversationIndex], d.[parentId], d.[batch]
  FROM [Threading].[Messages] m
  JOIN [Threading].[Names] n ON n.[id] = m.[from]
  JOIN [Threading].[Paragraphs] p ON p.[id] = m.[body]
  JOIN [Threading].[Documents] d ON d.[docId] = m.[docId]
  WHERE m.[docId] = @docid
  ORDER BY m.[quoteOrder] DESC;
GO

-- Six result sets: the top message (id, sent, subject, from name, from address), its to, cc and
-- bcc names, its attachments, and every name in the document's messages (conversants).
CREATE PROCEDURE [Threading].[Message_GetExportData] @docId NVARCHAR(128)
AS
BEGIN
  SET NOCOUNT ON;
  DECLARE @id INT = ( SELECT [id] FROM [Threading].[Messages] WHERE [docId] = @docId AND [quoteOrder] = 0 );

  SELECT m.[id], m.[sent], m.[subject], n.[name], n.[address]
  FROM [Threading].[Messages] m JOIN [Threading].[Names] n ON n.[id] = m.[from]
  WHERE m.[id] = @id;

  SELECT n.[name], n.[address] FROM [Threading].[Messages_to] r JOIN [Threading].[Names] n ON n.[id] = r.[nameSet] WHERE r.[messageId] = @id;
  SELECT n.[name], n.[address] FROM [Threading].[Messages_cc] r JOIN [Threading].[Names] n ON n.[id] = r.[nameSet] WHERE r.[messageId] = @id;
  SELECT n.[name], n.[address] FROM [Threading].[Messages_bcc] r JOIN [Threading].[Names] n ON n.[id] = r.[nameSet] WHERE r.[messageId] = @id;
  SELECT [value] FROM [Threading].[Messages_attachments] WHERE [messageId] = @id;

  SELECT n.[name], n.[address]
  FROM [Threading].[Names] n
  WHERE n.[id] IN ( SELECT m.[from] FROM [Threading].[Messages] m WHERE m.[docId] = @docId
                    UNION SELECT r.[nameSet] FROM [Threading].[Messages_to] r JOIN [Threading].[Messages] m ON m.[id] = r.[messageId] WHERE m.[docId] = @docId
                    UNION SELECT r.[nameSet] FROM [Threading].[Messages_cc] r JOIN [Threading].[Messages] m ON m.[id] = r.[messageId] WHERE m.[docId] = @docId
                    UNION SELECT r.[nameSet] FROM [Threading].[Messages_bcc] r JOIN [Threading].[Messages] m ON m.[id] = r.[messageId] WHERE m.[docId] = @docId );
END
GO

CREATE PROCEDURE [Threading].[Message_GetDocId] @id INT
AS
  SELECT [docId] FROM [Threading].[Messages] WHERE [id] = @id;
GO

CREATE PROCEDURE [Threading].[Message_GetAllDocIds]
AS
  SELECT [docId] FROM [Threading].[Messages] WHERE [quoteOrder] = 0;
GO

CREATE PROCEDURE [Threading].[Message_GetAllSubjects]
AS
  SELECT DISTINCT [subject] FROM [Threading].[Messages] WHERE [quoteOrder] = 0;
GO

CREATE PROCEDURE [Threading].[Message_GetAll_BySubject] @subject NVARCHAR(200)
AS
  SELECT [docId] FROM [Threading].[Messages] WHERE [quoteOrder] = 0 AND [subject] = @subject;
GO

-- Only messages that are not duplicates of another (not yet grouped, or their own group master).
CREATE PROCEDURE [Threading].[Message_GetDistinct_BySubject] @subject NVARCHAR(200)
AS
  SELECT [docId] FROM [Threading].[Messages]
  WHERE [quoteOrder] = 0 AND [subject] = @subject AND ( [groupid] IS NULL OR [groupid] = [id] );
GO

CREATE PROCEDURE [Threading].[Message_GetSubjects_ForUndeduplicatedMessages]
AS
  SELECT DISTINCT [subject] FROM [Threading].[Messages] WHERE [quoteOrder] = 0 AND [groupid] IS NULL;
GO

-- (docId, subject) for documents whose messages (top message and quotations) carry more than one
-- subject, a page of at most @maximumIds documents after @startingPoint at a time.
-- @lastCheckedID is the page's last docId, or NULL when no documents are left.
CREATE PROCEDURE [Threading].[Message_GetSubjectsThatAppearTogether]
  @maximumIds INT, @startingPoint NVARCHAR(128), @lastCheckedID NVARCHAR(128) OUTPUT
AS
BEGIN
  SET NOCOUNT ON;
  DECLARE @page TABLE ( [docId] NVARCHAR(128) NOT NULL PRIMARY KEY );

  INSERT INTO @page ( [docId] )
  SELECT DISTINCT TOP (@maximumIds) [docId]
  FROM [Threading].[Messages]
  WHERE @startingPoint IS NULL OR [docId] > @startingPoint
  ORDER BY [docId];

  SET @lastCheckedID = CASE WHEN ( SELECT COUNT(*) FROM @page ) < @maximumIds THEN NULL
                            ELSE ( SELECT MAX([docId]) FROM @page ) END;

  SELECT DISTINCT m.[docId], m.[subject]
  FROM [Threading].[Messages] m
  JOIN @page p ON p.[docId] = m.[docId]
  WHERE m.[docId] IN ( SELECT [docId] FROM [Threading].[Messages] GROUP BY [docId] HAVING COUNT(DISTINCT [subject]) > 1 );
END
GO

-- Counting and deduplication.
CREATE PROCEDURE [Threading].[Message_Count_TopLevel]
AS
  SELECT COUNT(*) FROM [Threading].[Messages] WHERE [quoteOrder] = 0;
GO

CREATE PROCEDURE [Threading].[Message_Count_Unprocessed]
AS
  SELECT COUNT(*) FROM [Threading].[Messages] WHERE [quoteOrder] = 0 AND [groupid] IS NULL;
GO

CREATE PROCEDURE [Threading].[Message_Count_NonDuplicates]
AS
  SELECT COUNT(*) FROM [Threading].[Messages] WHERE [quoteOrder] = 0 AND [groupid] = [id];
GO

CREATE PROCEDURE [Threading].[Message_Update_GroupIds] @groupid INT, @input [Threading].[MessageListTable] READONLY
AS
  UPDATE [Threading].[Messages] SET [groupid] = @groupid WHERE [id] IN ( SELECT [id] FROM @input );
GO

CREATE PROCEDURE [Threading].[Message_GetGroupId_ForMessage] @messageId INT
AS
  SELECT [groupid] FROM [Threading].[Messages] WHERE [id] = @messageId;
GO

-- (group id, docId) of the top messages in the given groups, and with @includeAttachments also of
-- those messages' attachments.
CREATE PROCEDURE [Threading].[Message_GetDocIds_ForGroups] @includeAttachments BIT, @groupIds [Threading].[MessageListTable] READONLY
AS
BEGIN
  SET NOCOUNT ON;
  SELECT m.[groupid], m.[docId]
  FROM [Threading].[Messages] m
  JOIN @groupIds g ON g.[id] = m.[groupid]
  WHERE m.[quoteOrder] = 0
  UNION ALL
  SELECT m.[groupid], d.[docId]
  FROM [Threading].[Messages] m
  JOIN @groupIds g ON g.[id] = m.[groupid]
  JOIN [Threading].[Documents] d ON d.[parentId] = m.[docId]
  WHERE m.[quoteOrder] = 0 AND @includeAttachments = 1;
END
GO

CREATE PROCEDURE [Threading].[Message_Snapshot_GroupIds]
AS
  SELECT [id], [groupid] INTO [Threading].[GroupIdSnapshot] FROM [Threading].[Messages];
GO

CREATE PROCEDURE [Threading].[Message_Recover_GroupIds_FromSnapshot]
AS
  UPDATE m SET m.[groupid] = s.[groupid]
  FROM [Threading].[Messages] m JOIN [Threading].[GroupIdSnapshot] s ON s.[id] = m.[id];
GO

CREATE PROCEDURE [Threading].[Message_Drop_GroupIdSnapshot]
AS
  DROP TABLE [Threading].[GroupIdSnapshot];
GO

-- Name matching.
CREATE PROCEDURE [Threading].[NameMatch_GetAll]
AS
  SELECT [name1], [name2] FROM [Threading].[NameMatch];
GO

CREATE PROCEDURE [Threading].[NameMatch_DeleteAll]
AS
  DELETE FROM [Threading].[NameMatch];
GO

CREATE PROCEDURE [Threading].[Name_GetAddresses_WithMultipleNames]
AS
  SELECT [address] FROM [Threading].[Names] WHERE [address] IS NOT NULL GROUP BY [address] HAVING COUNT(*) > 1;
GO

CREATE PROCEDURE [Threading].[Name_GetNames_WithMultipleAddresses]
AS
  SELECT [name] FROM [Threading].[Names] WHERE [name] IS NOT NULL GROUP BY [name] HAVING COUNT(*) > 1;
GO

CREATE PROCEDURE [Threading].[Name_Update_MatchNamesWithSameAddress] @address NVARCHAR(256)
AS
  INSERT INTO [Threading].[NameMatch] ( [name1], [name2] )
  SELECT a.[id], b.[id]
  FROM [Threading].[Names] a JOIN [Threading].[Names] b ON b.[address] = a.[address] AND b.[id] <> a.[id]
  WHERE a.[address] = @address
    AND NOT EXISTS ( SELECT * FROM [Threading].[NameMatch] x WHERE x.[name1] = a.[id] AND x.[name2] = b.[id] );
GO

CREATE PROCEDURE [Threading].[Name_Update_MatchNamesWithSameName] @name NVARCHAR(256)
AS
  INSERT INTO [Threading].[NameMatch] ( [name1], [name2] )
  SELECT a.[id], b.[id]
  FROM [Threading].[Names] a JOIN [Threading].[Names] b ON b.[name] = a.[name] AND b.[id] <> a.[id]
  WHERE a.[name] = @name
    AND NOT EXISTS ( SELECT * FROM [Threading].[NameMatch] x WHERE x.[name1] = a.[id] AND x.[name2] = b.[id] );
GO

-- Threads and result sets.
CREATE PROCEDURE [Threading].[Thread_Create]
AS
BEGIN
  SET NOCOUNT ON;
  INSERT INTO [Threading].[Threads] OUTPUT INSERTED.[id] DEFAULT VALUES;
END
GO

-- Threads of the given result set that hold any of the given messages.
CREATE PROCEDURE [Threading].[Thread_Get_ForMessages] @resultset INT, @messages [Threading].[MessageListTable] READONLY
AS
  SELECT DISTINCT t.[thread]
  FROM [Threading].[ThreadIndex] t
  JOIN [Threading].[Messages] m ON m.[docId] = t.[docId] AND m.[quoteOrder] = 0
  JOIN @messages i ON i.[id] = m.[id]
  WHERE t.[resultSet] = @resultset AND t.[thread] IS NOT NULL;
GO

CREATE PROCEDURE [Threading].[ResultSet_Insert] @name NVARCHAR(MAX), @creationDate DATETIME
AS
BEGIN
  SET NOCOUNT ON;
  INSERT INTO [Threading].[ResultSets] ( [name], [creationDate], [complete] ) OUTPUT INSERTED.[id] VALUES ( @name, @creationDate, 0 );
END
GO

CREATE PROCEDURE [Threading].[ResultSet_Finalize] @resultSetId INT
AS
  UPDATE [Threading].[ResultSets] SET [complete] = 1 WHERE [id] = @resultSetId;
GO

CREATE PROCEDURE [Threading].[ResultSet_Delete] @resultSetId INT
AS
BEGIN
  DELETE FROM [Threading].[ThreadIndex] WHERE [resultSet] = @resultSetId;
  DELETE FROM [Threading].[ResultSets] WHERE [id] = @resultSetId;
END
GO

-- The latest completed result set before @setId; no row when there is none.
CREATE PROCEDURE [Threading].[ResultSet_GetId_ForPreviousSet] @setId INT
AS
  SELECT MAX([id]) FROM [Threading].[ResultSets] WHERE [id] < @setId AND [complete] = 1 HAVING MAX([id]) IS NOT NULL;
GO

CREATE PROCEDURE [Threading].[ResultSet_GetId_ForMostRecentCompletedSet]
AS
  SELECT MAX([id]) FROM [Threading].[ResultSets] WHERE [complete] = 1 HAVING MAX([id]) IS NOT NULL;
GO

-- The thread's messages as (Message, Parent) message ids with their inclusive flags and time stamp.
CREATE PROCEDURE [Threading].[Result_GetThread] @resultSet INT, @threadId INT
AS
  SELECT m.[id] AS [Message], pm.[id] AS [Parent], t.[inclusiveMessage] AS [InclusiveMessage],
         t.[inclusiveAttachment] AS [InclusiveAttachment], t.[threadModified] AS [Timestamp]
  FROM [Threading].[ThreadIndex] t
  JOIN [Threading].[Messages] m ON m.[docId] = t.[docId] AND m.[quoteOrder] = 0
  LEFT JOIN [Threading].[Messages] pm ON pm.[docId] = t.[parentId] AND pm.[quoteOrder] = 0
  WHERE t.[resultSet] = @resultSet AND t.[thread] = @threadId AND t.[isDuplicate] = 0;
GO

CREATE PROCEDURE [Threading].[Result_GetModificationDate_ForThread] @threadId INT, @resultSet INT
AS
  SELECT MAX([threadModified]) FROM [Threading].[ThreadIndex] WHERE [thread] = @threadId AND [resultSet] = @resultSet;
GO

CREATE PROCEDURE [Threading].[Result_GetIndexData_ForDocument] @docid NVARCHAR(128), @resultSet INT
AS
  SELECT [parentId], [thread], [threadSize], COALESCE([indexString], [index].ToString()), [sort],
         [inclusiveMessage], [inclusiveAttachment], [threadModified], [AttachSort]
  FROM [Threading].[ThreadIndex]
  WHERE [docId] = @docid AND [resultSet] = @resultSet;
GO
