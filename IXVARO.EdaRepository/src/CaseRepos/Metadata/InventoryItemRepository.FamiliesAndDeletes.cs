/*
 * Reads and updates the InventoryItems table for id lookups, size totals, family expansion, parent
 * chains, export candidates and delete flagging. Each method builds SQL text, runs it through the
 * query executor kept in Qex, attaches typed parameters such as integer lists, and either maps
 * rows through a local parse function or reads a scalar. Several methods return early on an empty
 * id list without querying. The two flagging methods send ids in batches of 5000, and the delete
 * id returned by FlagDocumentsForDelete is the value FlagIxvaroDocumentsForDelete takes as input.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed partial class InventoryItemRepository : IInventoryItemRepository
    {
        /// <summary>
        /// Builds an optional NOT IN filter by joining the excluded file types straight into the
        /// SQL text, so with no exclusions every item id comes back; for example {3, 7} yields
        /// "WHERE ii.[FileType] NOT IN (3,7)". Results are ordered by custodian and then by
        /// composite URI.
        /// </summary>
        public ICollection<int> GetInventoryIdsExcludingFileTypes(IEnumerable<int> fileTypesToExclude)
        {
            // Left empty, the {containers} placeholder collapses and the query has no WHERE clause
            // at all.
            string containers = string.Empty;
            if (!fileTypesToExclude.IsNullOrEmpty())
            {
                string ids = string.Join(",", fileTypesToExclude);
                containers = $"WHERE ii.[FileType] NOT IN ({ids})";
            }

            string sql = $@"
SELECT ii.[Id]
FROM [dbo].[InventoryItems] ii
{containers}
ORDER BY [ii].[CustodianId], ii.[CompositeUri]
";

            var inventoryIds = Qex.ReturnsCollection<int>()
                                   .WithText(sql)
                                   .Execute();
            return inventoryIds;
        }

        /// <summary>
        /// Returns one report row per matched id; an id without a matching item, source or
        /// custodian row is dropped by the inner joins rather than returned with blanks.
        /// </summary>
        public ICollection<InventoryLogReportData> GetLogReportDataForIDs(IEnumerable<int> itemIDs)
        {
            if (itemIDs.IsNullOrEmpty())
            {
                return new List<InventoryLogReportData>();
            }

            // The input is enumerated again to count it for the row estimate, so itemIDs should be
            // a sequence that can be read more than once.
            var reportData = Qex.ReturnsCollection(ParseInventoryLogReportData)
                                .WithText(@"
SELECT ii.[Id], c.[Name], s.[Input], ii.[Filename], ii.[CompositeUri]
FROM [dbo].[InventoryItems] ii 
INNER JOIN @inventoryIds ids ON ids.[Value] = ii.[Id]
INNER JOIN [dbo].[Sources] s on s.[Id] = ii.[SourceId]
INNER JOIN [dbo].[Custodians] c ON c.[Id] = ii.[CustodianId]
")
                                .AddIntListParameter("@inventoryIds", itemIDs)
                                .WithEstimatedNumberReturnedRows(itemIDs.Count())
                                .Execute();
            return reportData;

            // Maps the joined columns by name; Name comes from Custodians and Input from Sources.
            InventoryLogReportData ParseInventoryLogReportData(DbDataReader r)
            {
                return new InventoryLogReportData()
                {
                    InventoryId = r.GetInt32("Id"),
                    CustodianName = r.GetString("Name"),
                    SourceInput = r.GetString("Input"),
                    Filename = r.GetString("Filename"),
                    CompositeUri = r.GetString("CompositeUri"),
                };
            }
        }

        /// <summary>
        /// Sums Size over items whose file type is not in containerFileTypes, passed as a list
        /// parameter rather than spliced into the text. SQL SUM yields NULL when no row qualifies,
        /// which is the case the 0L argument to GetInt64 is given for.
        /// </summary>
        public long GeTotalSizeOfInventoryItemsExcludingContainers(IEnumerable<int> containerFileTypes)
        {
            long GetTotalFileSize()
            {
                long totalSize = Qex.ReturnsScalar(r => r.GetInt64("TotalSize", 0L))
                                    .WithText(@"
SELECT SUM(ii.[Size]) AS [TotalSize]
FROM [dbo].[InventoryItems] ii
WHERE ii.[FileType] NOT IN (SELECT [Value] FROM @containerTypes)
")
                                    .AddIntListParameter("@containerTypes", containerFileTypes)
                                    .Execute();
                return totalSize;
            }

            var size = GetTotalFileSize();
            return size;
        }

        /// <summary>
        /// Stores the executor that every query in this class is run through.
        /// </summary>
        internal InventoryItemRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        private static void CraftGapAnalysisQuery(CollectionQueryExecutor<InventoryItem> baseQuery, string baseSql, int custodianId, int importSessionId)
        {
            // With neither filter both placeholders are blank and no parameters are added.
            if (custodianId == 0 && importSessionId == 0)
            {
                baseQuery.WithText(string.Format(baseSql, string.Empty, string.Empty));
                return;
            }
            if (custodianId == 0)
            {
                baseQuery.WithText(string.Format(baseSql, "JOIN [dbo].[Sources] s ON s.[Id] = ii.[SourceId]", "s.[ImportSessionId] = @importSessionId AND"))
                         .AddIntParameter("@importSessionId", importSessionId);
                return;
            }
            if (importSessionId == 0)
            {
                baseQuery.WithText(string.Format(baseSql, string.Empty, "ii.[CustodianId] = @custodianId AND"))
                         .AddIntParameter("@custodianId", custodianId);
                return;
            }
            baseQuery.WithText(string.Format(baseSql, "JOIN [dbo].[Sources] s ON s.[Id] = ii.[SourceId]", "ii.[CustodianId] = @custodianId AND s.[ImportSessionId] = @importSessionId AND"))
                     .AddIntParameter("@custodianId", custodianId).AddIntParameter("@importSessionId", importSessionId);
        }

        /// <summary>
        /// Writes LangIdStatus for many items in one round trip: each entry becomes a "( id, status
        /// )" row in a VALUES list, loaded into a temp table keyed by Id and joined to
        /// InventoryItems for the UPDATE. Example: {10: 2, 11: 0} yields "( 10, 2 )," and "( 11, 0
        /// )" on separate lines. Statuses land in a tinyint column, so each must lie in 0 to 255 or
        /// the insert fails.
        /// </summary>
        public void AddLanguageIdStatuses(IDictionary<int, int> idsWithStatuses)
        {
            // Returning here keeps an empty VALUES list, which is not valid SQL, from being sent.
            if (idsWithStatuses.Count == 0)
            {
                return;
            }
            // Dictionary keys are unique, so the temp table's primary key on Id cannot be violated
            // by this batch.
            var idsAndStatusesTuples = idsWithStatuses.Select(x => $"( {x.Key}, {x.Value} )");
            var joinedIdAndStatus = string.Join($",{Environment.NewLine}", idsAndStatusesTuples);
            string sql = $@"
BEGIN
SET NOCOUNT ON;
BEGIN
    CREATE TABLE #StatusTemp(
    [Id] [int] NOT NULL PRIMARY KEY,
    [LangIdStatus] [tinyint] NOT NULL);
END
INSERT INTO #StatusTemp ( [Id], [LangIdStatus] ) SELECT v.[Id], v.[LangIdStatus] FROM ( VALUES {joinedIdAndStatus} ) v ( [Id], [LangIdStatus] )

UPDATE ii
SET [LangIdStatus] = st.[LangIdStatus]
FROM [dbo].[InventoryItems] ii
JOIN #StatusTemp st
    ON ii.[Id] = st.[Id]
DROP TABLE #StatusTemp;
END
";
            
            // A database error logs the full generated SQL before rethrowing, and the bare throw
            // keeps the original exception and stack.
            try
            {
                var nothing = Qex.ReturnsNothing()
                                 .WithText(sql)
                                 .Execute();
            }
            catch (DbException e)
            {
                Log.Error($"Unable to process LangIdStatus batch UPDATE SQL:{Environment.NewLine}{sql}{Environment.NewLine}Error: {e.ToLogMessage()}");
                throw;
            }
            
        }

        /// <summary>
        /// EXISTS stops at the first matching row; any nonzero IndexStatus counts as indexed, and
        /// the CASE result of 1 becomes true.
        /// </summary>
        public bool CustodianContainsIndexedDocuments(int custodianId)
        {
            bool containsIndexedDocs = Qex.ReturnsScalar<int>()
                                     .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[InventoryItems] 
    WHERE [CustodianId] = @custodianId AND [IndexStatus] <> 0
) THEN 1 ELSE 0 END AS [Exists]
")
                                     .AddIntParameter("@custodianId", custodianId)
                                     .Execute() > 0;
            return containsIndexedDocs;
        }

        /// <summary>
        /// Returns every item sharing a FamilyPid with any input item, with DISTINCT collapsing
        /// repeats when several inputs share a family. Example: inputs 4 and 5 in a family whose
        /// members are 4, 5 and 6 give 4, 5 and 6 once each. An input item is itself returned only
        /// when its FamilyPid is not NULL, since NULL never equals NULL in the join.
        /// </summary>
        public ICollection<int> ExpandFamilies(IEnumerable<int> inventoryIds)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                return new List<int>();
            }

            var expandedInventoryIds = Qex.ReturnsCollection<int>()
                                          .WithText(@"
SELECT DISTINCT([items2].[Id]) 
FROM [dbo].[InventoryItems] [inventory] 
INNER JOIN @Ids [ids] ON [inventory].[Id] = [ids].[Value] 
JOIN [dbo].[InventoryItems] [items2] ON [inventory].[FamilyPid] = [items2].[FamilyPid]
")
                                          .AddIntListParameter("@Ids", inventoryIds)
                                          .Execute();
            return expandedInventoryIds;
        }

        /// <summary>
        /// The total is summed per listed item, not per distinct family, so two inputs from the
        /// same family add that family's size twice.
        /// </summary>
        public long FamilySizeFromInventoryIds(IEnumerable<int> inventoryIds)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                return 0L;
            }

            var totalSize = Qex.ReturnsScalar(r => r.GetInt64("TotalSize", 0L))
                       .WithText(@"
SELECT SUM(ii.[FamilySize]) AS [TotalSize]
FROM [dbo].[InventoryItems] ii
INNER JOIN @inventoryIds ids ON ids.[Value] = ii.[Id]
")
                       .AddIntListParameter("@inventoryIds", inventoryIds)
                       .Execute();

            return totalSize;
        }

        /// <summary>
        /// Logs the incoming ids, then keeps those whose Duplicate flag is 0; ids with no
        /// InventoryItems row are dropped by the join.
        /// </summary>
        public ICollection<int> FilterOutDuplicatesFromList(IEnumerable<int> ids)
        {
            Log.Debug($"InventoryItemRepository.FilterOutDuplicatesFromList().");
            Log.Debug(ids.Any() ? $"ids: {String.Join(", ", ids)}" : "No ids.");

            var uniqueIds = Qex.ReturnsCollection<int>()
                               .WithText(@"
SELECT [Id] FROM [InventoryItems] ii 
INNER JOIN @idList ids ON ids.[Value] = ii.[Id]
WHERE ii.[Duplicate] = 0
")
                        .AddIntListParameter("@idList", ids)
                        .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                        .Execute();
            return uniqueIds;
        }

        /// <summary>
        /// Marks items and their linked tblDoc rows with one new delete id and returns that id, not
        /// the row count; empty input returns 0.
        /// </summary>
        public int FlagDocumentsForDelete(IEnumerable<int> ids)
        {
            // ids is enumerated here before the empty check, and again by Take and Skip on each
            // batch.
            Log.Info($"Flagging {ids.Count():N0} documents for deletion.");

            if (ids.IsNullOrEmpty())
            {
                return 0;
            }

            // The delete id is taken only after the empty check, so an empty call does not request
            // one.
            int deleteId = GetNextDeleteId();
            int numDocs = 0;
            int _rowCount = 0;
            int take = 5000;

            var takenIds = ids.Take(take).ToList();
            while(takenIds.Count > 0)
            {
                // @@ROWCOUNT is captured immediately after the first UPDATE, before the tblDoc
                // UPDATE overwrites it, so numDocs counts InventoryItems rows only; tblDoc rows
                // are matched through EdaId.
                numDocs += Qex.ReturnsScalar<int>()
                          .WithText(@"
DECLARE @NumDocs INT = 0;

UPDATE [dbo].[InventoryItems] 
SET [DeletePending] = @deleteId
WHERE [Id] IN (SELECT [Value] FROM @inventoryIds);
SET @NumDocs = @@ROWCOUNT;

UPDATE TD
SET TD.[DeletePending] = @deleteId
FROM [dbo].[tblDoc] TD
JOIN [dbo].[InventoryItems] II ON II.[Id] = TD.[EdaId]
WHERE II.[Id] IN (SELECT [Value] FROM @inventoryIds);

SELECT @NumDocs;
")
                          .AddIntListParameter("@inventoryIds", takenIds)
                          .AddIntParameter("@deleteId", deleteId)
                          .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                          .Execute();

                _rowCount += takenIds.Count;
                // Skip re-reads the source from the start on each pass, and the loop ends when a
                // Take returns nothing. Example: 12000 ids run as batches of 5000, 5000 and 2000,
                // then an empty list.
                takenIds = ids.Skip(_rowCount).Take(take).ToList();
            }

            Log.Info($"{numDocs:N0} documents were flagged for delete.");
            return deleteId;
        }

        /// <summary>
        /// Applies an existing delete id to tblDoc rows matched on their own Id column, using the
        /// same 5000-id batching; an empty input never enters the loop.
        /// </summary>
        public void FlagIxvaroDocumentsForDelete(IEnumerable<int> ids, int deleteId)
        {
            int totalRowCount = 0;
            int _rowCount = 0;
            int take = 5000;

            var takenIds = ids.Take(take).ToList();
            while (takenIds.Count > 0)
            {
                totalRowCount += Qex.ReturnsNothing()
                                   .WithText(@"
UPDATE [dbo].[tblDoc] 
SET [DeletePending] = @deleteId
WHERE [Id] IN (SELECT [Value] FROM @inventoryIds)
")
                                   .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                                   .AddIntListParameter("@inventoryIds", takenIds)
                                   .AddIntParameter("@deleteId", deleteId)
                                   .Execute();

                _rowCount += takenIds.Count;
                takenIds = ids.Skip(_rowCount).Take(take).ToList();
            }

            Log.Info($"{totalRowCount} IXVARO documents were flagged for delete.");
        }

        /// <summary>
        /// The recursive CTE starts at the item's Pid and follows each row's Pid upward, so the
        /// result is the ancestor chain without the item itself, ordered by Id. Recursion stops
        /// when a Pid matches no row.
        /// </summary>
        public ICollection<InventoryItem> GetAllParentItems(InventoryItem item)
        {
            var parents = Qex.ReturnsCollection(ParseInventoryItem)
                             .WithText(@"
WITH ParentItems AS ( 
    SELECT * FROM [dbo].[InventoryItems] WHERE [Id] = @pid
    UNION ALL 
    SELECT [InventoryItems].* 
    FROM [dbo].[InventoryItems] 
    INNER JOIN ParentItems ON [InventoryItems].[Id] = ParentItems.[Pid] 
) 
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt] FROM ParentItems ii
ORDER BY ii.[Id] 
")
                             .AddIntParameter("@pid", item.Pid)
                             .Execute();
            return parents;
        }

        /// <summary>
        /// Reads these five columns for every inventory item with no filter, so the result grows
        /// with the whole table.
        /// </summary>
        public ICollection<InventoryItemSizeAndCounts> GetAllSizesAndCounts()
        {
            InventoryItemSizeAndCounts ParseInventoryItemSizeAndCounts(DbDataReader r)
            {
                return new InventoryItemSizeAndCounts()
                {
                    InventoryId = r.GetInt32("Id"),
                    FamilyPid = r.GetInt32("FamilyPid"),
                    FamilyCount = r.GetInt32("FamilyCount"),
                    Size = r.GetInt64("Size"),
                    FamilySize = r.GetInt64("FamilySize")
                };
            }

            var sizesAndCounts = Qex.ReturnsCollection(ParseInventoryItemSizeAndCounts)
                                    .WithText(@"
SELECT [Id], [FamilyPid], [FamilyCount], [Size], [FamilySize]
FROM [dbo].[InventoryItems] 
")
                                    .Execute();
            return sizesAndCounts;
        }

        /// <summary>
        /// Top-level items are the rows whose Id equals their own InventoryPid.
        /// </summary>
        public ICollection<InventoryItemTopLevelFileInfo> GetAllTopLevelFileInfo()
        {
            InventoryItemTopLevelFileInfo ParseTopLevelInventoryItemFileInfo(DbDataReader r)
            {
                return new InventoryItemTopLevelFileInfo()
                {
                    InventoryPid = r.GetInt32("InventoryPid"),
                    DirectoryId = r.GetInt32("DirectoryId"),
                    Filename = r.GetString("Filename")
                };
            }

            var topLevelFileInfo = Qex.ReturnsCollection(ParseTopLevelInventoryItemFileInfo)
                                    .WithText(@"
SELECT [InventoryPid], [DirectoryId], [Filename]
FROM [dbo].[InventoryItems]
WHERE [Id] = [InventoryPid]
")
                                    .Execute();
            return topLevelFileInfo;
        }

        /// <summary>
        /// Selects top-level (Lvl 0) items whose file category is an archive or forensic image
        /// category, plus any item whose Originator is one of those categories. Both category lists
        /// are joined into the SQL text; for example {2, 9} becomes "IN (2,9)".
        /// </summary>
        public ICollection<InventoryItemExportFileInfo> GetArchiveExportables(IEnumerable<int> archiveCategories, IEnumerable<int> forensicImageCategories)
        {
            InventoryItemExportFileInfo ParseInventoryItemExportFileInfo(DbDataReader r)
            {
                return new InventoryItemExportFileInfo()
                {
                    Id = r.GetInt32("Id"),
                    Pid = r.GetInt32("Pid"),
                    FamilyPid = r.GetInt32("FamilyPid"),
                    InventoryPid = r.GetInt32("InventoryPid"),
                    FileCategory = r.GetInt32("FileCat"),
                    HasChildren = r.GetBoolean("HasChildren")
                };
            }
            string archiveCategorizer = string.Join(",", archiveCategories.Select(x => x.ToString()));
            string forensicImageCategorizer = string.Join(",", forensicImageCategories.Select(x => x.ToString()));

            var sql = $@"
SELECT [Id], [Pid], [FamilyPid], [InventoryPid], [FileCat], [HasChildren]
FROM [dbo].[InventoryItems]
WHERE ([Lvl] = 0 AND [FileCat] IN ({archiveCategorizer}))
    OR ([Originator] IN ({archiveCategorizer}))
    OR ([Lvl] = 0 AND [FileCat] IN ({forensicImageCategorizer}))
    OR ([Originator] IN ({forensicImageCategorizer}))
";
            var exportables = Qex.ReturnsCollection(ParseInventoryItemExportFileInfo)
                                 .WithText(sql)
                                 .Execute();
            return exportables;
        }
    }
}
