/*
 * Stores and reads the language ids tied to inventory items in the InventoryItemLanguages table
 * through a shared QueryExecutor. AddLanguages replaces an item's language rows in one SQL batch.
 * The read methods return the language ids of filterable items, the item-language pairs for given
 * items, and a row count per language, each mapped from reader rows into small result objects.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData.Inventory;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
  internal sealed class InventoryItemLanguageRepository : IInventoryItemLanguageRepository
  {
    private readonly QueryExecutor Qex;

    internal InventoryItemLanguageRepository(QueryExecutor qex)
    {
      Qex = qex;
    }

    public void AddLanguages(IDictionary<int, List<int>> languagesToAdd)
    {
      if (languagesToAdd.Count == 0)
      {
        return;
      }

      // Flattens the map into one literal VALUES row per (item, language) pair; for {7: [1, 2], 9:
      // []} it yields "(7, 1)" and "(7, 2)" and nothing for item 9.
      IEnumerable<string> query =
        from languageToAdd in languagesToAdd
        from languageId in languageToAdd.Value
        select $"({languageToAdd.Key.ToString()}, {languageId.ToString()})";
      // Numbers the rows and splits them by index / 1000, so 2500 rows become three INSERT
      // statements of 1000, 1000 and 500 rows, one per line; SQL Server accepts at most 1000 rows
      // in a single VALUES list.
      string valuesForMergeStatement = string.Join(Environment.NewLine, query
        .Select((row, index) => new { row, index })
        .GroupBy(x => x.index / 1000)
        .Select(g => "INSERT INTO [dbo].[InventoryItemLanguages] ( [InventoryID], [LanguageID] ) VALUES "
          + string.Join(", ", g.Select(x => x.row))));
      
      // The DELETE runs first so that each listed item ends up with exactly the languages given
      // here and no earlier rows. An item whose list is empty adds no VALUES row, so if every list
      // is empty no INSERT is emitted. Rows are inserted in groups of at most 1000 per VALUES list.
      string sqlBatchCommand = string.Format(@"
DELETE FROM [dbo].[InventoryItemLanguages] WHERE [InventoryID] IN ( SELECT [Value] FROM @idList );
{0}
", valuesForMergeStatement);

      try
      {
        Qex
          .ReturnsNothing()
          .WithText(sqlBatchCommand)
          .WithTimeout(EdaCaseRepository.LongCommandTimeout)
          .AddIntListParameter("@idList", languagesToAdd.Keys)
          .Execute();
      }
      catch
      {
        // Logs the whole generated batch, then rethrows so the caller still gets the original
        // exception.
        Log.Error($"Unable to process InventoryItemLanguages batch merge SQL:\r\n{sqlBatchCommand}");
        throw;
      }
    }

    public ICollection<int> GetFilterableLanguageIds()
    {
      const string sql = @"
SELECT DISTINCT iil.[LanguageID] 
FROM [dbo].[InventoryItemLanguages] iil 
  JOIN [dbo].[InventoryItems] ii ON iil.InventoryId = ii.Id
WHERE ii.IsFilterable = 1";

      return Qex
        .ReturnsCollection<int>()
        .WithText(sql)
        .Execute();
    }

    public ICollection<InventoryItemLanguage> GetLanguagesForDocuments(IEnumerable<int> inventoryIds)
    {
      // Returns a new empty list without a query when there are no ids; otherwise inventoryIds is
      // enumerated again below for the parameter and the row estimate.
      if (inventoryIds.IsNullOrEmpty())
      {
        return new List<InventoryItemLanguage>();
      }

      const string sql = @"
SELECT [InventoryID],[LanguageID] 
FROM [dbo].[InventoryItemLanguages] il
JOIN @idList ids ON ids.[Value] = il.InventoryID
";
      
      return Qex
        .ReturnsCollection(ParseInventoryItemLanguage)
        .WithText(sql)
        .AddIntListParameter("@idList", inventoryIds)
        .WithEstimatedNumberReturnedRows(inventoryIds.Count())
        .Execute();
    }

    public ICollection<LanguageStatistic> GetLanguageStatistics()
    {
      // Counts rows per language; a language with no rows in the table is absent from the result.
      const string sql = @"
SELECT iil.[LanguageID], COUNT(*) AS [ItemCount]
FROM [dbo].[InventoryItemLanguages] AS iil
GROUP BY iil.[LanguageID]
";

      return Qex
        .ReturnsCollection(
          r => new LanguageStatistic(r.GetInt32("LanguageID"), r.GetInt32("ItemCount")))
        .WithText(sql)
        .Execute();
    }

    private static InventoryItemLanguage ParseInventoryItemLanguage(DbDataReader reader)
    {
      return new InventoryItemLanguage(
        reader.GetInt32("InventoryID"),
        reader.GetInt32("LanguageID"));
    }
  }
}
