/*
 * Reads and writes rows of the ExportItems table, which ties an export to the inventory items it
 * covers, and also clears the related export queue, process queue and export error rows. Each
 * method builds SQL text, binds parameters and runs it through the single QueryExecutor held in
 * Qex. Some of that text is put together from optional filter fragments or by replacing a
 * placeholder before it runs. Items enter through a bulk copy fed by the nested data reader, and
 * later calls give them ordinals, location ids and expected counts. Other calls reset or delete
 * items when errors are retried or an export is redone.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Sql.SqlServer;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Sources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	/// <summary>
	/// The sub-repository for data access operations related to Export Items.
	/// </summary>
	internal sealed class ExportItemsRepository : IExportItemsRepository
	{
		/// <summary>
		/// Upper bound on how many hash literals ResetExportDuplicates puts into one statement;
		/// larger inputs are sent in several statements.
		/// </summary>
		private const int ChunkSize = 2000;
		/// <summary>
		/// Token that ResetExportDuplicates and RetryErrorChunks replace with a comma-separated
		/// list of literals; it must match the __IDS__ text written in those queries.
		/// </summary>
		private const string InClausePlaceholder = "__IDS__";
		/// <summary>
		/// The one executor behind every command in this class; no other per-call state is kept on
		/// the instance.
		/// </summary>
		private readonly QueryExecutor Qex;

		internal ExportItemsRepository(QueryExecutor qex)
		{
			Qex = qex;
		}

		/// <summary>
		/// Add the specified list of ExportItems.
		/// ExportItems are for subsequent export operations.
		/// </summary>
		public void AddExportItems(IList<ExportItem> exportItemsToAdd)
		{
			// Use SqlBulkCopy for maximum speed and throughput.
			Qex.AsBulkCopy()
				.WithDestinationTableName("[dbo].[ExportItems]")
				.AddColumnMapping("ExportID", "ExportID")
				.AddColumnMapping("InventoryItemID", "InventoryItemID")
				.AddColumnMapping("IsExported", "IsExported")
				.AddColumnMapping("FileUri", "FileUri")
				.AddColumnMapping("ExpandedCountExpected", "ExpandedCountExpected")
				.AddColumnMapping("ExpandedCountActual", "ExpandedCountActual")
				.AddColumnMapping("ErrorCount", "ErrorCount")
				.AddColumnMapping("ExportNumber", "ExportNumber")
				.AddColumnMapping("ExportLocationId", "ExportLocationId")
				.AddColumnMapping("Ordinal", "Ordinal")
				.WithTimeout(EdaCaseRepository.LongCommandTimeout)
				.Execute(new ExportItemCustomDataReader(exportItemsToAdd));
		}

		/// <summary>
		/// Assigns the specified location Id to all export items of the export 
		/// where the location Id is not already assigned.
		/// </summary>
		public void AssignLocationValueIfNull(int exportId, int locationId)
		{
			// Only rows whose location is still NULL are touched, so items that already have a
			// location keep it. A second call with a different locationId changes only items added
			// since the first call.
			Qex.ReturnsNothing()
				.WithText(@"
UPDATE [dbo].[ExportItems] 
SET [ExportLocationId]=@locationId 
WHERE [ExportLocationId] IS NULL AND [ExportId]=@exportId
")
				.AddIntParameter("@exportId", exportId)
				.AddIntParameter("@locationId", locationId)
				.WithTimeout(EdaCaseRepository.LongCommandTimeout)
				.Execute();
		}

		/// <summary>
		/// Numbers every item of the export from 1 upward, overwriting any ordinals already stored.
		/// </summary>
		public void AssignOrdinals(int exportId)
		{
			// SET @counter = [Ordinal] = @counter + 1 increments the variable and writes the new
			// value into each updated row, so three items get 1, 2 and 3. The statement gives no
			// ordering, so which item receives which number follows the order in which the server
			// processes the rows.
			Qex.ReturnsNothing()
				.WithText(@"
DECLARE @counter int
SET @counter = 0
UPDATE [dbo].[ExportItems]
SET @counter = [Ordinal] = @counter + 1
WHERE [ExportId]=@exportId
")
				.AddIntParameter("@exportId", exportId)
				.WithTimeout(EdaCaseRepository.LongCommandTimeout)
				.Execute();
		}

		public int DeleteAll(int exportId)
		{
			return Qex.ReturnsScalar<int>()
				.WithText(@"
DELETE FROM [dbo].[ExportQueueItems] WHERE [ExportId]=@exportId;
DELETE FROM [dbo].[ProcessQueueItems] WHERE [Process]=@processId AND [CfgId]=@exportId;
DELETE FROM [dbo].[ExportItems] WHERE [ExportId]=@exportId;
SELECT @@ROWCOUNT
")
				.AddIntParameter("@exportId", exportId)
				.AddIntParameter("@processId", (int)Processes.ExportProcess)
				.WithTimeout(0)
				.Execute();
		}

		/// <summary>
		/// Removes only items not yet exported (IsExported = 0), together with their queue entries.
		/// The returned count is the number of ExportItems rows deleted by the final DELETE.
		/// </summary>
		public int DeleteNew(int exportId)
		{
			// The ids are captured into @IdsToDelete before any delete, because the queue deletes
			// find their rows through ExportItems, and those rows are removed last.
			// ExportQueueItems is matched on the item id, while ProcessQueueItems is matched on
			// the family parent id stored in its InventoryId column.
			return Qex.ReturnsScalar<int>()
				.WithText(@"
DECLARE @IdsToDelete TABLE (InventoryId int, FamilyPid int)
 INSERT INTO @IdsToDelete 
 SELECT II.[Id], II.[FamilyPid]
 FROM [dbo].[ExportItems] EI 
 JOIN [dbo].[InventoryItems] II ON EI.[InventoryItemID] = II.[Id]
 WHERE EI.[ExportId]=@exportId 
   AND EI.[IsExported]=0;
 
 DELETE FROM [dbo].[ExportQueueItems] 
 WHERE [ExportId]=@exportId 
   AND [InventoryId] IN (SELECT [InventoryId] FROM @IdsToDelete);

 DELETE FROM [dbo].[ProcessQueueItems] 
 WHERE [Process]=@processId
   AND [CfgId]=@exportId 
   AND [InventoryId] IN (SELECT [FamilyPid] FROM @IdsToDelete);

 DELETE FROM [dbo].[ExportItems] 
 WHERE [ExportId]=@exportId
   AND [IsExported]=0;
SELECT @@ROWCOUNT
")
				.AddIntParameter("@exportId", exportId)
				.AddIntParameter("@processId", (int)Processes.ExportProcess)
				.WithTimeout(0)
				.Execute();
		}

		/// <summary>
		/// Takes any item ids, finds the families they belong to, and returns every member of those
		/// families with its Id, Pid, GUID and Ordinal.
		/// </summary>
		public ICollection<ExportParent> GetAllExportFamilyMembers(IEnumerable<int> familyIds)
		{
			// local function that is a delegate to handle the SqlDataReader for each result record.
			ExportParent ParseExportParent(DbDataReader r)
			{
				// Ordinal falls back to -1 when the LEFT JOIN finds no ExportItems row for the
				// member.
				return new ExportParent
				{
					Id = r.GetInt32("Id"),
					Pid = r.GetInt32("Pid"),
					GUID = r.GetGuid("GUID"),
					Ordinal = r.GetInt32("Ordinal", -1)
				};
			}

			// A null or empty input returns an empty list without touching the database.
			if (familyIds.IsNullOrEmpty())
				return new List<ExportParent>(0);

			// The CTE takes DISTINCT FamilyPid values, so two input ids from the same family do
			// not repeat that family's members. The ExportItems join is not limited to any one
			// export.
			return Qex.ReturnsCollection(ParseExportParent)
				.WithText(@"
;WITH FamilyMembers AS
(
	SELECT DISTINCT II.[FamilyPid]
	FROM @idList FID
		JOIN [dbo].[InventoryItems] II ON FID.[Value] = II.[Id]
)
SELECT II.[Id], II.[Pid], II.[GUID], EI.[Ordinal]
FROM FamilyMembers FAM
	JOIN [dbo].[InventoryItems] II ON FAM.FamilyPid = II.[FamilyPid]
	LEFT JOIN [dbo].[ExportItems] EI ON II.[Id] = EI.[InventoryItemID]
")
				.AddIntListParameter("@idList", familyIds)
				.WithTimeout(EdaCaseRepository.LongCommandTimeout)
				.Execute();
		}

		/// <summary>
		/// Each flag that is true appends one AND condition, and the conditions combine. For
		/// example, isExported with withoutErrors counts exported items that have ErrorCount = 0.
		/// Setting withErrors and withoutErrors together gives 0. isExtracted filters on
		/// WriteToTarget = 1.
		/// </summary>
		public int GetCountOfItemsInExport(int exportId, bool withErrors, bool isExported, bool withoutErrors, bool isNotExported, bool isExtracted)
		{
			string errorsText = withErrors ? "AND [ErrorCount] > 0" : String.Empty;
			string noErrorsText = withoutErrors ? "AND [ErrorCount] = 0" : String.Empty;
			string exportedText = isExported ? "AND [IsExported] = 1" : String.Empty;
			string notExportedText = isNotExported ? "AND [IsExported] = 0" : String.Empty;
			string extractedText = isExtracted ? "AND [WriteToTarget] = 1" : String.Empty;

			// Only fixed fragments are put into the text; exportId is the one bound parameter.
			string queryText = $@"
SELECT COUNT(*)
FROM [dbo].[ExportItems]
WHERE [ExportID] = @exportId {errorsText} {noErrorsText} {exportedText} {notExportedText} {extractedText}
";
			return Qex.ReturnsScalar<int>()
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// GROUP BY returns each custodian name once, however many of the export's items share that
		/// custodian.
		/// </summary>
		public ICollection<string> GetCustodianNamesInExport(int exportId)
		{
			return Qex.ReturnsCollection<string>()
				.WithText(@"
SELECT C.[Name] 
FROM [dbo].[ExportItems] EI
	JOIN [dbo].[InventoryItems] II ON EI.[InventoryItemID] = II.[Id]
	JOIN [dbo].[Custodians] C ON II.[CustodianId] = C.[Id]
WHERE EI.[ExportID] = @ExportId
GROUP BY C.[Name]
")
				.AddIntParameter("@ExportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets the sum of the ExpandedCountActual for all items in the export.
		/// </summary>
		public long GetExpandedCountActualSum(int exportId)
		{
			// Each value is cast to BIGINT so the total can exceed the int range. SUM gives NULL
			// when the export has no rows, and the reader call supplies 0L as the fallback for
			// that case.
			return Qex.ReturnsScalar(reader => reader.GetInt64("CountSum", 0L))
				.WithText(@"
SELECT SUM(CAST([ExpandedCountActual] AS BIGINT)) AS CountSum
FROM [dbo].[ExportItems] 
WHERE [ExportID] = @exportId
")
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets the sum of the ExpandedCountExpected for all items in the export.
		/// </summary>
		public long GetExpandedCountExpectedSum(int exportId)
		{
			// Same shape as GetExpandedCountActualSum, summing the expected counts instead, with
			// 0L as the fallback for an export with no rows.
			return Qex.ReturnsScalar(reader => reader.GetInt64("CountSum", 0L))
				.WithText(@"
SELECT SUM(CAST([ExpandedCountExpected] AS BIGINT)) AS CountSum
FROM [dbo].[ExportItems] 
WHERE [ExportID] = @exportId
")
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets the exportables for the specified export.
		/// </summary>
		public IList<Exportable> GetExportables(IDictionary<int, FamilyExportNumber> familyExports, Export export, IEnumerable<int> ids,
			string orderByString, bool isOrderBySession, bool includeAttachments, bool sentDateSortOrderDesc,
			IEnumerable<int> nonArchiveContainerFileTypes, IEnumerable<int> archiveFileTypes)
		{
			// The query ranks the family parents found among the ids by orderByString, then by
			// sent date (the email's Sent, else the communication's DateSent), then by Hid. It
			// then numbers every member by parent rank and Hid, so each family stays together in
			// hierarchy order. __ORDER_BY__ is followed directly by the COALESCE term, so
			// orderByString must be empty or end with a comma. Sources is joined as s only when
			// isOrderBySession is set.
			string joinSourcesText = isOrderBySession ? "JOIN Sources s ON ii.[SourceId] = s.[Id]" : String.Empty;
			// With attachments included, every member of a selected parent's family is considered.
			// Without them, only items whose ids were passed in are kept.
			string joinExportablesText = includeAttachments ? String.Empty : "JOIN #ExportableIds ids ON ids.[InputInventoryID] = ii.[Id]";
			// Empty leaves the sent-date sort ascending.
			string sentDateSortOrder = sentDateSortOrderDesc ? "desc" : String.Empty;

			// FamilyExported takes the lowest export number and the count of numbered members for
			// each family. CandidatesForExport drops members that already have a number and any
			// non-archive container type, then applies the archive fragment chosen here.
			// @ArchiveFileTypeList is bound even when the fragment does not use it.
			string weedOutArchivesText;
			// IxvaroLocal keeps archives. LossCsf drops every archive file type. Other types drop
			// only archives that have children and are not yet exported, so childless archives are
			// still exported.
			if (export.Type == ExportType.IxvaroLocal)
				weedOutArchivesText = String.Empty;
			else if (export.Type == ExportType.LossCsf)
				weedOutArchivesText = @"AND NOT EXISTS(SELECT 1 FROM @ArchiveFileTypeList CFT WHERE CFT.[Value] = WC.[FileType])";
			else
				weedOutArchivesText = @"AND NOT EXISTS(SELECT 1 FROM @ArchiveFileTypeList CFT WHERE CFT.[Value] = WC.[FileType] AND WC.[HasChildren] = 1 AND WC.[IsExported] = 0)";

			// Set the rest of the query with the local-scope variables
			string queryText = @"
-- Get the family parents sorted in the requested order
;WITH Parents AS
(
    SELECT ii.[Id], ROW_NUMBER() OVER(
        ORDER BY 
            __ORDER_BY__
            COALESCE(e.[Sent], cmi.[DateSent]) __SENT_DATE_SORT_ORDER__
            , ii.[Hid]
            ) AS [RowNum]
    FROM #ExportableIds ids
    JOIN InventoryItems ii ON ids.[InputInventoryID] = ii.[Id]
    __JOIN_SOURCES__
    LEFT JOIN Emails e ON e.[InventoryId] = ii.[Id]
    LEFT JOIN CommunicationItems cmi ON cmi.[InventoryId] = ii.[Id]
    WHERE ii.[Id] = ii.[FamilyPid]
)
-- Get all members of each family, ordered in hierarchy order below each parent
-- Also get the export information for any items that were previously exported 
, WithChildren AS
(
    SELECT ii.[Id], ii.[FamilyPid], ii.[FileType], ii.[HasChildren], 
           COALESCE(EI.IsExported, 0) as [IsExported], EI.[ExportNumber], 
           ROW_NUMBER() OVER(ORDER BY p.[RowNum], ii.[Hid]) AS [RowNum]
    FROM InventoryItems ii 
        __JOIN_EXPORTABLES__
        JOIN Parents p ON ii.[FamilyPid] = p.[Id]
        LEFT JOIN ExportItems EI ON EI.[ExportID] = @ExportId AND EI.[InventoryItemID] = ii.[Id]
)
-- Identify the parent export number and the number of items that were previously exported for each family.
-- This will be used to continue attachment numbering for any 'new' documents of families that were previously exported.
, FamilyExported AS
(
    SELECT WC.[FamilyPid], MIN([ExportNumber]) AS [FamilyExportNum], COUNT(WC.[FamilyPid]) AS [FamilyExportCount]
    FROM WithChildren WC
	WHERE WC.[ExportNumber] IS NOT NULL
    GROUP BY WC.[FamilyPid]
)
-- Use the above information to identify which items to export.
-- Containers and archives with children are removed since they are never exported (archives without children are exported)
, CandidatesForExport ([Id], [RowNum], [FamilyExportNum], [FamilyExportCount]) AS 
(
	SELECT WC.[Id], WC.[RowNum], FE.[FamilyExportNum], FE.[FamilyExportCount]
	FROM WithChildren WC
		LEFT JOIN FamilyExported FE ON FE.[FamilyPid] = WC.[FamilyPid]
	WHERE WC.[ExportNumber] IS NULL
	  AND NOT EXISTS (SELECT 1 FROM @NonArchiveContainerFileTypes CFT WHERE CFT.[Value] = WC.[FileType])
      __WEED_OUT_ARCHIVES__
)
-- Collect the data for the items being exported.
SELECT d.[Path], ii.[Filename], ii.[Id], ii.[FamilyPid], ii.[Pid], ii.[MailStoreId], ii.[CompositeName], ii.[CompositeUri], ii.[Originator],
       ii.[ParentCat], ii.[Lvl], ii.[EmbedOffset], ii.[FileCat], e.[EntryId], ii.[SourceId], ii.[Hash], ii.[Duplicate], ei.[ExportNumber]
       , c.[FamilyExportNum], c.[FamilyExportCount]
FROM CandidatesForExport c
    JOIN InventoryItems ii ON ii.[Id] = c.[Id]
    JOIN Directories d on ii.[DirectoryId] = d.[Id]
    LEFT JOIN Emails e ON e.[InventoryId] = ii.[Id]
	LEFT JOIN ExportItems ei ON ei.[ExportID] = @ExportId AND ei.[InventoryItemID] = ii.[Id]
ORDER BY RowNum
"
				.Replace("__ORDER_BY__", orderByString)
				.Replace("__SENT_DATE_SORT_ORDER__", sentDateSortOrder)
				.Replace("__JOIN_SOURCES__", joinSourcesText)
				.Replace("__JOIN_EXPORTABLES__", joinExportablesText) // Include attachments doesn't work with custom selection, but Selected Attachments Only and Marked will leave it.
				.Replace("__WEED_OUT_ARCHIVES__", weedOutArchivesText);

			// All three steps run inside one transaction: creating #ExportableIds, bulk-filling
			// it, then running the query that joins it. The temporary table must exist and be
			// filled on that same connection before the query runs.
			Func<TransactionQueryExecutor, IList<Exportable>> tqexDelegate =
				tqex =>
				{

					// The primary key makes the ids unique, so a list with the same id twice
					// cannot be loaded.
					tqex.ReturnsNothing()
						.WithText(@"CREATE TABLE #ExportableIds ([InputInventoryID] [int] PRIMARY KEY (InputInventoryID))")
						.Execute();
					// Loads every id passed in, 10000 rows per batch.
					tqex.AsBulkCopy()
						.WithDestinationTableName("#ExportableIds")
						.WithBatchSize(10000)
						.Execute(new SingleValueCustomDataReader<int>(ids.ToList()));
					
					// local function that is a delegate to handle the SqlDataReader for each result record.
					Exportable ParseExportable(DbDataReader r)
					{
						// IsDuplicate is true for any positive Duplicate value. EmailEntryID and
						// ExportNumber become empty strings when the column is NULL, for example
						// when the item has no Emails row.
						var thisObject = new Exportable
						{
							Path = r.GetString("Path"),
							Filename = r.GetString("Filename"),
							Id = r.GetInt32("Id"),
							FamilyPid = r.GetInt32("FamilyPid"),
							Pid = r.GetInt32("Pid"),
							MailStoreId = r.GetInt32("MailStoreId"),
							CompositeName = r.GetString("CompositeName"),
							CompositeUri = r.GetString("CompositeUri"),
							Originator = r.GetInt32("Originator"),
							ParentCat = r.GetInt32("ParentCat"),
							Lvl = r.GetInt32("Lvl"),
							EmbedOffset = r.GetInt32("EmbedOffset"),
							FileCat = r.GetInt32("FileCat"),
							EmailEntryID = r.GetString("EntryId", String.Empty),
							Source = r.GetInt32("SourceId"),
							Hash = r.GetString("Hash"),
							IsDuplicate = r.GetInt32("Duplicate") > 0,
							ExportNumber = r.GetString("ExportNumber", String.Empty)
						};
						// This is the lowest export number among the family's already-numbered
						// members, or empty when none of its members has been numbered.
						string parentExportNum = r.GetString("FamilyExportNum", String.Empty);
						int attachCount = r.GetInt32("FamilyExportCount", 0);
						// Only the first row of each family adds an entry. Families already in the
						// caller's dictionary keep the entry they have, so one dictionary passed
						// across calls keeps its earlier numbering.
						if (!familyExports.ContainsKey(thisObject.FamilyPid))
						{
							// if this is a new or remaining item in a family that is already exported, continue the attachment numbering
							int bracketIndex = parentExportNum.IndexOf('[');
							// The text from the first '[' onward is cut off, so "X100[2]" is
							// stored as "X100" and a number with no bracket is kept whole.
							// NextAttachNumber is the count of members numbered earlier, for
							// example 3, or 0 for a family with none.
							familyExports.Add(thisObject.FamilyPid, new FamilyExportNumber
							{
								ExportNumber = bracketIndex < 0 ? parentExportNum : parentExportNum.Substring(0, bracketIndex),
								NextAttachNumber = attachCount > 0 ? attachCount : 0
							});
						}
						return thisObject;
					}

					// Non-archive container types are always excluded; the archive list is applied
					// only as the chosen fragment dictates. @ExportId limits both ExportItems
					// joins to this export.
					var results = tqex.ReturnsCollection(ParseExportable)
						.WithText(queryText)
						.AddIntListParameter("@NonArchiveContainerFileTypes", nonArchiveContainerFileTypes)
						.AddIntListParameter("@ArchiveFileTypeList", archiveFileTypes)
						.AddIntParameter("@ExportId", export.ID)
						.WithTimeout(EdaCaseRepository.LongCommandTimeout)
						.Execute();
					return results;
				};

			// The transaction executor is handed to the delegate, and the list that delegate
			// builds is returned as is.
			return Qex.AsTransaction().Execute(tqexDelegate);
		}

		/// <summary>
		/// Gets attachment number info (used for reports) for the specified export file.
		/// </summary>
		public AttachmentData GetExportAttachmentData(int exportId, int familyPid)
		{
			// Reads the family's items in this export in Ordinal order and flags the row whose Id
			// equals familyPid as the parent.
			var attachmentKeys = Qex.ReturnsCollection(reader => ParseExportAttachmentData(reader, familyPid))
				.WithText(@"
SELECT ei.[ExportNumber], [ei].[Ordinal], [ii].[Id]
FROM [dbo].[ExportItems] ei
INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ei.[InventoryItemID]
WHERE ii.[FamilyPid] = @familyPid AND ei.[ExportId] = @exportId
ORDER BY ei.[Ordinal]
")
				.AddIntParameter("@familyPid", familyPid)
				.AddIntParameter("@exportId", exportId)
				.Execute();

			// AttachKeyList joins the numbers with ';' in ordinal order, and the range is the
			// first and last number, such as "A1 - A4". If the parent is not in the export,
			// FirstOrDefault yields a default tuple, so AttachKeyParent is null. If the family has
			// no rows in the export, First() throws.
			var attachmentData = new AttachmentData
			{
				FamilyPid = familyPid,
				AttachKeyList = String.Join(";", attachmentKeys.Select(a => a.exportNumber)),
				AttachKeyParent = attachmentKeys.FirstOrDefault(a => a.isParent).exportNumber,
				AttachKeyRange = $"{attachmentKeys.First().exportNumber} - {attachmentKeys.Last().exportNumber}",
			};
			return attachmentData;
		}

		/// <summary>
		/// Gets the list of the inventory item Ids that have the specified export.
		/// </summary>
		public ICollection<int> GetExportedInventoryIds(int exportId, bool includeApiExportedDocs)
		{
			// Exported items only, in Ordinal order; unless includeApiExportedDocs is set, items
			// flagged IsApiExported are left out.
			string queryText = $@"
SELECT [InventoryItemID]
FROM [dbo].[ExportItems]
WHERE [ExportId] = @exportId AND [IsExported] = 1 {(includeApiExportedDocs ? String.Empty : "AND [IsApiExported] = 0")}
ORDER BY [Ordinal]
";
			return Qex.ReturnsCollection<int>()
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets all of the ExportItem data for the specified export.
		/// </summary>
		public ICollection<ExportItem> GetExportItemsForExport(int exportId)
		{
			// Returns every column that ParseExportItem reads, in no set order.
			return Qex.ReturnsCollection<ExportItem>(ParseExportItem)
				.WithText(@"
SELECT ei.[ExportId], ei.[InventoryItemID], ei.[IsExported], ei.[FileUri], ei.[ExpandedCountExpected], ei.[ExpandedCountActual], ei.[ErrorCount], ei.[ExportNumber], ei.[ExportPath]
, ei.[ForceOverwrite], ei.[ExportLocationId], ei.[OtherData], ei.[WriteToTarget], ei.[ExportNativeFileTitle], ei.[ExportTextFileTitle], ei.[SourceFile], ei.[AttachData], ei.[DupData]
, ei.[LangData], ei.[TagData], ei.[TextHash], ei.[IsApiExported], ei.[Ordinal], ei.[ExportDate], ei.[NativeFileSize]
FROM [dbo].[ExportItems] ei
WHERE ei.[ExportId] = @exportId
")
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets all of the ExportItem data for the specified export and inventory items.
		/// </summary>
		public ICollection<ExportItem> GetExportItemsForExportAndInventoryItems(int exportId, IEnumerable<int> inventoryIds)
		{
			// A null or empty id list returns an empty list with no query.
			if (inventoryIds.IsNullOrEmpty())
				return new List<ExportItem>(0);

			// Joining @idList limits the rows to the requested items within the export.
			return Qex.ReturnsCollection<ExportItem>(ParseExportItem)
				.WithText(@"
SELECT ei.[ExportId], ei.[InventoryItemID], ei.[IsExported], ei.[FileUri], ei.[ExpandedCountExpected], ei.[ExpandedCountActual], ei.[ErrorCount], ei.[ExportNumber], ei.[ExportPath]
, ei.[ForceOverwrite], ei.[ExportLocationId], ei.[OtherData], ei.[WriteToTarget], ei.[ExportNativeFileTitle], ei.[ExportTextFileTitle], ei.[SourceFile], ei.[AttachData], ei.[DupData]
, ei.[LangData], ei.[TagData], ei.[TextHash], ei.[IsApiExported], ei.[Ordinal], ei.[ExportDate], ei.[NativeFileSize]
FROM [dbo].[ExportItems] ei
JOIN @idList ids ON ei.[InventoryItemID] = ids.[Value]
WHERE ei.[ExportId] = @exportId
")
				.AddIntParameter("@exportId", exportId)
				.AddIntListParameter("@idList", inventoryIds)
				.Execute();
		}

		/// <summary>
		/// Gets the export numbers of the specified inventory items in the specified export.
		/// </summary>
		public IDictionary<int, string> GetExportNumbersForExport(int exportId, IEnumerable<int> inventoryIds)
		{
			// local function that is a delegate to handle the SqlDataReader for each result record.
			(int id, string exportNumber) ParseInventoryIdAndExportNumber(DbDataReader reader)
			{
				// A NULL export number becomes an empty string.
				return (id: reader.GetInt32("InventoryItemID"), exportNumber: reader.GetString("ExportNumber", String.Empty));
			}

			// A null or empty id list returns an empty dictionary with no query.
			if (inventoryIds.IsNullOrEmpty())
				return new Dictionary<int, string>(0);

			// ToDictionary throws if the result holds the same InventoryItemID twice.
			return Qex.ReturnsCollection(ParseInventoryIdAndExportNumber)
				.WithText(@"
SELECT ei.[InventoryItemID], ei.[ExportNumber]
FROM [dbo].[ExportItems] ei
INNER JOIN @idList ids ON ids.[Value] = ei.[InventoryItemID]
WHERE ei.[ExportID] = @exportId 
")
				.AddIntParameter("@exportId", exportId)
				.AddIntListParameter("@idList", inventoryIds)
				.Execute()
				.ToDictionary(x => x.id, x => x.exportNumber);
		}

		/// <summary>
		/// Gets the list of the inventory item Ids that have the specified export.
		/// </summary>
		public ICollection<int> GetInventoryIdsForExport(int exportId, bool includeEntireFamily)
		{
			// With includeEntireFamily, the distinct family parent ids of the export's items are
			// returned, not every family member. Otherwise the item ids are returned exactly as
			// stored.
			return Qex.ReturnsCollection<int>()
				.WithText(includeEntireFamily
					? @"
SELECT DISTINCT(ii.[FamilyPid]) 
FROM [dbo].[ExportItems] e 
INNER JOIN [dbo].[InventoryItems] ii
    ON e.[InventoryItemId] = ii.[Id] 
WHERE e.[ExportId] = @ExportId
"
					: @"
SELECT [InventoryItemId] FROM [dbo].[ExportItems] WHERE [ExportId] = @ExportId
"
				)
				.AddIntParameter("@ExportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets the list of files excluded from the specified export.
		/// </summary>
		public ICollection<int> GetInventoryIdsForExportExclusionLog(int exportId, bool includeAttachments)
		{
			// An exportId of 0 drops the export filter, so exported items of every export match;
			// @exportId is still bound either way.
			string filterExportIdQueryPart = exportId == 0 ? String.Empty : "AND ei.[ExportID] = @exportId";
			// Without attachments, only family parents are returned.
			string filterAttachmentQueryPart = includeAttachments ? String.Empty : "AND ii.[Id] = ii.[FamilyPid]";

			// Joining on ii.FamilyPid = ei.InventoryItemID returns the members of families whose
			// parent is an exported item, with each id listed once.
			string queryText = $@"
SELECT DISTINCT ii.[Id]
FROM [dbo].[ExportItems] ei
INNER JOIN [dbo].[InventoryItems] ii ON ii.[FamilyPid] = ei.[InventoryItemID]
WHERE ei.[IsExported] = 1 {filterExportIdQueryPart} {filterAttachmentQueryPart}
";

			return Qex.ReturnsCollection<int>()
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets the exported files of the specified export for the inclusion log, leaving out the specified container file types.
		/// </summary>
		public ICollection<int> GetInventoryIdsForExportInclusionLog(int exportId, bool includeAttachments, IEnumerable<int> ignoredContainerFileTypes)
		{
			// An exportId of 0 drops the export filter, as in
			// GetInventoryIdsForExportExclusionLog.
			string filterExportIdQueryPart = exportId == 0 ? String.Empty : "AND ei.[ExportID] = @exportId";
			string filterAttachmentQueryPart = includeAttachments ? String.Empty : "AND ii.[Id] = ii.[FamilyPid]";
			string filterFileTypesQueryPart = String.Empty;
			// A null or empty list adds no file type filter.
			if (!ignoredContainerFileTypes.IsNullOrEmpty())
			{
				// The types are written in as numbers, so [3, 7] becomes "AND ii.[FileType] NOT IN
				// (3,7)".
				string filterFILECConcatenated = String.Join(",", ignoredContainerFileTypes);
				filterFileTypesQueryPart = $@"AND ii.[FileType] NOT IN ({filterFILECConcatenated})";
			}

			string queryText = $@"
SELECT DISTINCT ii.[Id]
FROM [dbo].[ExportItems] ei
INNER JOIN [dbo].[InventoryItems] ii ON ii.[FamilyPid] = ei.[InventoryItemID]
WHERE ei.[IsExported] = 1 {filterExportIdQueryPart} {filterAttachmentQueryPart} {filterFileTypesQueryPart}
";

			return Qex.ReturnsCollection<int>()
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets the list of the inventory item Ids that have the specified export.
		/// </summary>
		public ICollection<int> GetInventoryIdsForExportItemsWithErrors(int exportId)
		{
			// Matches any item with at least one recorded error, whether or not it is exported.
			return Qex.ReturnsCollection<int>()
				.WithText(@"
SELECT [InventoryItemID]
FROM [dbo].[ExportItems] 
WHERE [ExportID] = @exportId AND [ErrorCount] > 0
")
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}


		/// <summary>
		/// Gets the inventory IDs in the specified export for the specified locations.
		/// </summary>
		public ICollection<int> GetInventoryIdsForExportLocations(int exportId, IEnumerable<int> locationIds, bool includeExportedDocs)
		{
			// local function that is a delegate to handle the SqlDataReader for each result record.
			int ParseInventoryItemId(DbDataReader reader)
			{
				// Reads only the id; Ordinal is selected just so DISTINCT and ORDER BY can be used
				// together.
				return reader.GetInt32("InventoryItemID");
			}

			// A null or empty location list returns an empty list with no query.
			if (locationIds.IsNullOrEmpty())
				return new List<int>(0);

			// Items whose ExportLocationId is in the list are returned in Ordinal order. Unless
			// includeExportedDocs is set, only items not yet exported are kept.
			string queryText = $@"
SELECT DISTINCT ei.[InventoryItemID], ei.[Ordinal]
FROM [dbo].[ExportItems] ei
INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ei.[InventoryItemID]
INNER JOIN @locationIds locids ON ei.[ExportLocationId] = locids.[Value]
WHERE ei.[ExportId] = @exportId {(includeExportedDocs ? String.Empty : "AND ei.[IsExported] = 0")}
ORDER BY ei.[Ordinal]
";
			return Qex.ReturnsCollection(ParseInventoryItemId)
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.AddIntListParameter("@locationIds", locationIds)
				.Execute();
		}

		/// <summary>
		/// Gets the inventory IDs in the specified export for the specified locations for families with the specified Pids.
		/// </summary>
		public ICollection<int> GetInventoryIdsForExportLocationsForFamily(int exportId, IEnumerable<int> locationIds, IEnumerable<int> familyPids, bool includeExportedDocs)
		{
			// If either list is null or empty, an empty list is returned with no query.
			if (locationIds.IsNullOrEmpty() || familyPids.IsNullOrEmpty())
				return new List<int>(0);

			// All three filters must hold: the export, one of the locations, and one of the family
			// parents.
			string queryText = $@"
SELECT ei.[InventoryItemID]
FROM [dbo].[ExportItems] ei
INNER JOIN [dbo].[InventoryItems] ii ON ii.[Id] = ei.[InventoryItemID]
INNER JOIN @locationIds locids ON ei.[ExportLocationId] = locids.[Value]
INNER JOIN @familyPids famids ON ii.[FamilyPid] = famids.[Value]
WHERE ei.[ExportId] = @exportId {(includeExportedDocs ? String.Empty : "AND ei.[IsExported] = 0")}
ORDER BY ei.[Ordinal]
";
			return Qex.ReturnsCollection<int>()
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.AddIntListParameter("@locationIds", locationIds)
				.AddIntListParameter("@familyPids", familyPids)
				.Execute();
		}

		/// <summary>
		/// Gets the list of the inventory item Ids that have the specified export.
		/// </summary>
		public ICollection<int> GetInventoryIdsForExportNumbers(int exportId, IEnumerable<string> exportNumbers)
		{
			// A null or empty list returns an empty list with no query.
			if (exportNumbers.IsNullOrEmpty())
				return new List<int>(0);

			// Each export number is bound as a string value of up to 4000 characters.
			return Qex.ReturnsCollection<int>()
				.WithText(@"
SELECT EI.[InventoryItemId] 
FROM [dbo].[ExportItems] EI
    JOIN @stringList SL ON EI.[ExportNumber] = SL.[Value]
WHERE EI.[ExportId] = @ExportId
")
				.AddIntParameter("@ExportId", exportId)
				.AddStringListParameter("@stringList", exportNumbers, 4000)
				.Execute();
		}

		/// <summary>
		/// Counts the number of files in the specified export ID.
		/// There is no distincition on the type of files assicuated with the
		/// export id.  It includes all types.
		/// </summary>
		public int GetItemsCount(int exportId, IsExportedStatus exportedStatus, bool exportedWithErrorsOnly, bool topLevelOnly)
		{
			// The InventoryItems join is needed for the topLevelOnly test on FamilyPid.
			var queryBuilder = new StringBuilder(@"
SELECT COUNT(1) 
FROM [dbo].[ExportItems] ei
JOIN [dbo].[InventoryItems] ii ON ei.[InventoryItemID] = ii.[Id]
WHERE ExportID = @exportId
");

			// Keeps only family parents, whose own id equals their FamilyPid.
			if (topLevelOnly)
				queryBuilder.AppendLine(" AND ei.[InventoryItemID] = ii.[FamilyPid]");

			// IncompleteItemsOnly counts items not yet exported. ExportsFinalized counts exported
			// items, with errors or without them depending on exportedWithErrorsOnly; that flag is
			// read in no other case. Any other status adds no filter. For example,
			// ExportsFinalized with false counts exported items that have ErrorCount = 0.
			switch (exportedStatus)
			{
				case IsExportedStatus.IncompleteItemsOnly:
					queryBuilder.AppendLine(" AND ei.[IsExported] = 0");
					break;
				case IsExportedStatus.ExportsFinalized:
					queryBuilder.AppendLine(" AND ei.[IsExported] = 1")
						.AppendLine(exportedWithErrorsOnly ? " AND ei.[ErrorCount] > 0" : " AND ei.[ErrorCount] = 0");
					break;
			}

			string queryText = queryBuilder.ToString();

			return Qex.ReturnsScalar<int>()
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Sums the file size of the files in the specified export ID.
		/// There is no distincition on the type of files assicuated with the
		/// export id.  It includes all types.
		/// </summary>
		public long GetItemsSize(int exportId, IsExportedStatus exportedStatus, bool exportedWithErrorsOnly, bool topLevelOnly)
		{
			// Each item adds its NativeFileSize, unless that is NULL or the item has errors, in
			// which case it adds the inventory Size. An error-free item with NativeFileSize 500
			// adds 500, and an errored item with Size 800 adds 800. ISNULL turns an empty match
			// into 0.
			var queryBuilder = new StringBuilder(@"
SELECT ISNULL(SUM(CASE
	WHEN ei.[NativeFileSize] IS NULL OR ei.[ErrorCount] > 0 THEN ii.[Size]
	ELSE ei.[NativeFileSize] END), 0)
FROM [dbo].[ExportItems] ei
JOIN [dbo].[InventoryItems] ii ON ei.[InventoryItemID] = ii.[Id]
WHERE [ExportID] = @exportId
");

			// The filters below are the same as in GetItemsCount.
			if (topLevelOnly)
				queryBuilder.AppendLine(" AND ei.[InventoryItemID] = ii.[FamilyPid]");

			switch (exportedStatus)
			{
				case IsExportedStatus.IncompleteItemsOnly:
					queryBuilder.AppendLine(" AND ei.[IsExported] = 0");
					break;
				case IsExportedStatus.ExportsFinalized:
					queryBuilder.AppendLine(" AND ei.[IsExported] = 1")
						.AppendLine(exportedWithErrorsOnly ? " AND ei.[ErrorCount] > 0" : " AND ei.[ErrorCount] = 0");
					break;
			}

			var queryText = queryBuilder.ToString();

			return Qex.ReturnsScalar<long>()
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Returns 0 for an export with no items, so adding 1 to the result gives the next ordinal
		/// to use.
		/// </summary>
		public int GetLastOrdinal(int exportId)
		{
			return Qex.ReturnsScalar<int>()
				.WithText("SELECT COALESCE(MAX([Ordinal]), 0) FROM [dbo].[ExportItems] WHERE [ExportId]=@exportId")
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Gets the number of items exported without errors that have an export date.
		/// </summary>
		public int GetNumberOfItemsExportedBasedOnExportDate(int exportId)
		{
			// Counts items with no errors and a recorded ExportDate, whatever their IsExported
			// value.
			return Qex.ReturnsScalar<int>()
				.WithText(@"
SELECT COUNT(*)
FROM [dbo].[ExportItems] 
WHERE [ExportID] = @exportId AND [ErrorCount] = 0 AND [ExportDate] IS NOT NULL")
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Returns the distinct list of all sources contained within the specified export.
		/// </summary>
		public ICollection<Source> GetSourcesInExport(int exportId, bool unexportedOnly)
		{
			// local function that is a delegate to handle the SqlDataReader for each result record.
			Source ParseSource(DbDataReader r)
			{
				return new Source
				{
					Id = r.GetInt32("Id"),
					Input = r.GetString("Input"),
				};
			}

			// DISTINCT returns each source once, however many of the export's items come from it.
			string queryText = @"
SELECT DISTINCT S.[Id], S.[Input]
FROM [dbo].[ExportItems] EI
	JOIN [dbo].[InventoryItems] II ON EI.[InventoryItemID] = II.[Id]
	JOIN [dbo].[Sources] S ON II.[SourceId] = S.[Id]
WHERE EI.[ExportID] = @ExportId
";

			// Appended after the WHERE clause, so it narrows the result to items not yet exported.
			if (unexportedOnly)
			{
				queryText += $"  AND EI.[IsExported] = 0";
			}
			return Qex.ReturnsCollection(ParseSource)
				.WithText(queryText)
				.AddIntParameter("@ExportId", exportId)
				.WithTimeout(EdaCaseRepository.LongCommandTimeout)
				.Execute();
		}

		/// <summary>
		/// ExportErrors that have been marked for deletion are processed here.
		/// </summary>
		public void ProcessPendingDeletes(int exportId)
		{
			// Items tied to errors that are marked DeletePending are reset to be exported again
			// with ForceOverwrite. Those error rows are deleted only afterwards, because the
			// UPDATE finds its items through them. RetryErrorChunks sets these marks when
			// isEdaProcessing is false.
			Qex.ReturnsNothing()
				.WithText(@"
UPDATE EI
SET EI.[IsExported]=0, EI.[ErrorCount]=0, EI.[ForceOverwrite]=1
FROM [dbo].[ExportItems] EI 
  JOIN [dbo].[ExportErrors] EE
    ON EI.[ExportId] = EE.[ExportId]
	AND EI.[InventoryItemID] = EE.[InventoryId]
WHERE EE.[ExportId] =@exportId
  AND EE.[DeletePending] > 0;
DELETE FROM [dbo].[ExportErrors] WHERE [ExportId]=@exportId AND [DeletePending] > 0
")
				.AddIntParameter("@exportId", exportId)
				.Execute();
		}


		/// <summary>
		/// Generates a collection of hashes representing exported hash values that should be re-exported from deduplication.
		/// </summary>
		public ICollection<string> GetExportedDupHashes(int exportId)
		{
			// Takes the non-empty hashes of family parents in the export that are not yet
			// exported. It then returns the hash of each exported item in the same export that
			// shares one of them, so a hash appears once for each matching exported item.
			return Qex.ReturnsCollection<string>()
				.WithText(@"
;WITH [ExportedHashes]([Hash]) AS 
(
    SELECT ii.[Hash]
    FROM [InventoryItems] ii 
    JOIN [ExportItems] ei ON ii.[Id] = ei.[InventoryItemID]
    WHERE ei.[ExportID] = @ExportId
        AND ei.[IsExported] = 0
        AND ii.[Id] = ii.[FamilyPid]
        AND ii.[Hash] <> ''
)
SELECT ii.[Hash]
FROM [InventoryItems] ii
JOIN [ExportItems] ei ON ei.[InventoryItemID] = ii.[Id]
JOIN [ExportedHashes] eh ON eh.[Hash] = ii.[Hash]
WHERE ei.[ExportID] = @ExportId
    AND ei.[IsExported] = 1
")
				.AddIntParameter("@ExportId", exportId)
				.Execute();
		}

		/// <summary>
		/// Resets a list of export items to be re-exported and annotated since the target was overwritten en masse.
		/// </summary>
		public void ResetExportDuplicates(int exportId, ICollection<string> dupHashes, string dupData)
		{
			// Copies the hashes into a list so GetRange can take batches by index.
			var remainder = dupHashes.ToList();
			// Batching: with 4500 hashes the batches are 2000, 2000 and 500. An empty list sets
			// batchSize to 0 and skips the loop, so no statement is sent.
			int start = 0, batchSize = (remainder.Count > ChunkSize ? ChunkSize : remainder.Count);
			while (start < remainder.Count)
			{
				// Takes the next batch: positions start through start + batchSize - 1.
				var hashRange = remainder.GetRange(start, batchSize);
				// Each hash becomes a quoted literal with its single quotes doubled, and a null
				// becomes an empty literal, so O'x is written as 'O''x'. The statement finds
				// family parents that have those hashes and resets every exported item of those
				// families in this export, marking each one with dupData.
				string queryText = @"
-- Get FamilyPids of duplicates
WITH FamilyPids AS 
(
	SELECT ii.[FamilyPid]
	FROM [dbo].[InventoryItems] ii 
	WHERE ii.[Hash] IN ( __IDS__ )
        AND ii.[Id] = ii.[FamilyPid]
)
-- Re-export all docs in FamilyPids
UPDATE ei 
SET [IsExported] = 0, [DupData] = @dupData
FROM [dbo].[ExportItems] ei
JOIN [dbo].[InventoryItems] ii 
	ON ei.[InventoryItemID] = ii.[Id]
JOIN FamilyPids f 
	ON f.[FamilyPid] = ii.[FamilyPid]
WHERE ei.[ExportID] = @exportId 
    AND ei.[IsExported] = 1

"
				.Replace(InClausePlaceholder, string.Join(", ", hashRange.Select(h => "'" + (h ?? String.Empty).Replace("'", "''") + "'")));

				// The statement runs once for each batch.
				Qex.ReturnsNothing()
					.WithText(queryText)
					.WithTimeout(EdaCaseRepository.LongCommandTimeout)
					.AddIntParameter("@exportId", exportId)
					.AddStringParameter("@dupData", dupData)
					.Execute();
				start += batchSize;
				// The last batch takes only what is left, so GetRange never reads past the end.
				// With 4500 hashes, start 4000 gives batchSize 500.
				batchSize = (start + ChunkSize > remainder.Count ? remainder.Count - start : ChunkSize);
			}
		}

		/// <summary>
		/// Deletes all errors (except deleted data errors) for the specified export and resets its IsExported and ErrorCount.
		/// </summary>
		public int ResetExportErrors(int exportId)
		{
			// additional trim logic for compact type exports.
			string trimQueryText = Qex.ReturnsScalar(reader => reader.GetEnumFromString<ExportType>("Type"))
				.WithText(@"
SELECT [Type] FROM [dbo].[Exports] WHERE [Id] = @exportId
")
				.AddIntParameter("@exportId", exportId)
				.Execute() == ExportType.IxvaroLocal
				? @"
UPDATE [dbo].[ExportItems] SET 
    [IsExported] = 0, [ErrorCount] = 0 
WHERE [ExportId] = @exportId AND [ErrorCount] > 0
"
				: @"
DELETE FROM [dbo].[ExportErrors] WHERE [ExportId]=@exportId;
UPDATE [dbo].[ExportItems] SET 
    [IsExported]=0, [ErrorCount]=0,[ForceOverwrite]=1
WHERE [ExportId]=@exportId AND [ErrorCount]>0
";
			// The export's type is read first. For IxvaroLocal, only the errored items are reset
			// and the ExportErrors rows are kept. For every other type, all of the export's error
			// rows are deleted and errored items are also set to ForceOverwrite.
			return Qex.ReturnsNothing()
				.WithText(trimQueryText)
				.AddIntParameter("@exportId", exportId)
				.WithTimeout(0)
				.Execute();
		}

		/// <summary>
		/// Sets the list of the given export errors to be overwritten.
		/// </summary>
		public void RetryErrorChunks(IEnumerable<ExportError> errorList, int procSessId, bool isEdaProcessing)
		{
			// A null or empty error list sends no command.
			if (errorList.IsNullOrEmpty())
				return;      // Nothing to do actually

			// The default path resets the items tied to the listed errors first, then deletes
			// those errors. The UPDATE needs the error rows to find its items.
			string queryText = @"
UPDATE EI
SET EI.[IsExported]=0, EI.[ErrorCount]=0, EI.[ForceOverwrite]=1
FROM [dbo].[ExportItems] EI 
  JOIN [dbo].[ExportErrors] EE
    ON EI.[ExportId] = EE.[ExportId]
	AND EI.[InventoryItemID] = EE.[InventoryId]
WHERE EE.[Id] IN ( __IDS__ );
DELETE FROM [dbo].[ExportErrors] WHERE [Id] IN ( __IDS__ )
";
			// Outside EDA processing, the items are left alone and the errors are only marked with
			// a new DeletePending value, which ProcessPendingDeletes acts on later. The value is
			// one above the highest in the whole table: 5 when the highest is 4, or 1 when none
			// exist.
			if (!isEdaProcessing)
			{
				int delPending = Qex.ReturnsScalar<int>()
					.WithText("SELECT ISNULL(MAX([DeletePending]), 0) + 1 FROM [dbo].[ExportErrors]")
					.Execute();
				queryText = $"UPDATE [dbo].[ExportErrors] SET [DeletePending] = {delPending} WHERE [Id] IN ( __IDS__ )";
			}

			// The error ids are written into the text as numbers, and every __IDS__ occurrence in
			// the chosen query is replaced.
			var idList = from x in errorList
						 select x.Id;
			string thisQuery = queryText.Replace(InClausePlaceholder, string.Join(",", idList));

			Qex.ReturnsNothing()
				.WithText(thisQuery)
				.WithTimeout(EdaCaseRepository.LongCommandTimeout)
				.Execute();
		}

		/// <summary>
		/// Sets ExpandedCountExpected for the specified export to match ExpandedCountActual (in case extraction isn't performed).
		/// </summary>
		public void SetExpandedCountExpected(int exportId, IEnumerable<int> archiveFileCategories, IEnumerable<int> containerCategories, bool legacyArchiveExport)
		{
			// The legacy pass runs first, so the rows it fills are no longer 0 when the second
			// pass looks for rows to fill.
			if (legacyArchiveExport)
			{
				// The archive categories are written into the text as numbers.
				string fileCategories = string.Join(",", archiveFileCategories.Select(x => x.ToString()));
				// For rows of this export still at 0, ExpandedCountExpected becomes the count of
				// inventory rows whose InventoryPid equals the item's id. Only InventoryPid values
				// found on top-level (Lvl 0) rows in the archive categories are counted.
				string query1 = $@"
UPDATE [dbo].[ExportItems] SET [dbo].[ExportItems].[ExpandedCountExpected]=
(
    SELECT COUNT(*) FROM [dbo].[InventoryItems] i INNER JOIN [dbo].[ExportItems] e 
    ON i.[InventoryPid]=e.[InventoryItemId]
    WHERE i.[InventoryPid] IN (SELECT [InventoryPid] FROM [InventoryItems] WHERE [FileCat] IN ({fileCategories}) AND [Lvl]=0) AND
        e.[ExportId]=@ExportId AND
        e.[ExpandedCountExpected]=0 AND
        e.[InventoryItemId]=[dbo].[ExportItems].[InventoryItemId]
)
WHERE [dbo].[ExportItems].[ExportId]=@ExportId AND [dbo].[ExportItems].[ExpandedCountExpected]=0;
";
				Qex.ReturnsNothing()
					.WithText(query1)
					.AddIntParameter("@ExportId", exportId)
					.WithTimeout(EdaCaseRepository.LongCommandTimeout)
					.Execute();
			}

			// The container categories are written into the text as numbers.
			string containers = string.Join(",", containerCategories.Select(x => x.ToString()));
			// A row still at 0 gets the count of its family members that are not in a container
			// category, the parent included. A parent with two attachments and no container
			// members gets 3.
			string query2 = $@"
UPDATE [dbo].[ExportItems] SET [dbo].[ExportItems].[ExpandedCountExpected]=
(
    SELECT COUNT(*) FROM [dbo].[InventoryItems] WITH (NOLOCK)
    WHERE [dbo].[InventoryItems].[FamilyPid] = [dbo].[ExportItems].[InventoryItemID] AND
            [dbo].[ExportItems].[ExportId]=@ExportId AND
            [dbo].[InventoryItems].[FileCat] NOT IN ({containers})
) 
WHERE [dbo].[ExportItems].[ExpandedCountExpected]=0
";
			Qex.ReturnsNothing()
				.WithText(query2)
				.AddIntParameter("@ExportId", exportId)
				.WithTimeout(EdaCaseRepository.LongCommandTimeout)
				.Execute();
		}

		public void UpdateIsApiExported(int exportId, IEnumerable<int> inventoryIds, bool isApiExported)
		{
			// A null or empty id list sends no command.
			if (inventoryIds.IsNullOrEmpty())
				return;

			// I had a really hard time getting this to work as an "IN @idList" parameter list
			// So I just included the ids in the query text
			string joinIds = String.Join(",", inventoryIds);

			// The ids are written into the IN list as numbers; @flag sets the value for every
			// matching item in the export.
			string queryText=$@"
UPDATE [dbo].[ExportItems] 
SET [IsApiExported] = @flag 
WHERE [ExportId] = @exportId 
    AND [InventoryItemId] IN ({joinIds})
";
			Qex.ReturnsNothing()
				.WithText(queryText)
				.AddIntParameter("@exportId", exportId)
				.AddBoolParameter("@flag", isApiExported)
				.WithTimeout(EdaCaseRepository.LongCommandTimeout)
				.Execute();
		}

		#region Private Delegates

		/// <summary>
		/// Turns one row from GetExportItemsForExport or GetExportItemsForExportAndInventoryItems
		/// into an ExportItem; the column names here must match the columns those queries select.
		/// Nullable columns are read with the Nullable variants, and Ordinal falls back to 0.
		/// </summary>
		private static ExportItem ParseExportItem(DbDataReader r)
		{
			return new ExportItem
			{
				ExportID = r.GetInt32("ExportId"),
				InventoryItemID = r.GetInt32("InventoryItemID"),
				IsExported = r.GetBoolean("IsExported"),
				FileUri = r.GetString("FileUri"),
				ExpandedCountExpected = r.GetInt32("ExpandedCountExpected"),
				ExpandedCountActual = r.GetInt32("ExpandedCountActual"),
				ErrorCount = r.GetInt32("ErrorCount"),
				ExportNumber = r.GetStringNullable("ExportNumber"),
				ExportPath = r.GetStringNullable("ExportPath"),
				ForceOverwrite = r.GetBooleanNullable("ForceOverwrite"),
				ExportLocationId = r.GetInt32Nullable("ExportLocationId"),
				OtherData = r.GetStringNullable("OtherData"),
				WriteToTarget = r.GetBooleanNullable("WriteToTarget"),
				ExportNativeFileTitle = r.GetStringNullable("ExportNativeFileTitle"),
				ExportTextFileTitle = r.GetStringNullable("ExportTextFileTitle"),
				SourceFile = r.GetStringNullable("SourceFile"),
				AttachData = r.GetStringNullable("AttachData"),
				DupData = r.GetStringNullable("DupData"),
				LangData = r.GetStringNullable("LangData"),
				TagData = r.GetStringNullable("TagData"),
				TextHash = r.GetStringNullable("TextHash"),
				IsApiExported = r.GetBoolean("IsApiExported"),
				Ordinal = r.GetInt32("Ordinal", 0),
				ExportDate = r.GetDateTimeNullable("ExportDate"),
				NativeFileSize = r.GetInt64Nullable("NativeFileSize")
			};
		}

		/// <summary>
		/// Marks a row as the parent when its Id equals familyPid; the export number can be null.
		/// </summary>
		private static (string exportNumber, bool isParent) ParseExportAttachmentData(DbDataReader r, int familyPid)
		{
			return (exportNumber: r.GetStringNullable("ExportNumber"), isParent: r.GetInt32("Id") == familyPid);
		}

		/// <summary>
		/// A data reader over ExportItem properties, used for the ExportItems bulk copy.
		/// </summary>
		private sealed class ExportItemCustomDataReader : CustomDataReader<ExportItem>
		{
			/// <summary>
			/// Hands the list to the base reader, which feeds each ExportItem to the bulk copy in
			/// AddExportItems.
			/// </summary>
			internal ExportItemCustomDataReader(IList<ExportItem> sourceData)
				: base(sourceData)
			{
			}

			/// <summary>
			/// Must equal the number of cases in both switches below and the column mappings in
			/// AddExportItems.
			/// </summary>
			protected override int PropertyCount { get { return 10; } }

			/// <summary>
			/// Turns a mapped source name from AddExportItems into its index, and throws for any
			/// other name, so each new column mapping needs a case here.
			/// </summary>
			protected override int GetPropertyIndex(string name)
			{
				int index;
				switch (name)
				{
					case "ExportID": index = 0; break;
					case "InventoryItemID": index = 1; break;
					case "IsExported": index = 2; break;
					case "FileUri": index = 3; break;
					case "ExpandedCountExpected": index = 4; break;
					case "ExpandedCountActual": index = 5; break;
					case "ErrorCount": index = 6; break;
					case "ExportNumber": index = 7; break;
					case "ExportLocationId": index = 8; break;
					case "Ordinal": index = 9; break;
					default: throw new Exception("Property name for ExportItem bulk copy is not known: " + name);
				}
				return index;
			}

			/// <summary>
			/// Returns the property for each index that GetPropertyIndex hands out, and throws for
			/// any index outside 0 to 9.
			/// </summary>
			protected override object GetPropertyValue(ExportItem sourceObject, int propertyIndex)
			{
				object value;
				switch (propertyIndex)
				{
					case 0: value = sourceObject.ExportID; break;
					case 1: value = sourceObject.InventoryItemID; break;
					case 2: value = sourceObject.IsExported; break;
					case 3: value = sourceObject.FileUri; break;
					case 4: value = sourceObject.ExpandedCountExpected; break;
					case 5: value = sourceObject.ExpandedCountActual; break;
					case 6: value = sourceObject.ErrorCount; break;
					case 7: value = sourceObject.ExportNumber; break;
					case 8: value = sourceObject.ExportLocationId; break;
					case 9: value = sourceObject.Ordinal; break;
					default: throw new Exception("PropertyIndex for ExportItem bulk copy is not known: " + propertyIndex.ToString());
				}
				return value;
			}
		}

		#endregion
	}
}
