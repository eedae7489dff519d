/*
 * Fetches the Lotus Notes account, group or rule row stored for one inventory item, each from its
 * own table keyed by InventoryId. Every getter sends one parameterised SELECT through the shared
 * QueryExecutor and maps the row with a matching static parser, which reads InventoryId as an int
 * and the other columns as nullable strings.
 */
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Emails;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
  internal sealed class LotusNotesRepository : ILotusNotesRepository
  {
    private readonly QueryExecutor Qex;

    internal LotusNotesRepository(QueryExecutor qex)
    {
      Qex = qex;
    }

    public LotusNotesAccount GetAccountForInventoryItem(int inventoryItemId)
    {
      const string sql = @"
SELECT [InventoryId], [Author], [Name], [LoginName], [Server], [Protocol] 
FROM [dbo].[LotusNotesAccounts]
WHERE [InventoryId] = @inventoryId
";

      // ReturnsScalar hands the row to ParseLotusNotesAccount and yields one object, not a
      // collection.
      return Qex
        .ReturnsScalar(ParseLotusNotesAccount)
        .WithText(sql)
        .AddIntParameter("@inventoryId", inventoryItemId)
        .Execute();
    }

    public LotusNotesGroup GetGroupForInventoryItem(int inventoryItemId)
    {
      const string sql = @"
SELECT [InventoryId], [ListName], [ListDescription], [ListOwner], [GroupType]
FROM [dbo].[LotusNotesGroups]
WHERE [InventoryId] = @inventoryId
";

      // Same lookup pattern as the account query, against LotusNotesGroups.
      return Qex
        .ReturnsScalar(ParseLotusNotesGroup)
        .WithText(sql)
        .AddIntParameter("@inventoryId", inventoryItemId)
        .Execute();
    }

    public LotusNotesRule GetRuleForInventoryItem(int inventoryItemId)
    {
      const string sql = @"
SELECT [InventoryId], [Actions], [Conditions], [Exceptions], [IsEnabled]
FROM [dbo].[LotusNotesRules]
WHERE [InventoryId] = @inventoryId
";

      return Qex
        .ReturnsScalar(ParseLotusNotesRule)
        .WithText(sql)
        .AddIntParameter("@inventoryId", inventoryItemId)
        .Execute();
    }

    /// <summary>
    /// The column names read here must match those in the account SELECT; InventoryId is the only
    /// column read as non-nullable.
    /// </summary>
    private static LotusNotesAccount ParseLotusNotesAccount(DbDataReader r)
    {
      return new LotusNotesAccount
      {
        InventoryId = r.GetInt32("InventoryId"),
        Author      = r.GetStringNullable("Author"),
        Name        = r.GetStringNullable("Name"),
        LoginName   = r.GetStringNullable("LoginName"),
        Server      = r.GetStringNullable("Server"),
        Protocol    = r.GetStringNullable("Protocol")
      };
    }

    private static LotusNotesGroup ParseLotusNotesGroup(DbDataReader r)
    {
      return new LotusNotesGroup
      {
        InventoryId     = r.GetInt32("InventoryId"),
        ListName        = r.GetStringNullable("ListName"),
        ListDescription = r.GetStringNullable("ListDescription"),
        ListOwner       = r.GetStringNullable("ListOwner"),
        GroupType       = r.GetStringNullable("GroupType"),
      };
    }

    /// <summary>
    /// IsEnabled is read with GetStringNullable like the text columns rather than as a boolean, so
    /// LotusNotesRule receives it as a string.
    /// </summary>
    private static LotusNotesRule ParseLotusNotesRule(DbDataReader r)
    {
      return new LotusNotesRule
      {
        InventoryId = r.GetInt32("InventoryId"),
        Actions     = r.GetStringNullable("Actions"),
        Conditions  = r.GetStringNullable("Conditions"),
        Exceptions  = r.GetStringNullable("Exceptions"),
        IsEnabled   = r.GetStringNullable("IsEnabled")
      };
    }
  }
}
