/*
 * Resets, updates, deletes and reads rows of the InventoryItems table and its related tables, with
 * each public method running one SQL batch through Qex with bound parameters. Some batches carry
 * ### tokens that are replaced by string substitution before they run: the shared identifier hash
 * expression, the family WHERE clause, the session id and the excluded file types. The
 * reprocessing path spans two calls: SaveIdentifierInfoForReprocessedDocs records an item's
 * identity in DeletedDocuments, keyed by identifier hash and with InventoryId 0, and
 * UpdateGuidForReprocessedDocument later matches a new item to that hash and gives it the saved
 * GUID. ResetItemData sets RecalcFamily = 1, and UpdateFamilyFilterables later clears that flag
 * for families it recalculates. The static Parse helpers map reader rows to item objects by column
 * name.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed partial class InventoryItemRepository : IInventoryItemRepository
    {
        #region SQL Statements
        /// <summary>
        /// First deletes every row that analysis produced for the item in nine dependent tables,
        /// then returns the InventoryItems row to its unanalyzed state. Statuses go to 0, hashes
        /// and password to '', filter flags to NULL and IndexStorageId to -1. MailStoreId and
        /// ContainerId become 0 only when they point at the item itself; a reference to another
        /// item is kept. RecalcFamily = 1 queues the item's family for UpdateFamilyFilterables.
        /// </summary>
        private const string UPDATE_ITEM_SQL = @"
DELETE FROM [dbo].[EDocuments] WHERE [InventoryId]=@Id;
DELETE FROM [dbo].[Emails] WHERE [InventoryId]=@Id;
DELETE FROM [dbo].[CommunicationItems] WHERE [InventoryId]=@Id;
DELETE FROM [dbo].[InventoryItemPeopleMonikers] WHERE [InventoryItemId]=@Id;
DELETE FROM [dbo].[InventoryItemLanguages] WHERE [InventoryId]=@Id;
DELETE FROM [dbo].[ContentItems] WHERE [InventoryId]=@Id;
DELETE FROM [dbo].[Exceptions] WHERE [InventoryId]=@Id;
DELETE FROM [dbo].[Mailstores] WHERE [InventoryId]=@Id;
DELETE FROM [dbo].[CustomProps] WHERE [InventoryId]=@Id;
UPDATE[dbo].[InventoryItems] SET
    [Analyzed]=0,[AnalysisFailed]=0, [NistStatus]=0, [Duplicate]=0, OcrStatus=NULL,
    [Hash]='', [Md5Hash]='', [Sha1Hash]='', 
    [IdentStatus]=0, [DigestStatus]=0, [ListingStatus]=0, [MetaStatus]=0, 
    [ContentStatus]=0, [LangIdStatus]=0, [DedupStatus]=0, [IsFiltered]=NULL, [IsFilteredFamily]=NULL,
    [ContentPresent]=0, [HasChildren]=0,
    [MetaType]=0, [FileCat]=0, [Originator]=0, [FileType]=0, [FileTypeDesc]='',
    [IndexId]=0, [IndexStorageId]=-1,[FamilyCount]=0,
    [Encrypted]=0, [Decrypted]=0, [Password]='',
    [MailStoreId] = CASE WHEN [MailStoreId]=[Id] THEN 0 ELSE [MailstoreId] END,
    [ContainerId] = CASE WHEN [ContainerId]=[Id] THEN 0 ELSE [ContainerId] END,
    [RecalcFamily] = 1
WHERE [Id]=@Id;
";
		/// <summary>
		/// Appended only outside EDA processing: drops the item's export errors and marks its
		/// export row as not exported, with no errors and ForceOverwrite set.
		/// </summary>
		private const string RESET_EXPORT_INFO_SQL = @"
DELETE FROM [dbo].[ExportErrors] WHERE [InventoryId]=@Id;
UPDATE [dbo].[ExportItems] 
SET [IsExported]=0, [ErrorCount]=0, [ForceOverwrite]=1
WHERE [InventoryItemId]=@Id;
";

        /// <summary>
        /// ROWNUMS builds one row per requested item, with DocPath made from the directory path, a
        /// backslash and CompositeName. Items with no matching Directories row drop out of the
        /// inner join. row_number per identifier hash, newest Id first, keeps one source row per
        /// hash, so the MERGE never meets two source rows for one target row. For example, ids 10
        /// and 12 with equal hashes save only 12 as PrevInventoryId. InventoryId is written as 0
        /// until UpdateGuidForReprocessedDocument links a new item.
        /// </summary>
        private const string SAVE_IDENTIFIER_INFO_FOR_REPROCESSED_DOCS_SQL = @"
WITH ROWNUMS AS 
( 
    SELECT II.[Id] as [PreviousId], 0 AS [InventoryId], II.[SourceId], II.[DirectoryId], II.[DocUri], II.[GUID], D.[Path] + '\' + II.[CompositeName] AS [DocPath], ### IDENTIFIER_HASH_CALCULATION ### AS [IdentifierHash]
            ,row_number() OVER (PARTITION BY ### IDENTIFIER_HASH_CALCULATION ### ORDER BY II.[ID] DESC) AS rownum
    FROM [dbo].[InventoryItems] II 
        JOIN @InventoryIds IDS ON II.[Id] = IDS.[Value] 
        JOIN Directories D ON II.DirectoryId = D.Id
)
MERGE [dbo].[DeletedDocuments] AS DD
  USING ( SELECT * FROM ROWNUMS WHERE rownum = 1 ) AS mySource ON mySource.[IdentifierHash] = DD.[IdentifierHash]
  WHEN MATCHED THEN UPDATE
        SET DD.[PrevInventoryId]=mySource.[PreviousId], DD.[InventoryId]=mySource.[InventoryId], DD.[SourceId]=mySource.[SourceId], DD.[DirectoryId]=mySource.[DirectoryId], DD.[DocUri]=mySource.[DocUri], 
        DD.[GUID]=mySource.[GUID], DD.[DocPath]=mySource.[DocPath], DD.[UserName]=@UserName, DD.[TimeStamp]=GETUTCDATE()
  WHEN NOT MATCHED THEN
    INSERT ([PrevInventoryId], [InventoryId], [SourceId], [DirectoryId], [DocUri], [IdentifierHash], [GUID], [DocPath], [UserName], [TimeStamp])
    VALUES (mySource.[PreviousId], mySource.[InventoryId], mySource.[SourceId], mySource.[DirectoryId], mySource.[DocUri], mySource.[IdentifierHash], mySource.[GUID], mySource.[DocPath], @UserName, GETUTCDATE());
";

        public void ResetItemData( int inventoryId, bool isEdaProcessing )
        {
			string queryText = UPDATE_ITEM_SQL;

			// When isEdaProcessing is true, export tracking is left as it is and only the analysis
			// data is reset.
			if( !isEdaProcessing )
            {
				queryText += RESET_EXPORT_INFO_SQL;
			}

			// The combined batch runs as one command inside a transaction, so a failure in a later
			// statement does not leave the item with only some of its child rows deleted. The long
			// timeout covers the many table deletes.
			Qex.AsTransaction().Execute( ( tqex =>
			{
				tqex.ReturnsNothing()
					.WithText( queryText )
					.WithTimeout( EdaCaseRepository.LongCommandTimeout )
					.AddIntParameter( "@Id", inventoryId )
					.Execute();
			} ), false );
        }

		public void SaveIdentifierInfoForReprocessedDocs( IEnumerable<int> inventoryIds )
		{
			// Returns without touching the database when IsNullOrEmpty reports the id list as
			// empty or null.
			if( inventoryIds.IsNullOrEmpty() )
			{
				return;
			}
			
			// The token appears twice in the statement, once in the selected hash column and once
			// in the partition. string.Replace substitutes every occurrence, so both use the same
			// expression.
			string sql = SAVE_IDENTIFIER_INFO_FOR_REPROCESSED_DOCS_SQL
					.Replace( "### IDENTIFIER_HASH_CALCULATION ###", IDENTIFIER_HASH_CALCULATION );

			// UserName is the account name of the running process, and the statement stamps each
			// row with GETUTCDATE.
			Qex.ReturnsNothing()
				.WithText( sql )
				.AddIntListParameter( "@InventoryIds", inventoryIds )
				.AddStringParameter( "@UserName", Environment.UserName )
				.WithTimeout( EdaCaseRepository.LongCommandTimeout )
				.Execute();
		}
		#endregion

		#region SQL Statements
		private const string UPDATE_ITEM_OCR_STATUS_SQL = "UPDATE [dbo].[InventoryItems] SET [OcrStatus]=@ocrStatus WHERE [Id]=@Id";

		#endregion

		/// <summary>
		/// Writes only OcrStatus. UpdateOcrContentStatus below sets ContentPresent as well.
		/// </summary>
		public void SetOcrStatus( int id, byte ocrStatus )
		{
			Qex.ReturnsNothing()
				.WithText( UPDATE_ITEM_OCR_STATUS_SQL )
				.AddIntParameter( "@Id", id )
				.AddByteParameter( "@ocrStatus", ocrStatus )
				.Execute();
		}

		#region SQL Statements

		private const string GET_ALL_INVENTORY_ITEM_IDS_SQL = @"SELECT [Id] FROM [dbo].[InventoryItems]";

		#endregion

		/// <summary>
		/// Runs without a filter or a custom timeout and returns the id of every row in
		/// InventoryItems.
		/// </summary>
		public ICollection<int> GetAllInventoryItemIDs()
		{
			return
			Qex.ReturnsCollection<int>()
				.WithText( GET_ALL_INVENTORY_ITEM_IDS_SQL )
				.Execute();
		}

		#region SQL Statements

		private const string UPDATE_IMPORT_ITEM_LANG_STATUS_SQL = @"UPDATE [dbo].[InventoryItems] SET [LangIdStatus]=@Status WHERE [Id]=@Id";

		#endregion

		/// <summary>
		/// Overwrites only LangIdStatus. ResetItemData resets this column to 0.
		/// </summary>
		public void UpdateLanguageIdStatus( int inventoryId, int status )
		{
			Qex.ReturnsNothing()
				.WithText( UPDATE_IMPORT_ITEM_LANG_STATUS_SQL )
				.AddIntParameter( "@Id", inventoryId )
				.AddIntParameter( "@Status", status )
				.Execute();
		}

		#region SQL Statement
		private const string SUM_SIZES_BY_ITEM_IDS_SQL = @"
SELECT SUM(ii.[Size]) AS [TotalSize]
FROM [dbo].[InventoryItems] ii
INNER JOIN @inventoryIds ids ON ids.[Value] = ii.[Id]
";
		#endregion

		/// <summary>
		/// Returns 0 without a query for an empty list. In the query, ids with no row add nothing,
		/// and SUM yields NULL when no id matches; the reader call is given 0L next to the column
		/// name. Each listed id is joined separately, so a list of {5, 5} for an item of size 100
		/// sums to 200.
		/// </summary>
		public long SizeFromInventoryIds( IEnumerable<int> inventoryIds )
		{
			if( inventoryIds.IsNullOrEmpty() ){ return 0; }

            return
			Qex.ReturnsScalar( r => r.GetInt64( "TotalSize", 0L ) )
				.WithText( SUM_SIZES_BY_ITEM_IDS_SQL )
				.AddIntListParameter( "@inventoryIds", inventoryIds )
				.Execute();
		}

		#region SQL Statements
		private const string GET_SOURCE_IDS_FROM_PENDING_DELETE = @"
SELECT DISTINCT( [SourceId] )
FROM [dbo].[InventoryItems]
WHERE [DeletePending] = @deleteId
";
		#endregion

		/// <summary>
		/// Lists each distinct source that owns at least one item marked with this delete id.
		/// </summary>
		public ICollection<int> SourceIdsFromPendingDelete( int deleteId )
		{
			return
			Qex.ReturnsCollection<int>()
				.WithText( GET_SOURCE_IDS_FROM_PENDING_DELETE )
				.AddIntParameter( "@deleteId", deleteId )
				.Execute();
		}

		#region SQL Statements
		private const string GET_ALL_SOURCE_IDS_FROM_PENDING_DELETES = @"
SELECT DISTINCT( [SourceId] )
FROM [dbo].[InventoryItems]
WHERE [DeletePending] > 0
";
		#endregion

		/// <summary>
		/// Same as above, but for every item whose DeletePending is positive, whatever the delete
		/// id.
		/// </summary>
		public ICollection<int> SourceIdsFromPendingDeletes()
		{
			return
			Qex.ReturnsCollection<int>()
				.WithText( GET_ALL_SOURCE_IDS_FROM_PENDING_DELETES )
				.Execute();
		}

		#region SQL Statements
		/// <summary>
		/// FamiliesToUpdate picks family parents that have a member flagged with RecalcFamily = 1.
		/// NewFamilies lists the members of those families that are not of an excluded file type,
		/// together with the parent row's date bounds. The MIN and MAX therefore return the
		/// parent's own bounds. The final UPDATE gives every member of a counted family the family
		/// dates and clears RecalcFamily. Count and size are stored only on the family parent, and
		/// only when it is filterable; every other member gets 0. A family whose members are all
		/// excluded gets no NewFamilyCounts row and keeps its flag. Example: parent of size 5 and
		/// two children of sizes 10 and 20 gives FamilyCount 3 and FamilySize 35. The leading
		/// semicolon ends the DECLARE statement before the WITH clause.
		/// </summary>
		private const string UPDATE_FAMILY_FILTERABLES = @"
DECLARE @ProcSessId int = ###PROCESS_SESS_ID###;

;WITH FamiliesToUpdate ( [FamilyPid] )
AS (
    SELECT DISTINCT i.[FamilyPid]
    FROM [dbo].[InventoryItems] i
###QUEUE_BY_PROC_SESS_WHERE_CLAUSE### 
)
,NewFamilies ( [FamilyPid], [Size], [DateFilterLowerBound], [DateFilterUpperBound], [FamilyLowerDate], [FamilyUpperDate] )
AS (
    SELECT i.[FamilyPid], i.[Size], i.[DateFilterLowerBound], i.[DateFilterUpperBound], PII.[DateFilterLowerBound] AS [FamilyLowerDate], PII.[DateFilterUpperBound] AS [FamilyUpperDate]
    FROM [dbo].[InventoryItems] i
        INNER JOIN FamiliesToUpdate ftu ON ftu.[FamilyPid] = i.[FamilyPid]
        INNER JOIN [dbo].[InventoryItems] PII ON PII.Id = i.[FamilyPid]
    WHERE i.[FileType] NOT IN (###FILE_TYPES_TO_EXCLUDE###)
)
,NewFamilyCounts ( [FamilyPid], [FamilyCount], [FamilySize], [FamilyLowerDate], [FamilyUpperDate] )
AS (
    SELECT nf.[FamilyPid]
          ,COUNT(nf.[FamilyPid]) AS [FamilyCount]
          ,SUM(nf.[Size]) AS [FamilySize]
          ,MIN(nf.[FamilyLowerDate])
          ,MAX(nf.[FamilyUpperDate])
    FROM NewFamilies nf
    GROUP BY nf.[FamilyPid]
)
UPDATE ii
SET ii.[RecalcFamily] = 0
   ,ii.[FamilyCount] = CASE WHEN (ii.[IsFilterable] = 1 AND ii.[Id] = ii.[FamilyPid]) THEN nfc.[FamilyCount] ELSE 0 END
   ,ii.[FamilySize] = CASE WHEN (ii.[IsFilterable] = 1 AND ii.[Id] = ii.[FamilyPid]) THEN nfc.[FamilySize] ELSE 0 END
   ,ii.[FamilyLowerDate] = nfc.[FamilyLowerDate]
   ,ii.[FamilyUpperDate] = nfc.[FamilyUpperDate]
FROM InventoryItems ii
    JOIN NewFamilyCounts nfc ON ii.[FamilyPid] = nfc.[FamilyPid]
";

		#endregion

		public void UpdateFamilyFilterables( int procSessId, IEnumerable<int> fileTypesToExclude)
		{
			// File types are inlined as a comma list. For example, {3, 7} becomes "3,7" inside NOT
			// IN.
			string fileTypesToExcludeList = String.Join( ",", fileTypesToExclude );

            string queryByQueueWhereClause = "WHERE [RecalcFamily] = 1";
			// When a session id is given, only flagged families with an InventoryItemFilters row
			// for that session are recalculated. Otherwise every flagged family is recalculated.
			string queryByProcSessWhereClause = @"
        JOIN [dbo].[InventoryItemFilters] IIF ON i.[FamilyPid] = IIF.[FamilyPid]
    WHERE [RecalcFamily] = 1
      AND IIF.[ProcSessId] = @ProcSessId";

            // procSessId is an int and is inlined through ToString, so the declared variable holds
            // digits and at most a sign. The session clause reads that variable.
            string sql = UPDATE_FAMILY_FILTERABLES
							.Replace( "###QUEUE_BY_PROC_SESS_WHERE_CLAUSE###", procSessId > 0 ? queryByProcSessWhereClause : queryByQueueWhereClause )
                            .Replace("###PROCESS_SESS_ID###", procSessId.ToString())
							.Replace( "###FILE_TYPES_TO_EXCLUDE###", fileTypesToExcludeList );
			// Passes 0 as the timeout instead of LongCommandTimeout.
			Qex.ReturnsNothing()
				.WithText( sql )
				.WithTimeout( 0 )
				.Execute();
		}

		#region SQL Statements
		private const string GET_ALL_FILE_TYPES_IN_INVENTORY =
		@"SELECT DISTINCT([FileType]) FROM [dbo].[InventoryItems]";
		#endregion

		public ICollection<int> GetAllFileTypesInInventory()
		{
			// Returns each file type that occurs at least once in the inventory, with no
			// duplicates.
			return Qex.ReturnsCollection<int>().WithText( GET_ALL_FILE_TYPES_IN_INVENTORY ).Execute();
		}

		#region SQL Statements
		/// <summary>
		/// The statements must run in this order. The first links the saved DeletedDocuments row
		/// whose hash equals this item's computed hash, by setting its InventoryId. The second
		/// copies that row's GUID onto the item. The third returns the GUID. The second and third
		/// find the row only through the InventoryId written by the first.
		/// </summary>
		private const string UPDATE_GUID_FOR_REPROCESSED_DOC_SQL = @"UPDATE DD 
SET DD.[InventoryId] = II.Id
FROM [dbo].[DeletedDocuments] DD
    JOIN [dbo].[InventoryItems] II ON DD.[IdentifierHash] = ### IDENTIFIER_HASH_CALCULATION ###
WHERE II.Id = @InventoryId;

UPDATE II
SET II.[GUID] = DD.[GUID]
FROM [dbo].[InventoryItems] II
    JOIN [dbo].[DeletedDocuments] DD ON DD.[InventoryId] = II.[Id]
WHERE DD.[InventoryId] = @InventoryId;

SELECT TOP 1 DD.[GUID]
FROM [dbo].[DeletedDocuments] DD
WHERE DD.[InventoryId] = @InventoryId;
";

		#endregion

		public Guid UpdateGuidForReprocessedDocument( int inventoryId )
		{
			// Uses the same hash expression as SaveIdentifierInfoForReprocessedDocs, so the hashes
			// computed before and after reprocessing are comparable.
			string sql = UPDATE_GUID_FOR_REPROCESSED_DOC_SQL
				.Replace( "### IDENTIFIER_HASH_CALCULATION ###", IDENTIFIER_HASH_CALCULATION );

			return
			Qex.ReturnsScalar<Guid>()
				.WithText( sql )
				.AddIntParameter( "@InventoryId", inventoryId )
				.Execute();
		}

		#region Update Item Dedup Hash
		private const string UPDATE_ITEM_HASH_VALUES_SQL = @"
UPDATE [dbo].[InventoryItems]
SET [MD5Hash]=@md5hash,
[SHA1Hash]=@sha1hash,
[Hash]=@hash
WHERE [Id]=@Id";
		#endregion

		/// <summary>
		/// Writes the three hash columns that ResetItemData blanks to ''.
		/// </summary>
		public void UpdateHashValues( int inventoryId, String md5hash, String sha1hash, String hash )
		{
			Qex.ReturnsNothing()
				.WithText( UPDATE_ITEM_HASH_VALUES_SQL )
				.AddIntParameter( "@Id", inventoryId )
				.AddStringParameter( "@md5hash", md5hash )
				.AddStringParameter("@sha1hash", sha1hash )
				.AddStringParameter( "@hash", hash )
				.Execute();
		}

		private const string SQL_UPDATE_OCR_CONTENT_STATUS = @"
UPDATE [dbo].[InventoryItems]
SET [OcrStatus] = 1, [ContentPresent] = 1
WHERE [Id] = @inventoryId
";

		/// <summary>
		/// Sets OcrStatus to 1 and ContentPresent to 1 in one statement. SetOcrStatus changes the
		/// status alone.
		/// </summary>
		public void UpdateOcrContentStatus( int inventoryItemId )
		{
			Qex.ReturnsNothing()
				.WithText( SQL_UPDATE_OCR_CONTENT_STATUS )
				.AddIntParameter( "@inventoryId", inventoryItemId )
				.Execute();
		}

		#region Delete Item
		private const string DELETE_INVENTORY_ITEM_SQL = @"DELETE FROM [dbo].[InventoryItems] WHERE [Id] = @inventoryId";
		#endregion
		/// <summary>
		/// Deletes only the InventoryItems row. This statement touches none of the dependent tables
		/// cleared by ResetItemData.
		/// </summary>
		public void DeleteInventoryItem( int inventoryItemId )
		{
			Qex.ReturnsNothing()
				.WithText( DELETE_INVENTORY_ITEM_SQL )
				.AddIntParameter( "@inventoryId", inventoryItemId )
				.Execute();
		}

		/// <summary>
		/// Maps one reader row by column name, so the query feeding it must return every column
		/// listed here. Columns that can hold NULL use the Nullable getters, and the rest are read
		/// as non-null values. Uuid is trimmed of surrounding whitespace before it is stored.
		/// </summary>
		private static InventoryItem ParseInventoryItem( DbDataReader r )
		{
			InventoryItem result = new InventoryItem
			{
				Id = r.GetInt32( "Id" ),
				GUID = r.GetGuid( "GUID" ),
				Analyzed = r.GetBoolean( "Analyzed" ),
				AnalysisFailed = r.GetBoolean( "AnalysisFailed" ),
				Duplicate = r.GetInt32( "Duplicate" ),
				Nist = r.GetInt32( "Nist" ),
				CustomFileHash = r.GetInt32Nullable( "CustomFileHash" ),
				MetaType = r.GetByte( "MetaType" ),
				Originator = r.GetInt32( "Originator" ),
				ParentCat = r.GetInt32( "ParentCat" ),
				FileCat = r.GetInt32( "FileCat" ),

				SourceId = r.GetInt32( "SourceId" ),
				CustodianId = r.GetInt32( "CustodianId" ),
				DirectoryId = r.GetInt32( "DirectoryId" ),

				Filename = r.GetString( "Filename" ),
				CompositeName = r.GetString( "CompositeName" ),
				CompositeUri = r.GetString( "CompositeUri" ),
				CompressedSize = r.GetInt64( "CompressedSize" ),
				Size = r.GetInt64( "Size" ),
				Uuid = r.GetString( "Uuid" ).Trim(),
				MailStoreId = r.GetInt32( "MailStoreId" ),
				ContainerId = r.GetInt32( "ContainerId" ),
				InventoryPid = r.GetInt32( "InventoryPid" ),
				FamilyPid = r.GetInt32( "FamilyPid" ),
				Pid = r.GetInt32( "Pid" ),
				Lvl = r.GetInt32( "Lvl" ),
				EmbedOffset = r.GetInt32( "EmbedOffset" ),

				HasChildren = r.GetBoolean( "HasChildren" ),

				IdentStatus = r.GetByte( "IdentStatus" ),
				MetaStatus = r.GetByte( "MetaStatus" ),
				DigestStatus = r.GetByte( "DigestStatus" ),
				ListingStatus = r.GetByte( "ListingStatus" ),
				ContentStatus = r.GetByte( "ContentStatus" ),
				LangIdStatus = r.GetByte( "LangIdStatus" ),
				NistStatus = r.GetByte( "NistStatus" ),
				OcrStatus = r.GetByteNullable( "OcrStatus" ),

				ContentPresent = r.GetBoolean( "ContentPresent" ),
				ContentAbstract = r.GetString( "ContentAbstract" ),

				Encrypted = r.GetBoolean( "Encrypted" ),
				Decrypted = r.GetBoolean( "Decrypted" ),
				Password = r.GetString( "Password" ),

				IndexId = r.GetInt32( "IndexId" ),
				IndexStorageId = r.GetInt32( "IndexStorageId" ),
				IndexStatus = r.GetByte( "IndexStatus" ),

				Hash = r.GetString( "Hash" ),
				Md5Hash = r.GetString( "Md5Hash" ),
				Sha1Hash = r.GetString( "Sha1Hash" ),

				FileType = r.GetInt32( "FileType" ),
				FileTypeDesc = r.GetString( "FileTypeDesc" ),
				MimeType = r.GetString( "MimeType" ),

				Platform = r.GetInt64( "Platform" ),
				ContentType = r.GetInt64( "ContentType" ),
				StorageMethod = r.GetInt64( "StorageMethod" ),

				FsCreated = r.GetDateTimeNullable( "FsCreated" ),
				FsLastMod = r.GetDateTimeNullable( "FsLastMod" ),
				FsLastAccessed = r.GetDateTimeNullable( "FsLastAccessed" ),
				FsAttributes = r.GetInt32( "FsAttributes" ),
				
				DateFilterLowerBound = r.GetDateTimeNullable( "DateFilterLowerBound" ),
				DateFilterUpperBound = r.GetDateTimeNullable( "DateFilterUpperBound" ),

				IsExportable = r.GetBoolean( "IsExportable" ),
				DeletePending = r.GetInt32( "DeletePending" ),
				Created = r.GetDateTime( "Created" ),
				IsFilterable = r.GetBooleanNullable( "IsFilterable" ),
				IsFiltered = r.GetBooleanNullable( "IsFiltered" ),
				IsFilteredFamily = r.GetBooleanNullable( "IsFilteredFamily" ),
				FamilyCount = r.GetInt32( "FamilyCount" ),
				FamilySize = r.GetInt64( "FamilySize" ),
				IsCompound = r.GetBooleanNullable( "IsCompound" ),
				IsCompoundChild = r.GetBooleanNullable( "IsCompoundChild" ),
				ReviewPriorityId = r.GetInt32( "ReviewPriorityId" ),
				DedupStatus = r.GetByte( "DedupStatus" ),
				DocExt = r.GetStringNullable( "DocExt" ),
				IsSuspectExt = r.GetBooleanNullable( "IsSuspectExt" )
			};

			return result;
		}

		/// <summary>
		/// Reads the small family subset of columns. The row's Id column becomes InventoryId.
		/// </summary>
		private static InventoryItemFamilyInfo ParseInventoryItemFamilyInfo( DbDataReader r )
		{
			InventoryItemFamilyInfo result = new InventoryItemFamilyInfo
			{
				InventoryId = r.GetInt32( "Id" ),
				Lvl = r.GetInt32( "Lvl" ),
				FamilyPid = r.GetInt32( "FamilyPid" ),
				FileCat = r.GetInt32( "FileCat" ),
				Filename = r.GetString( "Filename" ),
				HasChildren = r.GetBoolean( "HasChildren" ),
				Pid = r.GetInt32( "Pid" ),
			};

			return result;
		}

		/// <summary>
		/// Reads only the id, index placement and family parent columns. Id is mapped to
		/// InventoryId.
		/// </summary>
		private static InventoryItemIndexInfo ParseInventoryItemIndexInfo( DbDataReader r )
		{
			InventoryItemIndexInfo result = new InventoryItemIndexInfo
			{
				InventoryId = r.GetInt32( "Id" ),
				IndexId = r.GetInt32( "IndexId" ),
				IndexStorageId = r.GetInt32( "IndexStorageId" ),
				FamilyPid = r.GetInt32( "FamilyPid" )
			};

			return result;
		}

		/// <summary>
		/// Only DESC maps to "DESC"; Ascending and any other value fall through to "ASC". The
		/// result is always one of these two fixed keywords.
		/// </summary>
		private String GetBatchSortString( BatchSortDirection batchSortDirection )
		{
			switch( batchSortDirection )
			{
				case BatchSortDirection.DESC:
					return "DESC";
				case BatchSortDirection.Ascending:
				default:
					return "ASC";
			}
		}


        #region GetCountOfItemsBySourceId SQL Statements
        private const string GET_COUNT_BY_SOURCE_ID_SQL = @"SELECT COUNT(0) FROM [dbo].[InventoryItems] WHERE [SourceId] = @sourceId";
		#endregion
		/// <summary>
		/// COUNT(0) counts every row of the source, whatever its column values.
		/// </summary>
		public int GetCountOfItemsBySourceId( int sourceId )
		{
			return
			Qex.ReturnsScalar<int>()
				.WithText( GET_COUNT_BY_SOURCE_ID_SQL )
				.AddIntParameter( "@sourceId", sourceId )
				.Execute();
		}
		/// <summary>
		/// Returns one count per distinct Pid among the source's items. The Pid itself is not
		/// returned, and without ORDER BY the order is unspecified. For example, items with Pid 0,
		/// 0 and 4 give {2, 1} in some order, and a source with no items gives an empty collection.
		/// </summary>
		public ICollection<int> GetCountOfChildrenForSource( int sourceId )
		{
			const string SQL_COUNT_INVENTORY_BY_SOURCE_ID = @"
SELECT COUNT(*) 
FROM [dbo].[InventoryItems] 
WHERE [SourceId] = @sourceId
GROUP BY [Pid]
";
			return
			Qex.ReturnsCollection<int>()
				.WithText( SQL_COUNT_INVENTORY_BY_SOURCE_ID )
				.AddIntParameter( "@sourceId", sourceId )
				.Execute();
		}

		/// <summary>
		/// Same as above, but grouped by FamilyPid, so each count is the size of one family within
		/// the source.
		/// </summary>
		public ICollection<int> GetCountOfFamiliesForSource( int sourceId )
		{
			const string SQL_COUNT_INVENTORY_BY_SOURCE_ID = @"
SELECT COUNT(*) 
FROM [dbo].[InventoryItems] 
WHERE [SourceId] = @sourceId
GROUP BY [FamilyPid]
";
			return
			Qex.ReturnsCollection<int>()
				.WithText( SQL_COUNT_INVENTORY_BY_SOURCE_ID )
				.AddIntParameter( "@sourceId", sourceId )
				.Execute();
		}
	}
}
