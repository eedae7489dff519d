/*
 * Reads and updates rows of the InventoryItems table, and a few related tables, through the fluent
 * Qex builder. Each method builds SQL text, binds parameters (single ints, int lists or GUID
 * lists), maps rows with a local parser or the shared ParseInventoryItem, and executes. Most
 * methods that take a collection return an empty list up front when IsNullOrEmpty holds, so no
 * query runs. GetNextDeleteId maintains a counter in CaseProperties, and
 * IxvaroIdsFromPendingDelete reads tblDoc rows by a delete id. GetParentLookupForInventoryIds
 * combines a SQL lookup with an in-memory walk over container parents supplied by the caller.
 */
namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    using EdaData;
    using EdaData.Inventory;
    using VELMELIA.GenUtils.Extensions;
    using VELMELIA.GenUtils.Sql;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;

    internal sealed partial class InventoryItemRepository : IInventoryItemRepository
    {

        /// <summary>
        /// Returns the Id and FamilyPid of every inventory item whose FileCat is one of the given
        /// categories, with no ordering.
        /// </summary>
        public ICollection<InventoryItemWithParent> GetItemsWithFileCategories(IEnumerable<int> fileCategories)
        {
            // The guard also keeps the query valid: an empty list would produce "IN ()", which SQL
            // Server rejects.
            if (fileCategories.IsNullOrEmpty())
            {
                return new List<InventoryItemWithParent>();
            }
            // The categories are inlined as literal text instead of bound as a parameter; since
            // they are ints, the text holds only numbers and commas, e.g. [3, 7] becomes "3,7" and
            // the filter reads IN (3,7).
            var fileCategoryString = string.Join(",", fileCategories.Select(x => x.ToString()));

            // Pairs each item id with its family parent id; both columns are read without a
            // fallback value.
            InventoryItemWithParent ParseInventoryItemWithParent(DbDataReader r) => new InventoryItemWithParent
            {
                InventoryId = r.GetInt32("Id"),
                FamilyParentId = r.GetInt32("FamilyPid")
            };

            // The raw string starts with an empty line, so the SQL text begins with a newline; the
            // same pattern recurs in the other multi-line queries.
            var sql = $"""
                
                SELECT [Id], [FamilyPid]
                FROM [dbo].[InventoryItems]
                WHERE [FileCat] IN ({fileCategoryString})
                """;

            return Qex
                .ReturnsCollection(ParseInventoryItemWithParent)
                .WithText(sql)
                .Execute();
        }

        /// <summary>
        /// Returns full rows for every item whose InventoryPid matches, ordered by Lvl and then
        /// Filename, so items at shallower levels come first and ties are alphabetical.
        /// </summary>
        public ICollection<InventoryItem> GetItemsWithInventoryPid(int inventoryPid)
        {
            // The column list is the same one used by GetTopLevelItemsInDirectoryOfFileTypes; both
            // map rows with ParseInventoryItem.
            return Qex
                .ReturnsCollection(ParseInventoryItem)
                .WithText($$"""
                    
                    SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
                    ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
                    ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
                    ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
                    ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
                    ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
                    FROM [dbo].[InventoryItems] ii
                    WHERE [InventoryPid] = @inventoryPid 
                    ORDER BY [Lvl], [Filename]
                    """)
                .AddIntParameter("@inventoryPid", inventoryPid)
                .Execute();
        }

        /// <summary>
        /// Latest DateFilterUpperBound across all items. MAX yields NULL when the table is empty or
        /// every bound is NULL, and the nullable return type can carry that.
        /// </summary>
        public DateTime? GetMaxDateFilterUpperBound()
        {
            return Qex.ReturnsScalar<DateTime?>()
                .WithText("SELECT MAX([DateFilterUpperBound]) FROM [dbo].[InventoryItems]")
                .Execute();
        }

        /// <summary>
        /// Earliest DateFilterLowerBound across all items; as with the maximum, the aggregate is
        /// NULL when no bound is present.
        /// </summary>
        public DateTime? GetMinDateFilterLowerBound()
        {
            return Qex.ReturnsScalar<DateTime?>()
                .WithText("SELECT MIN([DateFilterLowerBound]) FROM [dbo].[InventoryItems]")
                .Execute();
        }

        /// <summary>
        /// Fetches the fields used for near-duplicate information for the requested ids. The inner
        /// join drops any id with no matching InventoryItems row.
        /// </summary>
        public ICollection<InventoryItemNearDupInfo> GetNearDupInfo(IEnumerable<int> inventoryIds)
        {
            // Only the two date bounds are read as nullable. The FileType column is stored in
            // FileTypeId.
            InventoryItemNearDupInfo ParseInventoryItemNearDupInfo(DbDataReader r) => new InventoryItemNearDupInfo
            {
                Id = r.GetInt32("Id"),
                Filename = r.GetString("Filename"),
                CustodianId = r.GetInt32("CustodianId"),
                DateFilterLowerBound = r.GetDateTimeNullable("DateFilterLowerBound"),
                DateFilterUpperBound = r.GetDateTimeNullable("DateFilterUpperBound"),
                FileTypeId = r.GetInt32("FileType"),
            };

            // The parser is declared before this check, but no query runs for empty input.
            if (inventoryIds.IsNullOrEmpty())
            {
                return new List<InventoryItemNearDupInfo>();
            }
            // The ids are sent as a list parameter whose rows expose a Value column, which the
            // join matches against Id.
            return Qex
                .ReturnsCollection(ParseInventoryItemNearDupInfo)
                .WithText(
                    """
                    
                    SELECT ii.[Id], ii.[Filename], ii.[CustodianId], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[FileType]
                    FROM [dbo].[InventoryItems] ii
                    INNER JOIN @inventoryIds ids on ids.[Value] = ii.[Id]
                    """)
                .AddIntListParameter("@inventoryIds", inventoryIds)
                .Execute();
        }

        /// <summary>
        /// Increments the DocumentDeleteLastId counter that CaseProperties stores as text, and
        /// returns the new value from the same UPDATE through its OUTPUT clause.
        /// </summary>
        public int GetNextDeleteId()
        {
            // Worked cases: a stored '41' becomes '42' and 42 is returned. Text that does not
            // parse as a number is treated as 0, so 1 is stored. If the incremented value no
            // longer fits in an INT, TRY_CONVERT gives NULL and the counter resets to 1.
            return Qex
                .ReturnsScalar<int>()
                .WithText($$"""
                
                    UPDATE [dbo].[CaseProperties]
                    SET [Value] = CONVERT(VARCHAR(100), ISNULL(TRY_CONVERT(INT, ISNULL(TRY_CONVERT(BIGINT, CONVERT(NVARCHAR(100), [Value])), 0) + 1), 1))
                    OUTPUT ISNULL(TRY_CONVERT(INT, CONVERT(NVARCHAR(100), INSERTED.[Value])), 1)
                    WHERE [Name] = 'DocumentDeleteLastId'
                    """)
                .Execute();
        }

        /// <summary>
        /// Gets the Parent Guid and all Container Guid (for namespace purposes) for the inventory item
        /// It does a 1 or 2 step process to achieve this information.
        ///
        /// 1- The goal of this step is to look at the pid column, find the parent guid and then
        /// see if that parent has a container parent, if it does travel to that parent and repeat until there is no container parent
        ///
        /// 2- If the exportId is set to a valid export ID push a second SQL command that looks up the Dup Parent Number
        /// This only happens for inline dedup.
        ///
        /// </summary>
        /// <param name="inventoryIds">Inventory IDs to look up</param>
        /// <param name="containerParentLookup">The dictionary of all container parents used to find parent</param>
        /// <param name="exportId">If not zero will be used to discover Dup Parent number</param>
        /// <returns>Dictionary of GUIDs for parent, and containers, also a dup parent number</returns>
        public IDictionary<int, Tuple<Guid, Guid, Guid, string>> GetParentLookupForInventoryIds(IEnumerable<int> inventoryIds, IDictionary<int, Tuple<int, Guid>> containerParentLookup, int exportId)
        {
            // Used when exportId is non-zero. The CTE gathers each requested item's Pid and the
            // GUIDs of its Pid, InventoryPid and FamilyPid rows, plus the family hash. Left joins
            // turn a missing relation into NULL instead of dropping the item. The outer query then
            // finds the item with the same non-empty hash whose DedupStatus marks it as the
            // primary duplicate, and reads that item's ExportNumber in the given export as
            // DupParentNumber.
            var sql =
                $"""
                
                ;WITH GuidData AS
                (
                SELECT ii.[Id], ii.[Pid] as 'ParentId', pii.[GUID] as 'ParentGuid', invpii.[GUID] as 'InvGuid', fampii.[GUID] as 'FamilyGuid', fampii.[Hash] as FamilyHash
                FROM [dbo].[InventoryItems] ii
                   INNER JOIN @Ids [ids] ON ii.[Id] = [ids].[Value]
                   LEFT OUTER JOIN [dbo].[InventoryItems] pii ON ii.[Pid] = pii.[Id]
                   LEFT OUTER JOIN [dbo].[InventoryItems] invpii ON ii.[InventoryPid] = invpii.[Id]
                   LEFT OUTER JOIN [dbo].[InventoryItems] fampii ON ii.[FamilyPid] = fampii.[Id]
                )
                SELECT gd.[Id], [ParentId], [ParentGuid], [InvGuid], [FamilyGuid], ei.[ExportNumber] as 'DupParentNumber'
                FROM GuidData gd
                LEFT OUTER JOIN [dbo].[InventoryItems] dupii on dupii.[Hash] <> '' AND dupii.[Hash] = gd.[FamilyHash] AND [DedupStatus] = {(int)FileDedupStatus.ExportableItemIsPrimaryDuplicate}
                LEFT OUTER JOIN [dbo].[ExportItems] ei on ei.[ExportID] = @ExportId AND ei.[InventoryItemID] = dupii.[Id]
                """;
            // With exportId 0 the duplicate lookup is skipped and DupParentNumber is the empty
            // string. @ExportId is still bound below, but this text does not reference it.
            var secondSql = exportId == 0
                ? """
                
                SELECT ii.[Id], ii.[Pid] as 'ParentId', pii.[GUID] as 'ParentGuid', invpii.[GUID] as 'InvGuid', fampii.[GUID] as 'FamilyGuid', '' as 'DupParentNumber'
                FROM [dbo].[InventoryItems] ii
                   INNER JOIN @Ids [ids] ON ii.[Id] = [ids].[Value]
                   LEFT OUTER JOIN [dbo].[InventoryItems] pii ON ii.[Pid] = pii.[Id]
                   LEFT OUTER JOIN [dbo].[InventoryItems] invpii ON ii.[InventoryPid] = invpii.[Id]
                   LEFT OUTER JOIN [dbo].[InventoryItems] fampii ON ii.[FamilyPid] = fampii.[Id]
                """
                : sql;
            // The mapper runs once per result row. ToDictionary then keys each result by item id,
            // so the caller must pass distinct ids, because a repeated key throws.
            return Qex
                .ReturnsCollection(r =>
                {
                    var inventoryId = r.GetInt32("Id");
                    // The overloads with a second argument supply 0 or Guid.Empty in place of a
                    // NULL column, so an item with no parent starts the walk at parent id 0.
                    var parentId = r.GetInt32("ParentId", 0);
                    var parentGuid = r.GetGuid("ParentGuid", Guid.Empty);
                    var inventoryGuid = r.GetGuid("InvGuid", Guid.Empty);
                    var familyGuid = r.GetGuid("FamilyGuid", Guid.Empty);
                    // ExportNumber is read as a string, and the duplicate parent number is kept in
                    // that form.
                    var dupGuid = r.GetString("DupParentNumber", string.Empty);

                    // Climbs through container parents: each step takes the container's GUID
                    // (Item2) as the parent GUID and moves on to its own parent id (Item1).
                    // Example: Pid 10 with lookup {10:(5,G10), 5:(0,G5)} yields G10, then G5, then
                    // stops at id 0, so the parent GUID becomes G5. If Pid is not a key in the
                    // lookup, the SQL ParentGuid is kept.
                    while (containerParentLookup.ContainsKey(parentId))
                    {
                        parentGuid = containerParentLookup[parentId].Item2;
                        var next = parentId;
                        parentId = containerParentLookup[parentId].Item1;

                        // Stops when a container names itself as its parent, or when the top (id
                        // 0) is reached, even if 0 is a key in the lookup.
                        if (parentId == next || parentId == 0)
                        {
                            break;
                        }
                    }

                    // The second tuple element holds the GUID of the item's InventoryPid row, not
                    // the item's own GUID.
                    return (inventoryId, parentGuid, inventoryGuid, familyGuid, dupGuid);
                })
                .WithText(secondSql)
                .AddIntListParameter("@Ids", inventoryIds)
                .AddIntParameter("@ExportId", exportId)
                .Execute()
                .ToDictionary(k => k.inventoryId, v => new Tuple<Guid, Guid, Guid, string>(v.parentGuid, v.inventoryGuid, v.familyGuid, v.dupGuid));
        }

        /// <summary>
        /// Reads the InventoryPid, DirectoryId and Filename of a single item by id.
        /// </summary>
        public InventoryItemTopLevelFileInfo GetTopLevelFileInfo(int inventoryId)
        {
            InventoryItemTopLevelFileInfo ParseTopLevelInventoryItemFileInfo(DbDataReader r) => new InventoryItemTopLevelFileInfo
            {
                InventoryPid = r.GetInt32("InventoryPid"),
                DirectoryId = r.GetInt32("DirectoryId"),
                Filename = r.GetString("Filename"),
            };

            // ReturnsScalar with a row parser maps a single row into the result object instead of
            // a collection.
            return Qex
                .ReturnsScalar(ParseTopLevelInventoryItemFileInfo)
                .WithText(
                    """
                    
                    SELECT [InventoryPid], [DirectoryId], [Filename]
                    FROM [dbo].[InventoryItems]
                    WHERE [Id] = @inventoryId
                    """)
                .AddIntParameter("@inventoryId", inventoryId)
                .Execute();
        }

        /// <summary>
        /// Returns full rows for top-level items in one directory whose FileType is in the given
        /// list. An item counts as top-level when it is its own inventory parent (Id =
        /// InventoryPid).
        /// </summary>
        public ICollection<InventoryItem> GetTopLevelItemsInDirectoryOfFileTypes(int directoryId, IEnumerable<int> fileTypes)
        {
            // With no file types, the query's IN subquery could match nothing anyway, so the
            // method returns early without touching the database.
            if (fileTypes.IsNullOrEmpty())
            {
                return new List<InventoryItem>();
            }
            return Qex
                .ReturnsCollection(ParseInventoryItem)
                .WithText(
                    """
                    
                    SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
                    ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
                    ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
                    ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
                    ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
                    ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
                    FROM [dbo].[InventoryItems] ii
                    WHERE [DirectoryId] = @directoryId
                        AND [Id] = [InventoryPid]
                        AND [FileType] IN (SELECT [Value] FROM @fileTypes)
                    """)
                .AddIntParameter("@directoryId", directoryId)
                .AddIntListParameter("@fileTypes", fileTypes)
                .Execute();
        }

        /// <summary>
        /// Counts items that are not NIST-flagged (Nist = 0) and have a positive CustomFileHash.
        /// </summary>
        public int GetTotalCustomFileHashItems()
        {
            // NOLOCK reads without taking shared locks, so the count can include uncommitted
            // changes in exchange for not waiting on writers.
            return Qex.ReturnsScalar<int>()
                .WithText("SELECT COUNT(*) FROM [dbo].[InventoryItems] WITH (NOLOCK) WHERE [Nist]=0 AND [CustomFileHash] > 0")
                .Execute();
        }

        /// <summary>
        /// Returns the given ids ordered by the chosen mode. Each query selects from the id list
        /// and left-joins the tables, so ids with no InventoryItems row are still returned, with
        /// NULL sort keys.
        /// </summary>
        public ICollection<InventoryItemIdGroupItemObject> GroupAndSortInventoryItemIds(IEnumerable<int> inventoryItemIds,
            InventoryItemIdGroupSort inventoryItemIdGroupSort, BatchSortDirection batchSortDirection)
        {
            // GroupId and GroupName are read with fallbacks of 0 and null. Of the five queries,
            // only the custodian query selects these columns.
            InventoryItemIdGroupItemObject ParseInventoryItemIdGroupItemObject(DbDataReader r) => new InventoryItemIdGroupItemObject
            {
                InventoryItemId = r.GetInt32("InventoryItemId"),
                GroupId = r.GetInt32("GroupId", 0),
                GroupName = r.GetString("GroupName", null)
            };

            // The unknown-mode exception below is only reached for non-empty input, because empty
            // input returns here first.
            if (inventoryItemIds.IsNullOrEmpty())
            {
                return new List<InventoryItemIdGroupItemObject>();
            }

            // Custodian mode orders by custodian, then by email Sent date, falling back to the
            // document's DocCreated and finally to a far-future constant. Undated items therefore
            // sort last when ascending and first when descending. The direction keyword comes from
            // GetBatchSortString; random mode uses RAND(CHECKSUM(NEWID())) because NEWID is
            // evaluated per row, whereas RAND() alone yields one value per query. For
            // review-priority mode, SQL Server places NULL ReviewPriorityId values first in
            // ascending order.
            var sqlCommandBase = inventoryItemIdGroupSort switch
            {
                InventoryItemIdGroupSort.SortByCustodian =>
                    $"""
                    
                    SELECT 
                        IdList.[Value] AS InventoryItemId
                        ,Custodians.Id AS GroupId
                        ,Custodians.Name AS GroupName
                    FROM @IdList IdList
                    LEFT JOIN dbo.InventoryItems ON InventoryItems.Id = IdList.[Value]
                    LEFT JOIN dbo.Custodians ON InventoryItems.CustodianId = Custodians.Id
                    LEFT JOIN dbo.Emails ON InventoryItems.Id = Emails.InventoryId
                    LEFT JOIN dbo.EDocuments ON InventoryItems.Id = EDocuments.InventoryId
                    ORDER BY Custodians.Id ASC, 
                    COALESCE(Emails.Sent, EDocuments.DocCreated, CAST('12/31/9999 23:59:59.998' as datetime)) {GetBatchSortString(batchSortDirection)}
                    """,
                InventoryItemIdGroupSort.SortById =>
                    """
                    
                    SELECT 
                        IdList.[Value] AS InventoryItemId
                    FROM @IdList IdList 
                    LEFT JOIN dbo.InventoryItems ON InventoryItems.Id = IdList.[Value]
                    ORDER BY InventoryItems.Id ASC
                    """,

                InventoryItemIdGroupSort.SortByRandom =>
                    """
                    
                    SELECT 
                        IdList.[Value] AS InventoryItemId
                    FROM @IdList IdList
                    LEFT JOIN dbo.InventoryItems ON InventoryItems.Id = IdList.[Value]
                    ORDER BY RAND(CHECKSUM(NEWID())) ASC
                    """,
                InventoryItemIdGroupSort.SortByReviewPriority =>
                    """
                    
                    SELECT 
                        IdList.[Value] AS InventoryItemId
                    FROM @IdList IdList
                    LEFT JOIN dbo.InventoryItems ON InventoryItems.Id = IdList.[Value]
                    ORDER BY ReviewPriorityId ASC
                    """,
                InventoryItemIdGroupSort.SortByDateSent =>
                    $"""
                    
                    SELECT 
                        IdList.[Value] AS InventoryItemId
                    FROM @IdList IdList
                    LEFT JOIN dbo.InventoryItems ON InventoryItems.Id = IdList.[Value]
                    LEFT JOIN dbo.Emails ON InventoryItems.Id = Emails.InventoryId
                    LEFT JOIN dbo.EDocuments ON InventoryItems.Id = EDocuments.InventoryId
                    ORDER BY COALESCE(Emails.Sent, EDocuments.DocCreated, CAST('12/31/9999 23:59:59.998' as datetime)) {GetBatchSortString(batchSortDirection)}
                    """,
                _ => throw new ArgumentOutOfRangeException(nameof(inventoryItemIdGroupSort), inventoryItemIdGroupSort, null)
            };

            // All modes bind the ids under @IdList.
            return Qex
                .ReturnsCollection(ParseInventoryItemIdGroupItemObject)
                .WithText(sqlCommandBase)
                .AddIntListParameter("@IdList", inventoryItemIds)
                .Execute();
        }

        /// <summary>
        /// Maps GUIDs to inventory ids. GUIDs with no matching row are dropped, and with no ORDER
        /// BY the result order is not defined.
        /// </summary>
        public ICollection<int> InventoryIdsFromGuids(IEnumerable<Guid> guids)
        {
            if (guids.IsNullOrEmpty())
            {
                return new List<int>();
            }

            // The GUID list parameter exposes an InputGuid column, which the join compares with
            // GUID.
            return Qex.ReturnsCollection<int>()
                .WithText(
                    """
                    
                    SELECT II.[Id] 
                    FROM [dbo].[InventoryItems] II 
                    INNER JOIN @Guids [guids] 
                        ON II.[GUID] = [guids].[InputGuid] 
                    """)
                .AddGuidListParameter("@Guids", guids)
                .Execute();
        }

        /// <summary>
        /// Checks only the item's direct container (ContainerId), not containers further up, and
        /// compares its FileType with the type id the caller passes.
        /// </summary>
        public bool IsItemContainedInLotusNotesMailstore(int itemId, int lotusNotesFileType)
        {
            // "TOP 1 1" returns a single 1 when a match exists, and no row otherwise.
            int count = Qex.ReturnsScalar(reader => reader.GetInt32(0, 0))
                .WithText("""
                    
                    SELECT TOP 1 1 
                    FROM [dbo].[InventoryItems] a
                    JOIN [InventoryItems] b ON a.[ContainerId] = b.[Id]
                    WHERE a.[Id] = @itemId AND b.[FileType] = @fileType
                    """)
                .AddIntParameter("@itemId", itemId)
                .AddIntParameter("@fileType", lotusNotesFileType)
                .Execute();

            // Any positive value means the item's direct container has the given file type.
            return count > 0;
        }

        /// <summary>
        /// True when at least one item has a ReviewPriorityId above 0. COUNT of the column also
        /// skips NULLs.
        /// </summary>
        public bool IsReviewPrioritySet()
        {
            int count = Qex
                .ReturnsScalar<int>()
                .WithText(
                    """
                    
                    SELECT COUNT([ReviewPriorityId]) 
                    FROM [dbo].[InventoryItems] 
                    WHERE [ReviewPriorityId] > 0
                    """)
                .Execute();

            return count > 0;
        }

        /// <summary>
        /// Returns the ids of tblDoc rows whose DeletePending equals the given delete id, with no
        /// defined order.
        /// </summary>
        public ICollection<int> IxvaroIdsFromPendingDelete(int deleteId)
        {
            int toDeleteId = deleteId;
            return Qex.ReturnsCollection<int>()
                .WithText(
                    """
                    
                    SELECT [Id]
                    FROM [dbo].[tblDoc]
                    WHERE [DeletePending] = @DeleteId
                    """)
                .AddIntParameter("@DeleteId", toDeleteId)
                .Execute();
        }

        /// <summary>
        /// Sets AnalysisFailed and clears Analyzed for one item; an id with no matching row leaves
        /// the table unchanged.
        /// </summary>
        public void MarkItemAsFailed(int inventoryId)
        {
            Qex.ReturnsNothing()
                .WithText("UPDATE InventoryItems SET AnalysisFailed=1, Analyzed=0 WHERE Id = @InventoryId")
                .AddIntParameter("@InventoryId", inventoryId)
                .Execute();
        }
    }
}
