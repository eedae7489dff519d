/*
 * Runs one page of inventory items for either the export listing or the OCR listing, both through
 * the same QueryExecutor with OFFSET/FETCH paging. Each page method turns a 1-based page number
 * and a page size into a zero-based row offset, passes both as parameters and parses the rows with
 * ParseInventoryItem.
 */
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData;
using IXVARO.EdaData.Inventory;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
  internal sealed partial class InventoryItemRepository : IInventoryItemRepository
  {
    /// <summary>
    /// Column list spliced into the export page SELECT; every column carries the ii alias, so a
    /// FROM clause using it must alias InventoryItems as ii.
    /// </summary>
    private const string PagedInventoryItemColumns = @"ii.[Id], ii.[GUID], ii.[Analyzed], ii.[AnalysisFailed], ii.[Duplicate], ii.[Nist], ii.[CustomFileHash], ii.[MetaType], ii.[Originator], ii.[ParentCat], ii.[FileCat], 
ii.[SourceId], ii.[CustodianId], ii.[DirectoryId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], ii.[CompressedSize], ii.[Size], ii.[Uuid], ii.[MailStoreId], ii.[ContainerId], ii.[InventoryPid], ii.[FamilyPid], ii.[Pid], 
ii.[Lvl], ii.[EmbedOffset], ii.[HasChildren], ii.[IdentStatus], ii.[MetaStatus], ii.[DigestStatus], ii.[ListingStatus], ii.[ContentStatus], ii.[LangIdStatus], ii.[NistStatus], ii.[OcrStatus], ii.[ContentPresent], ii.[ContentAbstract], 
ii.[Encrypted], ii.[Decrypted], ii.[Password], ii.[IndexId], ii.[IndexStorageId], ii.[IndexStatus], ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash], ii.[FileType], ii.[FileTypeDesc], ii.[MimeType], ii.[Platform], ii.[ContentType], ii.[StorageMethod], 
ii.[FsCreated], ii.[FsLastMod], ii.[FsLastAccessed], ii.[FsAttributes], ii.[DateFilterLowerBound], ii.[DateFilterUpperBound], ii.[IsExportable], ii.[DeletePending], ii.[Created], ii.[IsFilterable], ii.[IsFiltered], ii.[IsFilteredFamily], 
ii.[FamilyCount], ii.[FamilySize], ii.[IsCompound], ii.[IsCompoundChild], ii.[ReviewPriorityId], ii.[DedupStatus], ii.[DocExt], ii.[IsSuspectExt]";

    /// <summary>
    /// One page of the items of an export: the same FROM/WHERE as the count in
    /// GetPagedItemsByExport, with the item columns and 1-based paging.
    /// </summary>
    private static ICollection<InventoryItem> GetPagedItemsExportQuery(QueryExecutor qex, int pageNumber, int numberOfItemsPerPage, int exportId, string queryWhereText)
    {
      // Zero-based offset of the page's first row: page 3 of 50 items gives (3 - 1) * 50 = 100, so
      // rows 101 to 150 are fetched; page 1 gives 0.
      int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

      // queryWhereText is inserted as raw text right after the ExportId condition, so it must be
      // empty or begin with a connector such as AND. ORDER BY ii.[Id] is required by OFFSET/FETCH
      // and keeps page boundaries stable between calls.
      string queryText = $@"
SELECT {PagedInventoryItemColumns} 
FROM [dbo].[InventoryItems] ii
    JOIN [dbo].[ExportItems] e ON e.[InventoryItemID] = ii.[Id]
WHERE e.[ExportId] = @exportId {queryWhereText} 
ORDER BY ii.[Id]
  OFFSET @startingIndex ROWS
  FETCH NEXT @countOfRows ROWS ONLY
";
      return qex.ReturnsCollection(ParseInventoryItem)
          .WithText(queryText)
          .AddIntParameter("@exportId", exportId)
          .AddIntParameter("@startingIndex", startingIndex)
          .AddIntParameter("@countOfRows", numberOfItemsPerPage)
          .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
          .Execute();
    }

    /// <summary>
    /// One page of the OCR query built by GetPagedOcrItemsQuery; the text already holds the
    /// @startingIndex and @countOfRows paging parameters.
    /// </summary>
    private static ICollection<InventoryItem> GetPagedItemsOcrQuery(QueryExecutor qex, string finalQueryText, int pageNumber, int numberOfItemsPerPage)
    {
      // Same offset arithmetic as the export query; only these two paging parameters are added, so
      // finalQueryText must need no others.
      int startingIndex = (pageNumber - 1) * numberOfItemsPerPage;

      return qex.ReturnsCollection(ParseInventoryItem)
          .WithText(finalQueryText)
          .AddIntParameter("@startingIndex", startingIndex)
          .AddIntParameter("@countOfRows", numberOfItemsPerPage)
          .WithEstimatedNumberReturnedRows(numberOfItemsPerPage)
          .Execute();
    }
  }
}
