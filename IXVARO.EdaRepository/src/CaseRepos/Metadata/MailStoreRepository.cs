/*
 * Reads and updates mail-store rows, joined with their inventory items and directories, for cache
 * lookups, container details and an export listing. Each public method sends one SQL statement
 * through the shared QueryExecutor. Single-row reads use ReturnsScalar and the listing uses
 * ReturnsCollection, with local functions or static parsers mapping reader columns to data
 * objects. UpdateMailStoreEntryId writes the EntryId column that GetMailStoreData reads.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using IXVARO.EdaData.Emails;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
  internal sealed class MailStoreRepository : IMailStoreRepository
  {
    private readonly VELMELIA.GenUtils.Sql.QueryExecutor Qex;

    internal MailStoreRepository(VELMELIA.GenUtils.Sql.QueryExecutor qex)
    {
      Qex = qex;
    }

    public MailStoreCacheData GetMailStoreCacheData(int inventoryId)
    {
      const string sql = @"
SELECT [InventoryId], [IsCached], [CachePath]
FROM [dbo].[MailStores]
WHERE [InventoryId] = @inventoryId
";

      return Qex
        .ReturnsScalar(ParseMailStoreCacheData)
        .WithText(sql)
        .AddIntParameter("@inventoryId", inventoryId)
        .Execute();

      // Local parser for the three selected columns; CachePath is read with GetString rather than
      // the nullable reader.
      MailStoreCacheData ParseMailStoreCacheData(DbDataReader r)
      {
        return new MailStoreCacheData
        {
          InventoryId = r.GetInt32("InventoryId"),
          IsCached    = r.GetBoolean("IsCached"),
          CachePath   = r.GetString("CachePath")
        };
      }
    }

    public MailStoreData GetMailStoreData(int containerId)
    {
      // Both joins are INNER, so a container yields a row only if it has a MailStores row and its
      // DirectoryId matches a Directories row; d.[Path] supplies MailStoreData.Directory.
      const string sql = @"
SELECT ii.[Id], ii.[Filename], ii.[FileCat], ii.[Decrypted], ii.[Lvl], ii.[FileType], m.[IsCached], m.[CachePath], d.[Path], m.[EntryId]
FROM [dbo].[MailStores] m
INNER JOIN [dbo].[InventoryItems] ii on ii.[Id] = m.[InventoryId]
INNER JOIN [dbo].Directories d on ii.[DirectoryId] = d.[Id]
WHERE ii.[Id] = @containerId
";
      
      return Qex
        .ReturnsScalar(ParseMailStoreData)
        .WithText(sql)
        .AddIntParameter("@containerId", containerId)
        .Execute();
    }

    public ICollection<MailStoreExportData> GetMailStoreExportData()
    {
      // With no WHERE clause, every mail store that has a matching inventory item is listed.
      const string sql = @"
SELECT m.[InventoryId], ii.[Filename], ii.[FileCat]
FROM [dbo].[MailStores] m
INNER JOIN [dbo].[InventoryItems] ii on ii.[Id] = m.[InventoryId]
";

      return Qex
        .ReturnsCollection(ParseMailStoreExportData)
        .WithText(sql)
        .Execute();

      MailStoreExportData ParseMailStoreExportData(DbDataReader r)
      {
        return new MailStoreExportData
        {
          InventoryId = r.GetInt32("InventoryId"),
          Filename    = r.GetString("Filename"),
          FileCat     = r.GetInt32("FileCat")
        };
      }
    }

    public void UpdateMailStoreEntryId(int inventoryId, string entryId)
    {
      // Sets EntryId on the row for this item; if no row matches, the UPDATE changes nothing.
      const string sql = @"
UPDATE [dbo].[MailStores]
SET [EntryId] = @entryId
WHERE [InventoryId] = @inventoryId
";

      Qex
        .ReturnsNothing()
        .WithText(sql)
        .AddStringParameter("@entryId", entryId)
        .AddIntParameter("@inventoryId", inventoryId)
        .Execute();
    }

    private static MailStore ParseMailStore(DbDataReader r)
    {
      return new MailStore
      {
        InventoryId = r.GetInt32("InventoryId"),
        SourceId    = r.GetInt32("SourceId"),
        IsCached    = r.GetBoolean("IsCached"),
        CachePath   = r.GetString("CachePath"),
        Created     = r.GetDateTime("Created"),
        Format      = r.GetString("Format"),
      };
    }

    /// <summary>
    /// Maps the GetMailStoreData row; a NULL EntryId becomes an empty string, so callers always get
    /// a non-null EntryId.
    /// </summary>
    private static MailStoreData ParseMailStoreData(DbDataReader r)
    {
      return new MailStoreData
      {
        ContainerId  = r.GetInt32("Id"),
        FileName     = r.GetString("Filename"),
        FileCategory = r.GetInt32("FileCat"),
        IsDecrypted  = r.GetBoolean("Decrypted"),
        Level        = r.GetInt32("Lvl"),
        IsCached     = r.GetBoolean("IsCached"),
        CachePath    = r.GetString("CachePath"),
        Directory    = r.GetString("Path"),
        FileType     = r.GetInt32("FIleType"),
        EntryId      = r.GetStringNullable("EntryId") ?? string.Empty
      };
    }
  }
}
