using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Data logic refactored to an internal non-public repo-oriented class.
    /// </summary>
    internal sealed partial class InventoryItemRepository
        : IInventoryItemRepository
    {
        /// <summary>
        /// Returns a list of family & attachment items given the family pid value.
        /// </summary>
        /// <param name="familyPid">[InventoryItems].[InventoryPid] value for the family group to retrieve.</param>
        /// <returns>List of inventory items for each member of the family/attachment group.</returns>
        public ICollection<InventoryItem> GetAttachmentFamilyUsingFamilyPid(int familyPid)
        {
            return Qex.ReturnsCollection(ParseInventoryItem)
                .WithText(@"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[InventoryItems] ii
WHERE [FamilyPid] = @familyPid 
ORDER BY [Lvl], [Filename]
")
                .AddIntParameter("@familyPid", familyPid)
                .Execute();
        }

        /// <summary>
        /// Given an inventory id retrieves a list of relevant dir paths to the cached content and file that exist
        /// in the cache dir for this inventory item's case.
        /// </summary>
        /// <param name="inventoryId">Inventory ID of the item.</param>
        /// <returns>List of file paths.</returns>
        public ICollection<string> GetCachedFilesForDocument(int inventoryId)
        {
            // UNION ALL keeps duplicate paths if a mail store cache path and a content path are
            // the same. The same applies to the pending-delete variant below.
            return Qex.ReturnsCollection<string>()
                .AddIntParameter("@InventoryId", inventoryId)
                .WithText(@"
SELECT ms.[CachePath] AS [FilePath]
FROM [dbo].[MailStores] ms
JOIN [dbo].[InventoryItems] ii on ms.[InventoryId] = ii.[Id]
WHERE ii.[Id] = @InventoryId 
  AND ms.[IsCached] = 1
UNION ALL
SELECT c.[Content] AS [FilePath]
FROM [dbo].[ContentItems] c
JOIN [dbo].[InventoryItems] ii on c.[InventoryId] = ii.[Id]
WHERE ii.[Id] = @InventoryId 
  AND c.[FileStorage] = 1
")
                .Execute();
        }

        /// <summary>
        /// Given an delete id retrieves a list of relevent dir paths to the cached content and file that exist
        /// in the cache dir for this delete items' case.
        /// </summary>
        /// <param name="deleteId">Delete ID of the items to remove.</param>
        /// <returns>List of file paths.</returns>
        public ICollection<string> GetCachedFilesForPendingDelete(int deleteId)
        {
            return Qex.ReturnsCollection<string>()
                .WithText(@"
SELECT ms.[CachePath] AS [FilePath]
FROM [dbo].[MailStores] ms
JOIN [dbo].[InventoryItems] ii on ms.[InventoryId] = ii.[Id]
WHERE ii.[DeletePending] = @DeleteId 
  AND ms.[IsCached] = 1
UNION ALL
SELECT c.[Content] AS [FilePath]
FROM [dbo].[ContentItems] c
JOIN [dbo].[InventoryItems] ii on c.[InventoryId] = ii.[Id]
WHERE ii.[DeletePending] = @DeleteId 
  AND c.[FileStorage] = 1
")
                .AddIntParameter("@DeleteId", deleteId)
                .Execute();
        }

        /// <summary>
        /// Returns a lookup containing the inventory IDs and the container inventory ID (pst/zip/etc members).
        /// The key is the container INVENTORY ID; Item1 of the tuple contains the inventory ID and Item2 the GUID
        /// of the container parent (pst within a parent pst, attachment email to its parent email).
        /// </summary>
        public IDictionary<int, Tuple<int, Guid>> GetContainerParentLookup()
        {
            // ToDictionary throws on a duplicate key, so this relies on each item having at most
            // one MailStores row. Items with no parent still appear, with ParentId 0 and
            // Guid.Empty because of the LEFT OUTER JOIN.
            return Qex.ReturnsCollection(ParseContainerInfo)
                .WithText(@"
SELECT II.[Id], PII.[Id] as 'ParentId', PII.[GUID] as 'ParentGUID'
FROM [dbo].[InventoryItems] II
   JOIN [dbo].[MailStores] MS ON II.[Id] = MS.[InventoryId]
   LEFT OUTER JOIN [dbo].[InventoryItems] PII ON PII.[Id] = II.[Pid]
")
                .Execute()
                .ToDictionary(k => k.Item1, v => new Tuple<int, Guid>(v.Item2, v.Item3));

            (int, int, Guid) ParseContainerInfo(
                DbDataReader r)
            {
                var idCol = r.GetInt32("Id");
                // Both parent columns are null when Pid matches no row, which is why defaults are
                // supplied here.
                var idVal = r.GetInt32("ParentId", 0);
                var guidVal = r.GetGuid("ParentGUID", Guid.Empty);
                return (idCol, idVal, guidVal);
            }
        }

        /// <summary>
        /// Counts of the number of items flagged to be removed from the database.  This method is used
        /// on deletion of a case.
        /// </summary>
        /// <param name="deleteId">The id of the delete.</param>
        public int GetCountOfDocumentsMarkedForDelete(int deleteId)
        {
            // NOLOCK allows dirty reads, so the count may include rows from transactions that are
            // still uncommitted. The long timeout is there because large deletes are scanned here.
            return Qex.ReturnsScalar<int>()
                .WithText("SELECT COUNT(*) FROM [dbo].[InventoryItems] WITH (NOLOCK) WHERE [DeletePending] = @DeleteId")
                .AddIntParameter("@DeleteId", deleteId)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .Execute();
        }

        /// <summary>
        /// Returns a count of the inventory items with the duplicate flag set.
        /// </summary>
        public int GetCountOfDuplicateItems()
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT COUNT([Id])
FROM [dbo].[InventoryItems]
WHERE [Duplicate] = 1
")
                .Execute();
        }

        /// <summary>
        /// Returns a count of the number of parent items that are a duplicate of another item.
        /// </summary>
        public int GetCountOfDuplicateParentItems()
        {
            // This counts the non-duplicate originals whose hash is shared by at least one flagged
            // duplicate. Hashes that are null or empty are excluded, so unhashed items are never
            // paired.
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT COUNT(ii.[Id])
FROM [dbo].[InventoryItems] AS ii
INNER JOIN (
    SELECT DISTINCT ii2.[Hash]
    FROM [dbo].[InventoryItems] AS ii2
    WHERE (ii2.[Duplicate] = 1) AND (LEN(ii2.[Hash]) > 0)
    ) AS h ON ii.[Hash] = h.[Hash]
WHERE ii.[Duplicate] = 0
")
                .Execute();
        }

        /// <summary>
        /// Returns a count of all of the gathered inventory items for cases in this database.
        /// </summary>
        public int GetCountOfInventoryItems()
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"SELECT COUNT(*) FROM [dbo].[InventoryItems]")
                .Execute();
        }

        /// <summary>
        /// Returns a count of inventory items with the given indexstorage id.
        /// </summary>
        /// <param name="indexStorageId">Id of the index storage.</param>
        public int GetCountOfItemsByIndexStorage(int indexStorageId)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT COUNT(*)
FROM [dbo].[InventoryItems]
WHERE [IndexStorageId] = @indexStorageId
")
                .AddIntParameter("@indexStorageId", indexStorageId)
                .Execute();
        }

        /// <summary>
        /// Returns a count of the metadata items belonging to this case with a state of Exportable, and
        /// is set to the inventoryItemFilterState given to this method.
        /// </summary>
        /// <param name="inventoryItemFilterState">The state to search for.</param>
        /// <param name="includeEntireFamily">Set to true to have his method count the entire family groups; otherwise
        /// the count is for only those families that have the parent filtered per the inventoryItemFilterState
        /// provided.</param>
        /// <returns>Count</returns>
        public int GetCountOfItemsWithFilterState(InventoryItemFilterState inventoryItemFilterState, bool includeEntireFamily)
        {
            string query;
            if (inventoryItemFilterState == InventoryItemFilterState.Indeterminate)
            {
                if (includeEntireFamily)
                {
                    // The self-join counts every family member whose FamilyPid points at an
                    // existing row. Root rows count themselves because for them Id equals
                    // FamilyPid.
                    query = @"
SELECT COUNT(1)
FROM [dbo].[InventoryItems] [i1] 
    JOIN [dbo].[InventoryItems] [ii] ON [i1].[Id] = [ii].[FamilyPid] 
WHERE (ii.IsExportable = 1)
    AND (ii.IsFilteredFamily IS NOT NULL)
";
                }
                else
                {
                    // Only family roots are counted here, which gives one row per family.
                    query = @"
SELECT COUNT(1)
FROM [dbo].[InventoryItems] [ii] 
WHERE (ii.IsExportable = 1)
    AND (ii.Id = ii.FamilyPid)
    AND (ii.IsFilteredFamily IS NOT NULL)
";
                }
            }
            else
            {
                if (includeEntireFamily)
                {
                    query = @"
SELECT COUNT(1)
FROM [dbo].[InventoryItems] [i1] 
    JOIN [dbo].[InventoryItems] [ii] ON [i1].[Id] = [ii].[FamilyPid] 
WHERE (ii.IsExportable = 1)
    AND (ii.IsFilteredFamily = @IsFiltered)
";
                }
                else
                {
                    query = @"
SELECT COUNT(1)
FROM [dbo].[InventoryItems] [ii] 
WHERE (ii.IsExportable = 1)
    AND (ii.Id = ii.FamilyPid)
    AND (ii.IsFilteredFamily = @IsFiltered)
";
                }
            }
            // @IsFiltered is true only for Excluded. The Indeterminate queries ignore it and match
            // any non-null IsFilteredFamily instead.
            return Qex.ReturnsScalar<int>()
                .WithText(query)
                .AddBoolParameter("@IsFiltered", inventoryItemFilterState == InventoryItemFilterState.Excluded)
                .Execute();
        }

        /// <summary>
        /// Generates a list of the inventory item IDs within the case that have a date filter value between the two
        /// provided date values, and should be searchable.
        /// </summary>
        /// <param name="startDate">The start date to include in the range.</param>
        /// <param name="endDate">The end date to include in the range.</param>
        public ICollection<int> GetDateFilteredSearchableItemIds(DateTime startDate, DateTime endDate)
        {
            // An item is returned when its family root (FamilyPid) is filterable and either
            // overlaps the range or has no date bounds at all. This makes whole families pass or
            // fail together. For the overlap test, a root with bounds 2010-01-01..2012-01-01
            // matches a range of 2011-06-01..2013-01-01 because startDate <= upper and endDate >=
            // lower.
            return Qex.ReturnsCollection<int>()
                .WithText(@"
SELECT ii.[Id]
FROM [dbo].[InventoryItems] AS ii
WHERE EXISTS (
    SELECT NULL AS [EMPTY]
    FROM (
        SELECT ii3.[Id]
        FROM (
            SELECT ii1.[Id]
            FROM [dbo].[InventoryItems] AS ii1
            WHERE (((@startDate) <= ii1.[DateFilterLowerBound]) OR ((@startDate) <= ii1.[DateFilterUpperBound])) AND (((@endDate) >= ii1.[DateFilterLowerBound]) OR ((@endDate) >= ii1.[DateFilterUpperBound])) AND (ii1.[IsFilterable] = 1)
            UNION
            SELECT ii2.[Id]
            FROM [dbo].[InventoryItems] AS ii2
            WHERE (ii2.[DateFilterLowerBound] IS NULL) AND (ii2.[DateFilterUpperBound] IS NULL) AND (ii2.[IsFilterable] = 1)
            ) AS ii3
        ) AS ii4
    WHERE ii4.[Id] = ii.[FamilyPid]
    )
")
                .AddDateTimeParameter("@startDate", startDate)
                .AddDateTimeParameter("@endDate", endDate)
                .Execute();
        }

        /// <summary>
        /// Here we will attempt to map old Inventory IDs to the new Inventory IDS after a diff hydration.  We will get an
        /// array of INT values, which will represent the old Inventory IDs.  We will lookup these values and return a 
        /// mapping of the Inventory IDS from the new hydration.
        /// </summary>
        /// <param name="idList">Array of Ids</param>
        /// <returns>Dictionary</returns>
        public IDictionary<int, int> GetDeletedDocMap(IEnumerable<int> idList)
        {
            // Keys are InventoryId from DeletedDocuments, so ToDictionary throws if one
            // InventoryId has more than one row. Ids with no row are simply absent from the map.
            return Qex.ReturnsCollection(r => (r.GetInt32("InventoryId"), r.GetInt32("PrevInventoryId")))
                .WithText(@"
SELECT [InventoryId], [PrevInventoryId]
FROM [dbo].[DeletedDocuments] dd
JOIN @idList ids ON ids.[Value] = dd.InventoryId
")
                .AddIntListParameter("@idList", idList)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .Execute()
                .ToDictionary(k => k.Item1, v => v.Item2);
        }

        /// <summary>
        /// Returns a list of all descendant(s) InventoryIds, given list of documents.
        /// This method will return a distinct list.  Any id within the provided list of
        /// documents will not be returned within the returned list.
        /// </summary>
        /// <param name="inventoryItemIds">List of documents to find decendants for</param>
        public ICollection<int> GetDescendantDocIds(IEnumerable<int> inventoryItemIds)
        {
            Log.Info("Generating list of descendant IDs.");
            // This returns an empty list without querying when the input is null or empty.
            if (inventoryItemIds.IsNullOrEmpty())
            {
                return new List<int>();
            }
            // The recursive CTE is seeded with the given ids and then walks down through Pid.
            // UNION ALL can reach the same child from more than one seed, which is why the outer
            // select uses DISTINCT. The seeds themselves, and any descendant that is also in the
            // input list, are excluded.
            return Qex.ReturnsCollection<int>()
                .WithText(@"
;WITH cte AS 
(
    SELECT a.[Id], a.[Pid]
    FROM [dbo].[InventoryItems] a
    JOIN @IdList ids ON a.[Id] = ids.[Value]
    UNION ALL
    SELECT a.[Id], a.[Pid]
    FROM [dbo].[InventoryItems] a JOIN cte c ON a.[Pid] = c.[Id]
)
SELECT DISTINCT [Id]
FROM cte                         
WHERE NOT EXISTS (SELECT 1 FROM @IdList ids WHERE ids.[Value] = cte.[Id])
")
                    .AddIntListParameter("@IdList", inventoryItemIds)
                    .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                    .Execute();
        }

        /// <summary>
        /// Returns a list of inventory item IDs that are exact duplicates of the InventoryItemID provided by the caller.
        /// </summary>
        /// <param name="inventoryItemID">InventoryItem PK (ID) of item to find duplicates for.</param>
        public ICollection<int> GetDuplicateIds(int inventoryItemID)
        {
            // The subquery gives null when the item is missing or its hash is empty, and since
            // null never equals anything, the result is then empty. The item itself is excluded.
            return Qex.ReturnsCollection<int>()
                .WithText(@"
SELECT ii.[Id]
FROM [dbo].[InventoryItems] ii
WHERE (
        (
            SELECT TOP (1) iii.[Hash]
            FROM [dbo].[InventoryItems] iii
            WHERE (iii.[Id] = @inventoryId) AND (iii.[Hash] <> '')
        ) = ii.[Hash]
    ) 
    AND (ii.[Id] <> @inventoryId)
")
                .AddIntParameter("@inventoryId", inventoryItemID)
                .Execute();
        }

        /// <summary>
        /// For an inventory item specified by the provided InventoryId, returns a struct with
        /// Inventory info relating to dupliate hashing (hash, whether the item is a duplicate, etc).
        /// </summary>
        /// <param name="inventoryId">Inventory id of the item to find data for.</param>
        public InventoryItemDuplicateInfo GetDuplicateInfo(int inventoryId)
        {
            InventoryItemDuplicateInfo ParseInventoryItemDuplicateInfo(
                DbDataReader r)
            {
                return new InventoryItemDuplicateInfo
                {
                    InventoryId = r.GetInt32("Id"),
                    Duplicate = r.GetInt32("Duplicate"),
                    Hash = r.GetString("Hash")
                };
            }
            // The item is looked up by primary key, so at most one row comes back.
            return Qex.ReturnsScalar(ParseInventoryItemDuplicateInfo)
                .WithText(@"
SELECT [Id], [Duplicate], [Hash]
FROM [dbo].[InventoryItems]
WHERE [Id] = @inventoryId
")
                .AddIntParameter("@inventoryId", inventoryId)
                .Execute();
        }

        /// <summary>
        /// Returns a list of inventory item id's that share the same hash as the ones provided
        /// by the caller.  The returned object is a list of InventoryItemExtendedDuplicateInfo
        /// items.
        /// </summary>
        /// <param name="hashes">List of hashes to find the inventory item id's of.</param>
        public ICollection<InventoryItemExtendedDuplicateInfo> GetDuplicatesForHashes(IEnumerable<string> hashes)
        {
            if (hashes.IsNullOrEmpty())
            {
                return new List<InventoryItemExtendedDuplicateInfo>();
            }
            // Each hash is quoted with its single quotes doubled and is written into the IN list
            // as literal text rather than passed as a parameter. A null hash still goes through
            // WrapString after the null-conditional.
            string hashList = string.Join(",", hashes.Select(x => (x?.Replace("'", "''")).WrapString("'")));

            InventoryItemExtendedDuplicateInfo ParseInventoryItemExtendedDuplicateInfo(
                DbDataReader r)
            {
                return new InventoryItemExtendedDuplicateInfo
                {
                    InventoryId = r.GetInt32("Id"),
                    CustodianId = r.GetInt32("CustodianId"),
                    SourceId = r.GetInt32("SourceId"),
                    DirectoryId = r.GetInt32("DirectoryId"),
                    FamilyPid = r.GetInt32("FamilyPid"),
                    Duplicate = r.GetInt32("Duplicate"),
                    Hash = r.GetString("Hash"),
                    Originator = r.GetInt32("Originator"),
                    MailStoreId = r.GetInt32("MailStoreId"),
                    CompositeName = r.GetString("CompositeName")
                };
            }
            // Only family roots (Id = FamilyPid) are matched, so attachments whose hash matches
            // are never returned. An empty IN list cannot reach this point because the early
            // return above handles null or empty input.
            string getDuplicatesForHashesQuery = $@"
SELECT [Id], [CustodianId], [SourceId], [DirectoryId], [FamilyPid], [Duplicate], [Hash], [Originator], [MailStoreId], [CompositeName] 
FROM [dbo].[InventoryItems] ii WITH (NOLOCK)
WHERE ii.[Id] = ii.[FamilyPid]
AND ii.[Hash] IN ({hashList})
";
            return Qex.ReturnsCollection(ParseInventoryItemExtendedDuplicateInfo)
                .WithText(getDuplicatesForHashesQuery)
                .Execute();
        }

        /// <summary>
        /// Returns a collection of EDOCS & their family members: all items whose family parent
        /// or direct parent is the given item's parent.
        /// </summary>
        /// <param name="item">Item to find all family items for.</param>
        public ICollection<InventoryItem> GetEdocForensicImageFamilyItems(InventoryItem item)
        {
            // This matches both members of the parent's family and the parent's direct children.
            // Ordering by Lvl puts shallower items first.
            return Qex.ReturnsCollection(ParseInventoryItem)
                .WithText(@"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[InventoryItems] ii
WHERE [FamilyPid] = @pid OR [Pid] = @pid
ORDER BY [Lvl], [Filename]
")
                .AddIntParameter("@pid", item.Pid)
                .Execute();
        }

        /// <summary>
        /// Returns threading fields for the given items, or an empty list without querying when the
        /// input is null or empty. IsEmail is 1 only when an Emails row exists. A null Subject or
        /// From becomes an empty string.
        /// </summary>
        public ICollection<EmailThreadingInventoryData> GetEmailThreadingInfoForInventoryItems(IEnumerable<int> inventoryIds)
        {
            if (inventoryIds.IsNullOrEmpty())
            {
                return new List<EmailThreadingInventoryData>();
            }

            EmailThreadingInventoryData ParseEmailThreadingInventoryData(
                DbDataReader r)
            {
                return new EmailThreadingInventoryData
                {
                    Id = r.GetInt32("Id"),
                    IsEmail = r.GetBoolean("IsEmail"),
                    Subject = r.GetStringNullable("Subject") ?? string.Empty,
                    Sent = r.GetDateTimeNullable("Sent"),
                    From = r.GetStringNullable("From") ?? string.Empty,
                    Filename = r.GetString("Filename"),
                    DocCreated = r.GetDateTimeNullable("DocCreated"),
                };
            }

            return Qex.ReturnsCollection(ParseEmailThreadingInventoryData)
                .WithText(@"
SELECT ii.[Id], ii.[Filename], ed.[DocCreated], e.[Subject], e.[Sent], e.[From],
   CAST((CASE WHEN (e.[InventoryId] IS NULL) THEN 0 ELSE 1 END) AS BIT) AS [IsEmail]
FROM [dbo].[InventoryItems] ii
JOIN @inventoryIds iis ON ii.[Id] = iis.[Value]
LEFT OUTER JOIN [dbo].[Emails] e ON e.[InventoryId] = ii.[Id]
LEFT OUTER JOIN [dbo].[EDocuments] ed ON ed.[InventoryId] = ii.[Id]
")
                .AddIntListParameter("@inventoryIds", inventoryIds)
                .WithEstimatedNumberReturnedRows(inventoryIds.Count())
                .Execute();
        }

        /// <summary>
        /// Attempts to retrieve a unique FileType [from the inventory items table] value
        /// for a given case [where the item IsFilteredFamily is TRUE].
        /// </summary>
        /// <returns>A distinct list of all of the unique filetype values found in the
        /// inventory item table.</returns>
        public ICollection<int> GetFileTypesForFilteredFamilies()
        {
            // IsFilteredFamily is tested per item here, not per root, so any member carrying the
            // flag contributes its FileType.
            return Qex.ReturnsCollection<int>()
                .WithText(@"
SELECT DISTINCT([FileType])
FROM [dbo].[InventoryItems]
WHERE [IsFilteredFamily] = 1
")
                .Execute();
        }

        /// <summary>
        /// Returns the inventory IDs of all members of the families whose root item is marked as filtered.
        /// </summary>
        /// <returns>A list of inventory IDs for the members of the filtered families.</returns>
        public ICollection<int> GetFilteredFamilyRootIds()
        {
            // Only roots whose own IsFiltered is 1 qualify, and every member that points at such a
            // root is returned, including the root itself.
            return Qex.ReturnsCollection<int>()
                .WithText(@"
SELECT iii.[Id]
FROM [dbo].[InventoryItems] ii
INNER JOIN [dbo].[InventoryItems] iii ON ii.[Id] = iii.[FamilyPid]
WHERE ii.[IsFiltered] = 1
")
                .Execute();
        }
    }
}
