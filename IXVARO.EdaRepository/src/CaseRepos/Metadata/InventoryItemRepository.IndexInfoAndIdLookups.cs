/*
 * Runs read-only lookups on the InventoryItems table, sometimes joined to Sources, ContentItems,
 * Directories or Emails. Each method builds one query through the same Qex chain: pick a result
 * shape (a collection or a scalar, either plain ints or rows mapped by a parser), set the SQL
 * text, optionally set a timeout, bind parameters, then Execute. Methods that take an id or type
 * list return a new empty list without querying when the list is null or empty. Otherwise the list
 * goes in as an int list parameter read through its Value column. The methods share only the row
 * parsers and keep no state, so they can be called in any order.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Contents;
using IXVARO.EdaData.Inventory;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed partial class InventoryItemRepository : IInventoryItemRepository
    {
        /// <summary>
        /// Returns index info for rows whose IsFilteredFamily is exactly 1, so rows holding 0 or
        /// NULL are left out. ParseInventoryItemIndexInfo maps the four selected columns of each
        /// row.
        /// </summary>
        public ICollection<InventoryItemIndexInfo> GetIndexInfoForFilteredFamilies()
        {
            return Qex
                .ReturnsCollection(ParseInventoryItemIndexInfo)
                .WithText(@"
SELECT [Id], [IndexId], [IndexStorageId], [FamilyPid]
FROM [dbo].[InventoryItems] 
WHERE [IsFilteredFamily] = 1
")
                .Execute();
        }

        /// <summary>
        /// Unlike GetIndexInfoForPendingDelete, this has no IndexId filter, so rows in the storage
        /// whose IndexId is zero or negative are still returned.
        /// </summary>
        public ICollection<InventoryItemIndexInfo> GetIndexInfoForIndexStorageId(int indexStorageId)
        {
            return Qex
                .ReturnsCollection(ParseInventoryItemIndexInfo)
                .WithText(@"
SELECT [Id], [IndexId], [IndexStorageId], [FamilyPid]
FROM [dbo].[InventoryItems] 
WHERE [IndexStorageId] = @indexStorageId
")
                .AddIntParameter("@indexStorageId", indexStorageId)
                .Execute();
        }

        /// <summary>
        /// Matches rows whose DeletePending column holds this delete id and whose IndexId is
        /// positive, so items marked for the delete but holding no index id are skipped.
        /// </summary>
        public ICollection<InventoryItemIndexInfo> GetIndexInfoForPendingDelete(int deleteId)
        {
            return Qex
                .ReturnsCollection(ParseInventoryItemIndexInfo)
                .WithText(@"
SELECT [Id], [IndexId], [IndexStorageId], [FamilyPid]
FROM [dbo].[InventoryItems] 
WHERE [DeletePending] = @deleteId
  AND [IndexId] > 0
")
                .AddIntParameter("@deleteId", deleteId)
                .Execute();
        }

        /// <summary>
        /// Returns an empty collection when the custodian has no items.
        /// </summary>
        public ICollection<int> GetInventoryIDsForCustodian(int custodianId)
        {
            return Qex
                .ReturnsCollection<int>()
                .WithText("SELECT [Id] FROM [dbo].[InventoryItems] WHERE [CustodianId] = @custodianId")
                .AddIntParameter("@custodianId", custodianId)
                .Execute();
        }

        /// <summary>
        /// The subquery first finds the sources of the import session, then takes items from any of
        /// them; for example, if session 7 owns sources 3 and 5, items with SourceId 3 or 5 are
        /// returned.
        /// </summary>
        public ICollection<int> GetInventoryIDsForImportSession(int importSessionId)
        {
            return Qex
                .ReturnsCollection<int>()
                .WithText(@"
SELECT [Id] 
FROM [dbo].[InventoryItems] 
WHERE [SourceId] IN (SELECT [Id] FROM [dbo].[Sources] WHERE [ImportSessionId] = @importSessionId)
")
                .AddIntParameter("@importSessionId", importSessionId)
                .Execute();
        }

        public ICollection<int> GetInventoryIdsForIndexIds(int indexStorageId, IEnumerable<int> indexIds)
        {
            // A null or empty list short-circuits here, so no query runs with an empty list
            // parameter.
            if (indexIds.IsNullOrEmpty())
                return new List<int>();

            // The IndexStorageId filter means an equal IndexId held by another storage does not
            // match; duplicate ids in the input repeat the matching row, because the inner join
            // emits one row per list entry.
            return Qex
                .ReturnsCollection<int>()
                .WithText(@"
SELECT ii.[Id]
FROM [dbo].[InventoryItems] ii
INNER JOIN @indexIds ids ON ids.[Value] = ii.[IndexId]
WHERE ii.[IndexStorageId] = @indexStorageId
")
                .AddIntParameter("@indexStorageId", indexStorageId)
                .AddIntListParameter("@indexIds", indexIds)
                .Execute();
        }

        public ICollection<int> GetInventoryIdsWithFilterState(InventoryItemFilterState inventoryItemFilterState, bool includeEntireFamily)
        {
            // Every branch below overwrites this, so the empty value never reaches the query.
            var sqlText = string.Empty;
            if (inventoryItemFilterState == InventoryItemFilterState.Unknown)
            {
                if (includeEntireFamily)
                {
                    sqlText = @"
SELECT [ii].[Id] 
FROM [dbo].[InventoryItems] [i1] 
    JOIN [dbo].[InventoryItems] [ii] ON [i1].[Id] = [ii].[FamilyPid] 
WHERE (ii.IsExportable = 1)
    AND (ii.IsFilteredFamily IS NOT NULL)
";
                }
                else
                {
                    sqlText = @"
SELECT [ii].[Id] 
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
                    sqlText = @"
SELECT [ii].[Id] 
FROM [dbo].[InventoryItems] [i1] 
    JOIN [dbo].[InventoryItems] [ii] ON [i1].[Id] = [ii].[FamilyPid] 
WHERE (ii.IsExportable = 1)
    AND (ii.IsFilteredFamily = @IsFiltered)
";
                }
                else
                {
                    sqlText = @"
SELECT [ii].[Id] 
FROM [dbo].[InventoryItems] [ii] 
WHERE (ii.IsExportable = 1)
    AND (ii.Id = ii.FamilyPid)
    AND (ii.IsFilteredFamily = @IsFiltered)
";
                }
            }

            // The flag is bound in all four cases, although the Unknown texts never reference it.
            // It is true only for Filtered, so any state other than Unknown or Filtered matches
            // IsFilteredFamily = 0.
            return Qex
                .ReturnsCollection<int>()
                .WithText(sqlText)
                .AddBoolParameter("@IsFiltered", inventoryItemFilterState == InventoryItemFilterState.Filtered)
                .Execute();
        }

        /// <summary>
        /// Loads one full row by id through ReturnsScalar and ParseInventoryItem. The column list
        /// is the same as in GetInventoryItemsByIds and must keep matching what the parser reads.
        /// </summary>
        public InventoryItem GetInventoryItem(int inventoryId)
        {
            return Qex
                .ReturnsScalar(ParseInventoryItem)
                .WithText(@"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[InventoryItems] ii WITH(NOLOCK) 
WHERE [Id] = @id
")
                .AddIntParameter("@id", inventoryId)
                .Execute();
        }

        /// <summary>
        /// DISTINCT collapses siblings to one family parent; for example, items 10, 11 and 12 that
        /// all have FamilyPid 10 give just {10}. Ids with no row add nothing.
        /// </summary>
        public ICollection<int> GetInventoryItemParentIds(IEnumerable<int> inventoryItemIds)
        {
            if (inventoryItemIds.IsNullOrEmpty())
                return new List<int>();

            return Qex
                .ReturnsCollection<int>()
                .WithText(@"
SELECT DISTINCT ii.[FamilyPid]
FROM [dbo].[InventoryItems] ii
INNER JOIN @idList ids on ids.[Value] = ii.[Id]
")
                .AddIntListParameter("@idList", inventoryItemIds)
                .Execute();
        }

        /// <summary>
        /// Batch form of GetInventoryItem. It is the only method here that sets a timeout, using
        /// EdaCaseRepository.LongCommandTimeout.
        /// </summary>
        public ICollection<InventoryItem> GetInventoryItemsByIds(IEnumerable<int> inventoryIds)
        {
            if (inventoryIds.IsNullOrEmpty())
                return new List<InventoryItem>();

            return Qex
                .ReturnsCollection(ParseInventoryItem)
                .WithText(@"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[InventoryItems] ii
INNER JOIN @inventoryIds iis ON ii.[Id] = iis.[Value]
")
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .AddIntListParameter("@inventoryIds", inventoryIds)
                .Execute();
        }

        /// <summary>
        /// Returns only family parents (FamilyPid = Id) whose own FileType is listed; a child of a
        /// listed type does not bring in its parent.
        /// </summary>
        public ICollection<int> GetInventoryParentIdsWithFileTypes(IEnumerable<int> fileTypes)
        {
            if (fileTypes.IsNullOrEmpty())
                return new List<int>();

            return Qex
                .ReturnsCollection<int>()
                .WithText(@"
SELECT ii.[Id]
FROM [dbo].[InventoryItems] ii
  INNER JOIN @fileTypeList ft ON ft.[Value] = ii.[FileType]
WHERE ii.[FamilyPid] = ii.[Id]
")
                .AddIntListParameter("@fileTypeList", fileTypes)
                .Execute();
        }

        /// <summary>
        /// A light projection whose inline parser reads just the id, file name and duplicate value
        /// of each listed item.
        /// </summary>
        public ICollection<InventoryItemFile> GetItemFileInfoForIds(IEnumerable<int> inventoryIds)
        {
            if (inventoryIds.IsNullOrEmpty())
                return new List<InventoryItemFile>();

            return Qex
                .ReturnsCollection(r => new InventoryItemFile
                {
                    InventoryId = r.GetInt32("Id"),
                    Filename = r.GetString("Filename"),
                    Duplicate = r.GetInt32("Duplicate")
                })
                .WithText(@"
SELECT ii.[Id], ii.[Filename], ii.[Duplicate]
FROM [dbo].[InventoryItems] ii
INNER JOIN @inventoryIds ids ON ids.[Value] = ii.[Id]
")
                .AddIntListParameter("@inventoryIds", inventoryIds)
                .Execute();
        }

        /// <summary>
        /// Matches on DirectoryId equality only, so items in subdirectories are not included.
        /// </summary>
        public ICollection<int> GetItemIdsinDirectory(int directoryId)
        {
            return Qex
                .ReturnsCollection<int>()
                .WithText(@"
SELECT [Id]
FROM [dbo].[InventoryItems]
WHERE [DirectoryId] = @directoryId 
")
                .AddIntParameter("@directoryId", directoryId)
                .Execute();
        }

        /// <summary>
        /// An empty list returns nothing rather than every top-level item, because the guard runs
        /// before the NOT IN text is built.
        /// </summary>
        public ICollection<int> GetItemIdsNotInFileCategories(IEnumerable<int> fileCategories)
        {
            if (fileCategories.IsNullOrEmpty())
                return new List<int>();

            // The categories are ints formatted with ToString and joined into the SQL text, so no
            // parameter is used; for example, {2, 5} becomes "2,5".
            var fileCategoriesCsv = string.Join(",", fileCategories.Select(x => x.ToString()));
            // Lvl = 0 limits the result to top-level items, and NOT IN also drops rows whose
            // FileCat is NULL, since a comparison with NULL is never true.
            var sqlText = $@"
SELECT [Id]
FROM [dbo].[InventoryItems]
WHERE [Lvl] = 0 AND [FileCat] NOT IN ({fileCategoriesCsv})
";

            return Qex
                .ReturnsCollection<int>()
                .WithText(sqlText)
                .Execute();
        }

        public ICollection<int> GetItemIdsOfItemsInFileTypes(IEnumerable<int> fileTypes)
        {
            if (fileTypes.IsNullOrEmpty())
                return new List<int>();

            // An IN subquery is used here instead of a join, so duplicate file types in the input
            // do not duplicate output ids.
            return Qex
                .ReturnsCollection<int>()
                .WithText(@"
SELECT ii.[Id]
FROM [dbo].[InventoryItems] ii
WHERE ii.[FileType] IN (SELECT [Value] FROM @fileTypes)
")
                .AddIntListParameter("@fileTypes", fileTypes)
                .Execute();
        }

        public ICollection<int> GetItemIdsWithInventoryPid(int inventoryPid)
        {
            // Matches the InventoryPid column exactly, without following deeper levels of nesting.
            return Qex
                .ReturnsCollection<int>()
                .WithText(@"
SELECT [Id]
FROM [dbo].[InventoryItems]
WHERE [InventoryPid] = @inventoryPid 
")
                .AddIntParameter("@inventoryPid", inventoryPid)
                .Execute();
        }

        public ICollection<InventoryItemLanguageIdentificationInfo> GetItemsWithContent(IEnumerable<int> inventoryIDs)
        {
            if (inventoryIDs.IsNullOrEmpty())
                return new List<InventoryItemLanguageIdentificationInfo>();

            // The inner join with ContentItems drops items that have no content row and repeats an
            // item once for each content row it has.
            return Qex
                .ReturnsCollection<InventoryItemLanguageIdentificationInfo>(ParseLanguageItem)
                .WithText(@"
SELECT ii.[Id], ii.[Filename], ii.[Size], ii.[SourceId],
    ci.[InventoryId], ci.[ContentSize], ci.[FileStorage], ci.[Content]
FROM [dbo].[InventoryItems] ii 
INNER JOIN @inventoryIds ids ON ids.[Value] = ii.[Id]
INNER JOIN [dbo].[ContentItems] ci ON ci.[InventoryId] = ii.[Id]
")
                .AddIntListParameter("@inventoryIds", inventoryIDs)
                .Execute();

            // A local parser that builds the ContentItem from the ci columns and nests it in the
            // result, which carries the item columns of the same row.
            InventoryItemLanguageIdentificationInfo ParseLanguageItem(DbDataReader r)
            {
                var contentItem = new ContentItem
                {
                    InventoryId = r.GetInt32("InventoryId"),
                    ContentSize = r.GetInt64("ContentSize"),
                    FileStorage = r.GetBoolean("FileStorage"),
                    Content = r.GetString("Content")
                };

                return new InventoryItemLanguageIdentificationInfo
                {
                    Id = r.GetInt32("Id"),
                    Filename = r.GetString("Filename"),
                    Size = r.GetInt64("Size"),
                    SourceId = r.GetInt32("SourceId"),
                    ContentItem = contentItem
                };
            }
        }

        public ICollection<InventoryItemEDLCompatInfo> GetEDLCompatibilityItems(IEnumerable<int> inventoryIDs, IEnumerable<int> fileCats)
        {
            // Both lists must hold values, since the category list is spliced into an IN clause
            // and the id list is tested twice.
            if (inventoryIDs.IsNullOrEmpty() || fileCats.IsNullOrEmpty())
                return new List<InventoryItemEDLCompatInfo>();

            // Query is getting filtered InventoryItems before joining Emails and Directories and doing string manipulations
            // to get entry Id and Bracket trimmed IntMsgId. Sorting by FamilyPid & Id is required for downstream (reporting.py) functionality.
            var sqlText = $@"
-- Get filtered InventoryItems before joining Emails and Directories
;WITH FilteredItems AS (
    SELECT ii.Id, ii.CompositeName, ii.ContainerId, ii.FileCat, 
           ii.InventoryPid, ii.CustodianId, ii.EmbedOffset, 
           ii.FamilyPid, ii.Size, ii.ExtractedNativeFilePath, 
           ii.DirectoryId
    FROM InventoryItems ii
    WHERE ii.FileCat IN ({string.Join(", ", fileCats)}) -- IN clause is faster than TVP for small lists
      AND (ii.Id IN (SELECT [Value] FROM @inventoryIds) 
           OR ii.FamilyPid IN (SELECT [Value] FROM @inventoryIds))
)
SELECT fi.Id, fi.CompositeName, fi.ContainerId, em.EntryId, em.ConversationIndex, 
       em.IntMsgId, d.Path, fi.FileCat, fi.InventoryPid, fi.CustodianId, 
       fi.EmbedOffset, fi.FamilyPid, fi.Size, fi.ExtractedNativeFilePath
FROM FilteredItems fi
JOIN Directories d ON d.Id = fi.DirectoryId
LEFT JOIN Emails em ON em.InventoryId = fi.Id
ORDER BY fi.FamilyPid, fi.Id;
";

            // One parameter binding serves both references to @inventoryIds in the CTE. Passing a
            // parent id pulls in its whole family, but only members whose FileCat is listed.
            return Qex
                .ReturnsCollection<InventoryItemEDLCompatInfo>(ParseEDLCompatItem)
                .WithText(sqlText)
                .AddIntListParameter("@inventoryIds", inventoryIDs)
                .Execute();

            // Email columns come from a LEFT JOIN, so rows for items without an Emails row
            // coalesce EntryId, ConversationIndex and IntMsgId to empty strings. IntMsgId is
            // coalesced before TrimBrackets runs, so that call never gets null.
            // ExtractedNativeFilePath stays nullable. Because the Directories join is inner, items
            // with no matching directory row never reach this parser.
            InventoryItemEDLCompatInfo ParseEDLCompatItem(DbDataReader r)
            {
                return new InventoryItemEDLCompatInfo
                {
                    Id = r.GetInt32("Id"),
                    CompositeName = r.GetString("CompositeName"),                    
                    EntryId = r.GetStringNullable("EntryId") ?? string.Empty,
                    ConversationIndex = r.GetStringNullable("ConversationIndex") ?? string.Empty,
                    IntMsgId = (r.GetStringNullable("IntMsgId") ?? string.Empty).TrimBrackets(),
                    Path = r.GetString("Path"),
                    ContainerId = r.GetInt32("ContainerId"),
                    FileCat = r.GetInt32("FileCat"),
                    InventoryPid = r.GetInt32("InventoryPid"),
                    CustodianId = r.GetInt32("CustodianId"),
                    EmbedOffset = r.GetInt32("EmbedOffset"),
                    FamilyPid = r.GetInt32("FamilyPid"),
                    Size = r.GetInt64("Size"),
                    ExtractedNativeFilePath = r.GetStringNullable("ExtractedNativeFilePath")
                };
            }
        }

        public int GetIDFromEntryIDAndEmbedOffset(string entryId, int embedOffset)
        {
            // Looks an item up through its email row, pairing the email EntryId with the item
            // EmbedOffset, and returns the Id as a single int.
            return Qex
                .ReturnsScalar<int>()
                .WithText(@"
SELECT ii.[Id] FROM [dbo].[InventoryItems] ii 
INNER JOIN [dbo].[Emails] em ON em.[InventoryId] = ii.[Id]
WHERE em.[EntryId] = @entryId AND ii.EmbedOffset = @embedOffset
")
                .AddStringParameter("@entryId", entryId)
                .AddIntParameter("@embedOffset", embedOffset)
                .Execute();
        }
    }
}
