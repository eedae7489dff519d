/*
 * Reads and updates rows of the InventoryItems table, mostly through the shared Qex query builder,
 * by chaining a result shape, SQL text and parameters before Execute runs the statement.
 * Per-source counts, custodian and filename lookups, checksums and single-row updates each run one
 * statement, except GetSingleItemWithGreatestLevelInSource and SetSizeInAnyItemInCustodian, which
 * feed the result of a first query into a second. Queries that return whole items map each row
 * with ParseInventoryItem. The two static paging helpers take a QueryExecutor from the caller and
 * turn a one-based page number into an OFFSET/FETCH window ordered by the caller's SQL or by item
 * Id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Inventory;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed partial class InventoryItemRepository : IInventoryItemRepository
    {
        /// <summary>
        /// SQL fragment for an item identifier built as the MD5 of "SourceId|DirectoryId|DocUri",
        /// with GUID used when DocUri is NULL or empty; for example SourceId 3, DirectoryId 17 and
        /// DocUri '' hash the text "3|17|" followed by the GUID. LEFT caps the input at 8000
        /// characters, and CONVERT style 2 renders the 16-byte digest as 32 hex characters with no
        /// 0x prefix, which fits VARCHAR(34). It expects the InventoryItems table to be aliased as
        /// II.
        /// </summary>
        private static readonly string IDENTIFIER_HASH_CALCULATION =
            @"CONVERT(VARCHAR(34)," +
            @"(HASHBYTES('MD5', " +
            @"LEFT(CONCAT(II.[SourceId], '|', II.[DirectoryId], '|', ISNULL(NULLIF(II.[DocUri],''), II.[GUID])), 8000))" +
            @"),2)";

        /// <summary>
        /// Returns one count per distinct Lvl in the source, so the collection's length is the
        /// number of levels; rows at levels 0, 0 and 1 give the counts 2 and 1. With no ORDER BY,
        /// the order of the counts is not fixed, and a source with no rows yields no groups.
        /// </summary>
        public ICollection<int> GetCountOfLevelsForSource(int sourceId)
        {
            return Qex
                .ReturnsCollection<int>()
                .WithText(
                    @"
SELECT COUNT(*) 
FROM [dbo].[InventoryItems] 
WHERE [SourceId] = @sourceId
GROUP BY [Lvl]
")
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Groups the source's rows by MailStoreId, so each element is the size of one mail store;
        /// all rows with a NULL MailStoreId fall into a single group of their own.
        /// </summary>
        public ICollection<int> GetCountOfMailStoresForSource(int sourceId)
        {
            return Qex
                .ReturnsCollection<int>()
                .WithText(
                    @"
SELECT COUNT(*) 
FROM [dbo].[InventoryItems] 
WHERE [SourceId] = @sourceId
GROUP BY [MailStoreId]
")
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// COUNT(*) without GROUP BY always yields one row, so a source with no parent items gives
        /// 0 rather than an empty result.
        /// </summary>
        public int GetCountOfParentsForSource(int sourceId)
        {
            return Qex
                .ReturnsScalar<int>()
                .WithText(
                    @"
SELECT COUNT(*) 
FROM [dbo].[InventoryItems] 
WHERE [SourceId] = @sourceId AND [HasChildren] = 1
")
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Returns the Filename of every row in the family, with duplicates kept and in no set
        /// order.
        /// </summary>
        public ICollection<string> GetFilenamesForFamily(int familyPid)
        {
            return Qex
                .ReturnsCollection<string>()
                .WithText(
                    @"
SELECT [Filename]
FROM [dbo].[InventoryItems] 
WHERE [FamilyPid] = @familyPid
")
                .AddIntParameter("@familyPid", familyPid)
                .Execute();
        }

        /// <summary>
        /// Ordering by Id makes "first" the row with the lowest Id rather than whatever row the
        /// server reads first.
        /// </summary>
        public InventoryItem GetFirstItem()
        {
            return Qex
                .ReturnsScalar<InventoryItem>(ParseInventoryItem)
                .WithText("SELECT TOP 1 * FROM [dbo].[InventoryItems] ORDER BY [Id]")
                .Execute();
        }
        
        /// <summary>
        /// Adds the row count to the highest Id, so 5 rows with a top Id of 9 give 14; deleting one
        /// row and inserting another keeps the count but raises the top Id, so the value still
        /// changes. NOLOCK reads without shared locks and can see uncommitted rows. On an empty
        /// table MAX returns NULL, which makes the whole sum NULL.
        /// </summary>
        public int GetInventoryChecksum()
        {
            return Qex
                .ReturnsScalar<int>(r => r.GetInt32(0, 0))
                .WithText(
                    "SELECT ((SELECT COUNT(*) FROM [dbo].[InventoryItems] WITH(NOLOCK)) + (SELECT MAX([Id]) FROM [dbo].[InventoryItems] WITH(NOLOCK)))"
                    )
                .Execute();
        }

        /// <summary>
        /// Matches on the exact custodian name; the inner join drops items whose CustodianId has no
        /// row in Custodians.
        /// </summary>
        public ICollection<int> GetInventoryItemIdsWithCustodianName(string custodianName)
        {
            return Qex
                .ReturnsCollection<int>()
                .WithText(
                    @"
SELECT ii.[Id] FROM [dbo].[InventoryItems] ii
JOIN [dbo].[Custodians] c ON c.[Id] = ii.[CustodianId]
WHERE c.[Name] = @custodianName
")
                .AddStringParameter("@custodianName", custodianName)
                .Execute();
        }

        /// <summary>
        /// Appends % so the match is a prefix test; any % or _ in the argument also acts as a LIKE
        /// wildcard, and a null argument becomes just "%", which matches every named custodian.
        /// </summary>
        public ICollection<int> GetInventoryItemIdsWithCustodianNameStartsWith(string custodianNameStartsWith)
        {
            return Qex
                .ReturnsCollection<int>()
                .WithText(
                    @"
SELECT ii.[Id] FROM [dbo].[InventoryItems] ii
JOIN [dbo].[Custodians] c ON c.[Id] = ii.[CustodianId]
WHERE c.[Name] LIKE @custodianNameStart
")
                .AddStringParameter("@custodianNameStart", custodianNameStartsWith + "%")
                .Execute();
        }

        /// <summary>
        /// Matches rows whose Filename or CompositeName equals the argument. With no ORDER BY, the
        /// query does not fix which row comes first when several match. The explicit column list is
        /// repeated in the next three lookups, so keep them in step.
        /// </summary>
        public InventoryItem GetItemByCompositeOrFilename(string compositeOrFilename)
        {
            return Qex
                .ReturnsScalar<InventoryItem>(ParseInventoryItem)
                .WithText(
                    @"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[InventoryItems] ii
WHERE [Filename] = @compositeOrFilename OR [CompositeName] = @compositeOrFilename
")
                .AddStringParameter("@compositeOrFilename", compositeOrFilename)
                .Execute();
        }

        /// <summary>
        /// Same column list and mapping as GetItemByCompositeOrFilename, but it tests only
        /// Filename.
        /// </summary>
        public InventoryItem GetItemByFilename(string filename)
        {
            return Qex
                .ReturnsScalar<InventoryItem>(ParseInventoryItem)
                .WithText(
                    @"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[InventoryItems] ii
WHERE [Filename] = @filename
")
                .AddStringParameter("@filename", filename)
                .Execute();
        }

        /// <summary>
        /// Returns the Ids of every item with the given FileType code, across all sources.
        /// </summary>
        public ICollection<int> GetItemIdsForFileType(int fileType)
        {
            return Qex
                .ReturnsCollection<int>()
                .WithText(
                    @"
SELECT [Id]
FROM [dbo].[InventoryItems] 
WHERE [FileType] = @fileType
")
                .AddIntParameter("@fileType", fileType)
                .Execute();
        }

        /// <summary>
        /// Scopes the CompositeName match to one source, so equal composite names in other sources
        /// are ignored.
        /// </summary>
        public InventoryItem GetItemWithCompositeNameInSource(int sourceId, string compositeName)
        {
            return Qex
                .ReturnsScalar<InventoryItem>(ParseInventoryItem)
                .WithText(
                    @"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[InventoryItems] ii
WHERE [SourceId] = @sourceId AND [CompositeName] = @compositeName
")
                .AddIntParameter("@sourceId", sourceId)
                .AddStringParameter("@compositeName", compositeName)
                .Execute();
        }

        /// <summary>
        /// Lvl = 0 limits the match to top-level items, and it returns a collection because several
        /// root items in one source can share a filename.
        /// </summary>
        public ICollection<InventoryItem> GetRootItemBySourceAndFilename(int sourceId, string filename)
        {
            return Qex
                .ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    @"
SELECT ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]
FROM [dbo].[InventoryItems] ii
WHERE [SourceId] = @sourceId AND [Lvl] = 0 AND [Filename] = @filename
")
                .AddIntParameter("@sourceId", sourceId)
                .AddStringParameter("@filename", filename)
                .Execute();
        }

        /// <summary>
        /// Takes two round trips: first the highest Lvl in the source, then the lowest-Id row at
        /// that level. Levels 0, 1, 2 and 2 on Ids 10 to 13 give maxLvl 2 and return item 12.
        /// </summary>
        public InventoryItem GetSingleItemWithGreatestLevelInSource(int sourceId)
        {
            int maxLvl = Qex
                .ReturnsScalar<int>()
                .WithText("SELECT MAX([Lvl]) FROM [dbo].[InventoryItems] WHERE [SourceId] = @sourceId")
                .AddIntParameter("@sourceId", sourceId)
                .Execute();

            return Qex
                .ReturnsScalar<InventoryItem>(ParseInventoryItem)
                .WithText(
                    @"
SELECT TOP 1 * 
FROM [dbo].[InventoryItems]
WHERE [SourceId] = @sourceId AND [Lvl] = @maxLvl
ORDER BY [Id]
")
                .AddIntParameter("@maxLvl", maxLvl)
                .AddIntParameter("@sourceId", sourceId)
                .Execute();
        }

        /// <summary>
        /// Counts rows whose CustomFileHash flag is positive; rows where it is 0, negative or NULL
        /// are not counted, and NOLOCK lets uncommitted rows in.
        /// </summary>
        public int GetTotalCustomFileHashFlags()
        {
            return Qex
                .ReturnsScalar<int>()
                .WithText(
                    @"SELECT COUNT(*) FROM [dbo].[InventoryItems] WITH (NOLOCK) WHERE [CustomFileHash] > 0")
                .Execute();
        }

        /// <summary>
        /// Gives every listed item the new FamilyPid in one statement.
        /// </summary>
        public void SetFamilyPid(int newFamilyPid, IEnumerable<int> inventoryIds)
        {
            // Returns before any query when IsNullOrEmpty reports no ids, so an empty list costs
            // no round trip.
            if (inventoryIds.IsNullOrEmpty()) return;

            // The id list is passed as a table parameter read through its Value column; duplicate
            // ids are harmless because IN matches each row once.
            Qex
                .ReturnsNothing()
                .WithText(
                    @"
UPDATE [dbo].[InventoryItems] 
SET [FamilyPid] = @familyPid 
WHERE [Id] IN (SELECT [Value] FROM @inventoryIds)
")
                .AddIntParameter("@familyPid", newFamilyPid)
                .AddIntListParameter("@inventoryIds", inventoryIds)
                .Execute();
        }

        /// <summary>
        /// An unknown Id matches no rows, so the update changes nothing.
        /// </summary>
        public void SetItemToBeFilterable(int inventoryId)
        {
            Qex
                .ReturnsNothing()
                .WithText(
                    "UPDATE [dbo].[InventoryItems] SET [IsFilterable] = 1 WHERE [Id] = @inventoryId")
                .AddIntParameter("@inventoryId", inventoryId)
                .Execute();
        }

        /// <summary>
        /// Picks one item of the custodian, sets its Size and returns that item's Id so the caller
        /// knows which row changed. With TOP 1 and no ORDER BY, the query does not fix which item
        /// is chosen.
        /// </summary>
        public int SetSizeInAnyItemInCustodian(int custodianId, long newSize)
        {
            int itemId = Qex
                .ReturnsScalar<int>()
                .WithText(
                    "SELECT TOP 1 [Id] FROM [dbo].[InventoryItems] WHERE [CustodianId] = @custodianId")
                .AddIntParameter("@custodianId", custodianId)
                .Execute();

            // Uses a long parameter because Size can exceed the int range, while the Id stays an
            // int.
            Qex
                .ReturnsNothing()
                .WithText(
                    "UPDATE [dbo].[InventoryItems] SET [Size] = @size WHERE [Id] = @id")
                .AddIntParameter("@id", itemId)
                .AddLongParameter("@size", newSize)
                .Execute();
            return itemId;
        }

        /// <summary>
        /// Loads one page of the items attached to an export, with pages counted from 1: page 3 at
        /// 50 per page gives a starting index of 100, so rows 101 to 150 in Id order.
        /// pendingQueryWhereText is placed straight after the ExportId test, so it must be empty or
        /// start with a connective such as AND. A page number below 1 gives a negative OFFSET,
        /// which SQL Server rejects.
        /// </summary>
        internal static ICollection<InventoryItem> LoadPageOfItemsForExport(
            QueryExecutor qex, int pageNumber, int numberOfItemsPerPage, int exportId, string pendingQueryWhereText)
        {
            //Calculate the starting index
            var startingIndex = (pageNumber - 1) * numberOfItemsPerPage;
            // DISTINCT * covers the columns of both joined tables, so only rows that match in
            // every column collapse. OFFSET/FETCH needs an ORDER BY, and ordering by item Id keeps
            // pages stable from call to call.
            var sql = $@"
SELECT {"DISTINCT *"} 
FROM [dbo].[InventoryItems] ii
    JOIN [dbo].[ExportItems] e ON e.[InventoryItemID] = ii.[Id]
WHERE e.[ExportId] = @exportId {pendingQueryWhereText} 
{@"
ORDER BY ii.[Id]
    OFFSET @startingIndex ROWS
    FETCH NEXT @countOfRows ROWS ONLY
"}
";

            // Passes the page size as the expected row count along with the paging parameters.
            return qex
                .ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(sql)
                .AddIntParameter("@exportId", exportId)
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        internal static ICollection<InventoryItem> LoadPageOfItems(
            QueryExecutor qex, string sql, int pageNumber, int numberOfItemsPerPage)
        {
            //Calculate the starting index
            var startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            // Only the two paging parameters are added here, so the caller's SQL must use no other
            // parameters.
            return qex
                .ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(sql)
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }
    }
}
