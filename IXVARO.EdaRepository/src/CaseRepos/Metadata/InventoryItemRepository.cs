/*
 * Reads inventory item rows from the case database through a shared QueryExecutor, each public
 * method building one SQL statement in a fluent chain: pick a scalar or collection result, set the
 * text, bind parameters, then Execute. Most collection queries select the shared
 * InventoryItemFields list under the alias ii and turn rows into InventoryItem objects with
 * ParseInventoryItem. The paged methods turn a 1-based page number and page size into an
 * OFFSET/FETCH window over rows sorted by Id. The family queries return a smaller column set
 * parsed by ParseInventoryItemFamilyInfo.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;


namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed partial class InventoryItemRepository : IInventoryItemRepository
    {
        /// <summary>
        /// Column list spliced into queries that alias InventoryItems as ii, so any query that uses
        /// it must keep that alias. Its columns are what ParseInventoryItem receives, so a column
        /// added or removed here has to be matched there.
        /// </summary>
        private const string InventoryItemFields = @"ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]";

        /// <summary>
        /// Executor behind every query here; each call starts a new fluent chain from it.
        /// </summary>
        private readonly QueryExecutor Qex;

        #region IInventoryItemRepository Methods

        /// <summary>
        /// Counts inventory items whose SourceId is in the given set, by joining against the ids
        /// passed as a table parameter whose rows expose a Value column.
        /// </summary>
        public int GetCountOfSummaryItems(IEnumerable<int> sourceIds)
        {
            // Returns 0 without touching the database when IsNullOrEmpty is true for the ids.
            if (sourceIds.IsNullOrEmpty())
                return 0;

            // An id repeated in sourceIds joins twice, so its items are counted twice; with ids
            // {4, 4} and three items in source 4 the result is 6.
            return Qex.ReturnsScalar<int>()
                .WithText(
                    $@"
SELECT COUNT(ii.[Id]) 
FROM [dbo].[InventoryItems] ii
    JOIN @sourceIds si ON ii.[SourceId] = si.[Value]
")
                .AddIntListParameter("@sourceIds", sourceIds)
                .Execute();
        }

        /// <summary>
        /// Returns every family row that shares the given FamilyPid; there is no ORDER BY, so row
        /// order is whatever the server returns.
        /// </summary>
        public ICollection<InventoryItemFamilyInfo> GetFamilyInfoForFamilyPid(int familyPid)
        {
            return Qex.ReturnsCollection<InventoryItemFamilyInfo>(ParseInventoryItemFamilyInfo)
                .WithText(
                    @"
SELECT [Id], [Lvl], [FamilyPid], [FileCat], [Filename], [HasChildren], [Pid]
FROM [dbo].[InventoryItems] 
WHERE [FamilyPid] = @familyPid
")
                .AddIntParameter("@familyPid", familyPid)
                .Execute();
        }

        /// <summary>
        /// Same columns and parser as the FamilyPid lookup, but selects the rows that share an
        /// InventoryPid.
        /// </summary>
        public ICollection<InventoryItemFamilyInfo> GetFamilyInfoForInventoryPid(int inventoryPid)
        {
            return Qex.ReturnsCollection<InventoryItemFamilyInfo>(ParseInventoryItemFamilyInfo)
                .WithText(
                    @"
SELECT [Id], [Lvl], [FamilyPid], [FileCat], [Filename], [HasChildren], [Pid]
FROM [dbo].[InventoryItems] 
WHERE [InventoryPid] = @inventoryPid
")
                .AddIntParameter("@inventoryPid", inventoryPid)
                .Execute();
        }

        /// <summary>
        /// Lists each FileType code that at least one filterable item has, with duplicates removed
        /// by DISTINCT.
        /// </summary>
        public ICollection<int> GetFileTypesForFilterableItems()
        {
            return Qex.ReturnsCollection<int>()
                .WithText(
                    @"
SELECT DISTINCT([FileType])
FROM [dbo].[InventoryItems]
WHERE [IsFilterable] = 1
")
                .Execute();
        }

        /// <summary>
        /// Adds the sum of Sources.Analyzed to the highest InventoryItems Id, so the number moves
        /// when sources are analyzed or items are added; NOLOCK reads without waiting on locks and
        /// can see uncommitted rows.
        /// </summary>
        public int GetInventoryAnalyzedChecksum()
        {
            return Qex.ReturnsScalar<int>(reader => reader.GetInt32(0, 0))
                .WithText("SELECT ((SELECT SUM([Analyzed]) FROM [dbo].[Sources] WITH(NOLOCK)) + (SELECT MAX([Id]) FROM [dbo].[InventoryItems] WITH(NOLOCK)))")
                .Execute();
        }

        /// <summary>
        /// Pages through filterable items with a CustomFileHash above zero.
        /// </summary>
        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByCustomFileHash(int pageNumber, int numberOfItemsPerPage)
        {
            // Pages are 1-based: page 3 with 50 per page gives an offset of 100, so rows 101 to
            // 150 in Id order.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            // ORDER BY Id is what gives OFFSET/FETCH a fixed row order, so consecutive pages
            // neither overlap nor skip rows. The page size also goes to
            // WithEstimatedNumberReturnedRows as the expected row count.
            return Qex.ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    $@"
SELECT {InventoryItemFields}
FROM [dbo].[InventoryItems] ii
WHERE [CustomFileHash] > 0
    AND ii.[IsFilterable] = 1
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
")
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        /// <summary>
        /// Pages through filterable items whose date bounds pass both tests against the given
        /// range.
        /// </summary>
        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByDateFilter(int pageNumber, int numberOfItemsPerPage, DateTime startDate, DateTime endDate)
        {
            // Same 1-based offset as the other paged queries: (pageNumber - 1) *
            // numberOfItemsPerPage.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            // A row passes when startDate is at or before either bound and endDate is at or after
            // either bound. Example: bounds 5 and 10 with range 1 to 7 pass, since 1 <= 5 and 7 >=
            // 5; range 11 to 20 fails, since 11 is after both bounds. When both bounds are NULL,
            // both tests are unknown in SQL and the row is left out.
            return Qex.ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    $@"
SELECT {InventoryItemFields}
FROM [dbo].[InventoryItems] ii
WHERE (((@startDate) <= ii.[DateFilterLowerBound]) OR ((@startDate) <= ii.[DateFilterUpperBound])) 
    AND (((@endDate) >= ii.[DateFilterLowerBound]) OR ((@endDate) >= ii.[DateFilterUpperBound])) 
    AND ii.[IsFilterable] = 1
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
")
                .AddDateTimeParameter("@startDate", startDate)
                .AddDateTimeParameter("@endDate", endDate)
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        /// <summary>
        /// Pages through filterable items that have an Emails row with the given Domain.
        /// </summary>
        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByEmailDomain(int pageNumber, int numberOfItemsPerPage, string domain)
        {
            // Offset for the 1-based page, as in the other paged queries.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            // One item can join to several Emails rows with the same domain, and DISTINCT
            // collapses those into a single row before paging.
            return Qex.ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    $@"
SELECT DISTINCT {InventoryItemFields}
FROM [dbo].[InventoryItems] ii
  JOIN [dbo].[Emails] e ON e.[InventoryId] = ii.[Id]
WHERE ii.[IsFilterable] = 1 AND e.[Domain] = @domain 
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
")
                .AddStringParameter("@domain", domain)
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        /// <summary>
        /// Pages through filterable items with an exact FileType code match, such as one of the
        /// codes from GetFileTypesForFilterableItems.
        /// </summary>
        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByFileType(int pageNumber, int numberOfItemsPerPage, int fileType)
        {
            // Offset for the 1-based page, as in the other paged queries.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            return Qex.ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    $@"
SELECT {InventoryItemFields}
FROM [dbo].[InventoryItems] ii
WHERE [FileType] = @fileType
    AND ii.[IsFilterable] = 1
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
")
                .AddIntParameter("@fileType", fileType)
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        /// <summary>
        /// Pages through filterable items whose Duplicate value is above zero.
        /// </summary>
        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByIsDuplicate(int pageNumber, int numberOfItemsPerPage)
        {
            // Offset for the 1-based page, as in the other paged queries.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            return Qex.ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    $@"
SELECT {InventoryItemFields}
FROM [dbo].[InventoryItems] ii
WHERE [Duplicate] > 0
    AND ii.[IsFilterable] = 1
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
")
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        /// <summary>
        /// Pages through filterable items whose Nist value is above zero.
        /// </summary>
        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByIsNist(int pageNumber, int numberOfItemsPerPage)
        {
            // Offset for the 1-based page, as in the other paged queries.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            return Qex.ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    $@"
SELECT {InventoryItemFields}
FROM [dbo].[InventoryItems] ii
WHERE ii.[Nist] > 0
    AND ii.[IsFilterable] = 1
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
")
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        /// <summary>
        /// Pages through filterable items that have an InventoryItemLanguages row with the given
        /// LanguageID.
        /// </summary>
        public ICollection<InventoryItem> GetPagedFilterableInventoryItemsByLanguageId(int pageNumber, int numberOfItemsPerPage, int languageId)
        {
            // Offset for the 1-based page, as in the other paged queries.
            int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

            // Selects * over the join, not InventoryItemFields, so the columns handed to
            // ParseInventoryItem also include those from InventoryItemLanguages.
            return Qex.ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    $@"
SELECT DISTINCT *
FROM [dbo].[InventoryItems] ii
  JOIN [dbo].[InventoryItemLanguages] iil ON iil.[InventoryId] = ii.[Id] 
WHERE ii.[IsFilterable] = 1 AND iil.[LanguageID] = @languageId 
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
")
                .AddIntParameter("@languageId", languageId)
                .AddIntParameter("@startingIndex", startingIndex)
                .AddIntParameter("@countOfRows", numberOfItemsPerPage)
                .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
                .Execute();
        }

        /// <summary>
        /// Pages through a caller-supplied id list in memory, not in SQL, and then loads only that
        /// slice. The rows come back sorted by Id, not in the caller's order.
        /// </summary>
        public ICollection<InventoryItem> GetPagedInventoryItems(int pageNumber, int numberOfItemsPerPage, IEnumerable<int> inventoryIds)
        {
            // With 120 ids, page 2 and 50 per page, this skips 50 and takes ids 51 to 100; a page
            // past the end gives an empty batch and so no rows. The LINQ query is deferred, so it
            // runs again over inventoryIds each time batchIds is enumerated.
            IEnumerable<int> batchIds = inventoryIds.Skip((pageNumber - 1) * numberOfItemsPerPage).Take(numberOfItemsPerPage);

            // The batch is joined as a table parameter on its Value column, and its Count is
            // passed as the expected row count.
            return Qex.ReturnsCollection<InventoryItem>(ParseInventoryItem)
                .WithText(
                    $@"
SELECT {InventoryItemFields}
FROM [dbo].[InventoryItems] ii
INNER JOIN @inventoryIds ids ON ids.[Value] = ii.[Id]
ORDER BY ii.[Id]
")
                .AddIntListParameter("@inventoryIds", batchIds)
                .WithEstimatedNumberReturnedRows(batchIds.Count())
                .Execute();
        }

        #endregion
    }
}
