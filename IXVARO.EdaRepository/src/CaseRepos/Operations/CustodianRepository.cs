/*
 * Reads and writes custodian rows in the Custodians table through a shared QueryExecutor. Full
 * rows are mapped to Custodian objects by ParseCustodian. Lookups and existence checks by name
 * first pass the input through Custodian.FormatCustodianName. Operations on id lists write the
 * integers straight into IN or VALUES clauses in the SQL text. New custodians either get their Id
 * from the database and an Order one past the current maximum, or have both set explicitly through
 * IDENTITY_INSERT. GetTableChecksum condenses the table, optionally joined to Sources, into a
 * single averaged checksum string.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using System.Data.Common;

namespace IXVARO.EdaRepository.CaseRepos.Operations;

internal sealed class CustodianRepository : ICustodianRepository
{
    /// <summary>
    /// Shared executor that every method builds and runs its statement on.
    /// </summary>
    private readonly QueryExecutor Qex;

    internal CustodianRepository(QueryExecutor qex)
    {
        Qex = qex;
    }

    #region Public Methods

    public bool CustodianExists(string name)
    {
        // Normalised the same way as in GetCustodianByName before the exact comparison.
        name = Custodian.FormatCustodianName(name);
        // CASE WHEN EXISTS yields 1 or 0 rather than a row count, so count is never above 1.
        // NOLOCK lets the check see uncommitted rows.
        int count = Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[Custodians] WITH(NOLOCK) 
    WHERE [Name] = @name
) THEN 1 ELSE 0 END AS IsEmpty;
")
            .AddStringParameter("@name", name)
            .Execute();

        return count > 0;
    }

    public void DeleteCustodians(IEnumerable<int> custodianIdsToDelete)
    {
        // Returning early avoids building an empty IN () list, which is not valid T-SQL.
        if (custodianIdsToDelete.IsNullOrEmpty()) return;

        // The ids are integers joined into the text, so [3, 8] becomes IN (3,8).
        string queryToExecute = $"DELETE FROM [dbo].[Custodians] WHERE [Id] IN ({string.Join(",", custodianIdsToDelete)})";

        Qex.ReturnsNothing()
            .WithText(queryToExecute)
            .Execute();
    }

    public IEnumerable<string> GetAllCustodianNames()
    {
        var queryResults = Qex.ReturnsCollection<string>()
            .WithText(@"SELECT [Name] FROM [dbo].[Custodians]")
            .Execute();

        // Sorted in memory with the default string comparer, not by the database.
        return queryResults.OrderBy(x => x);
    }

    public IDictionary<int, string> GetAllCustodianNamesWithId()
    {
        // Maps each row's Id to its Name, in no particular order.
        return Qex.ReturnsCollection(r => (r.GetInt32("Id"), r.GetString("Name")))
            .WithText(@"SELECT [Id], [Name] FROM [dbo].[Custodians]")
            .Execute()
            .ToDictionary(k => k.Item1, v => v.Item2);
    }

    public ICollection<Custodian> GetAllCustodians()
    {
        // There is no ORDER BY, so rows come back in whatever order the server returns.
        return Qex.ReturnsCollection(ParseCustodian)
            .WithText(@"
SELECT [Id], [Name], [Description], [Creator], [Created], [LastMod], [Order], [UfdrPhoneNumbers]
FROM [dbo].[Custodians]
")
            .Execute();
    }

    public int GetCountOfCustodians()
    {
        return Qex.ReturnsScalar<int>()
            .WithText(@"SELECT COUNT(*) FROM [dbo].[Custodians]")
            .Execute();
    }

    public int GetCountOfCustodiansThatStartWithName(string custodianNameStartsWith)
    {
        return Qex.ReturnsScalar<int>()
            .WithText(@"
SELECT COUNT([Id]) FROM [dbo].[Custodians]
WHERE [Name] LIKE @custodianNameStart
")
            .AddStringParameter("@custodianNameStart", custodianNameStartsWith + "%")
            .Execute();
    }

    public Custodian? GetCustodianById(int custodianId)
    {
        var custodian = Qex.ReturnsScalar(ParseCustodian)
            .WithText(@"
SELECT [Id], [Name], [Description], [Creator], [Created], [LastMod], [Order], [UfdrPhoneNumbers]
FROM [dbo].[Custodians]
WHERE [Id] = @custodianId
")
            .AddIntParameter("@custodianId", custodianId)
            .Execute();

        return custodian;
    }

    public Custodian? GetCustodianByName(string name)
    {
        // Normalised the same way as in CustodianExists before the exact comparison.
        name = Custodian.FormatCustodianName(name);
        var custodian = Qex.ReturnsScalar(ParseCustodian)
            .WithText(@"
SELECT [Id], [Name], [Description], [Creator], [Created], [LastMod], [Order], [UfdrPhoneNumbers]
FROM [dbo].[Custodians]
WHERE [Name] = @name
")
            .AddStringParameter("@name", name)
            .Execute();

        return custodian;
    }

    public ICollection<Custodian> GetCustodiansByIds(IEnumerable<int> custodianIDs)
    {
        // An empty list is returned instead of sending SQL with an empty IN () list.
        if (custodianIDs.IsNullOrEmpty())
        {
            return new List<Custodian>(0);
        }

        string query = $@"
SELECT [Id], [Name], [Description], [Creator], [Created], [LastMod], [Order], [UfdrPhoneNumbers]
FROM [dbo].[Custodians]
WHERE [Id] IN ({string.Join(",", custodianIDs)})
";

        // The row estimate is the input count, which includes repeated ids even though IN returns
        // each row once.
        var custodians = Qex.ReturnsCollection(ParseCustodian)
            .WithText(query)
            .WithEstimatedNumberReturnedRows(custodianIDs.Count())
            .Execute();

        return custodians;
    }

    public ICollection<Custodian> GetCustodiansForExport(int exportId)
    {
        // The inner DISTINCT collapses a custodian that appears across many export items into one
        // row. The outer query then sorts the result by name.
        var custodians = Qex.ReturnsCollection(ParseCustodian)
            .WithText(@"
SELECT d.[Id], d.[Name], d.[Description], d.[Creator], d.[Created], d.[LastMod], d.[Order], d.[UfdrPhoneNumbers]
FROM (
    SELECT DISTINCT c.[Id], c.[Name], c.[Description], c.[Creator], c.[Created], c.[LastMod], c.[Order], c.[UfdrPhoneNumbers]
    FROM [dbo].[ExportItems] AS ei
    INNER JOIN [dbo].[InventoryItems] AS ii ON ii.[Id] = ei.[InventoryItemID]
    INNER JOIN [dbo].[Custodians] AS c ON c.[Id] = ii.[CustodianId]
    WHERE ei.[ExportID] = @exportId
    ) AS d
ORDER BY d.[Name]
")
            .AddIntParameter("@exportId", exportId)
            .Execute();

        return custodians;
    }

    public IEnumerable<Custodian> GetCustodiansForImportSession(int importSessionId)
    {
        // DISTINCT collapses several sources in the session that point to the same custodian. The
        // result has no ORDER BY.
        var custodians = Qex.ReturnsCollection(ParseCustodian)
            .WithText(@"
SELECT DISTINCT c.[Id], c.[Name], c.[Description], c.[Creator], c.[Created], c.[LastMod], c.[Order], c.[UfdrPhoneNumbers]
FROM [dbo].[Custodians] c
JOIN [dbo].[Sources] s ON s.[InventoryCstdnId] = c.[Id]
WHERE s.[ImportSessionId] = @importSessionId
")
            .AddIntParameter("@importSessionId", importSessionId)
            .Execute();

        return custodians;
    }

    public string? GetTableChecksum(bool withCustodians = false)
    {
        string query;
        // With Sources joined, a custodian with no sources still contributes one row through the
        // LEFT OUTER JOIN, with nulls in the Sources columns.
        if (withCustodians)
        {
            query = @"
SELECT AVG(CAST(BINARY_CHECKSUM(*) AS FLOAT)) AS CHKSUMVALUE 
FROM [dbo].[Custodians] c WITH (NOLOCK)
LEFT OUTER JOIN [dbo].[Sources] s WITH (NOLOCK)
ON c.[Id]=s.[InventoryCstdnId];
";
        }
        else
        {
            query = @"
SELECT AVG(CAST(BINARY_CHECKSUM(*) AS FLOAT)) AS CHKSUMVALUE FROM [dbo].[Custodians] WITH (NOLOCK);
";
        }

        // On an empty table AVG is NULL, which comes back as DBNull. Its ToString is an empty
        // string, so the result is "" rather than null.
        var hash = Qex.ReturnsScalar(r => r.GetValue(0)?.ToString() ?? string.Empty)
            .WithText(query)
            .Execute();

        return hash;
    }

    public Custodian? InsertCustodianIfNotExists(Custodian custodian)
    {
        // For a new name, the row is inserted with Order set to MAX + 1 (1 on an empty table, via
        // COALESCE) and OUTPUT returns it. For an existing name, only UfdrPhoneNumbers and LastMod
        // are overwritten, and the stored row is returned with its Description and Creator
        // unchanged. The name is compared as given, without FormatCustodianName. An empty Creator
        // falls back to the current OS user name.
        return Qex.ReturnsScalar(ParseCustodian)
            .WithText(@"
BEGIN
    IF NOT EXISTS(SELECT * FROM [dbo].[Custodians] WHERE [Name] = @name)
	BEGIN
	    INSERT INTO [dbo].[Custodians] ([Order], [Name], [Description], [Creator], [LastMod], [UfdrPhoneNumbers])
		OUTPUT INSERTED.[Id], INSERTED.[Name], INSERTED.[Description], INSERTED.[Creator], INSERTED.[Created], INSERTED.[LastMod], INSERTED.[Order], INSERTED.[UfdrPhoneNumbers]
		SELECT COALESCE(MAX([Order]), 0) + 1, @name, @description, @creator, GETUTCDATE(), @ufdrPhoneNumbers 
        FROM [dbo].[Custodians]
    END
	ELSE
	BEGIN
        UPDATE [dbo].[Custodians] SET [UfdrPhoneNumbers] = @ufdrPhoneNumbers, [LastMod] = GETUTCDATE() WHERE [Name] = @name
	    SELECT [Id], [Name], [Description], [Creator], [Created], [LastMod], [Order], [UfdrPhoneNumbers]
		FROM [dbo].[Custodians]
		WHERE [Name] = @name
    END
END
")
            .AddStringParameter("@name", custodian.Name)
            .AddStringParameter("@description", custodian.Description ?? string.Empty)
            .AddStringParameter("@creator", string.IsNullOrEmpty(custodian.Creator) ? Environment.UserName : custodian.Creator)
            .AddStringParameter("@ufdrPhoneNumbers", custodian.UfdrPhoneNumbers)
            .Execute();
    }

    public void InsertCustodianWithId(int id, int order, string name, string description, string creator)
    {
        // IDENTITY_INSERT ON is needed so the explicit Id can be written into the identity column.
        // DeletePending starts at 0 and UfdrPhoneNumbers starts empty.
        Qex.ReturnsNothing()
            .WithText(@"
SET IDENTITY_INSERT [dbo].[Custodians] ON
INSERT INTO [dbo].[Custodians] ([Id], [Order], [Name], [DeletePending], [Description], [Creator], [Created], [LastMod], [UfdrPhoneNumbers])
VALUES (@id, @order, @name, 0, @description, @creator, GETUTCDATE(), GETUTCDATE(), '')
")
            .AddIntParameter("@id", id)
            .AddIntParameter("@order", order)
            .AddStringParameter("@name", name)
            .AddStringParameter("@description", description)
            .AddStringParameter("@creator", creator)
            .Execute();
    }

    public Custodian? RenameCustodian(int custodianId, string newName)
    {
        // OUTPUT returns the row after the rename. newName is not passed through
        // FormatCustodianName, and LastMod is left unchanged.
        return Qex.ReturnsScalar(ParseCustodian)
            .WithText(@"
UPDATE [dbo].[Custodians]
SET [Name] = @newName
OUTPUT INSERTED.[Id], INSERTED.[Name], INSERTED.[Description], INSERTED.[Creator], INSERTED.[Created], INSERTED.[LastMod], INSERTED.[Order], INSERTED.[UfdrPhoneNumbers]
WHERE [Id] = @custodianId
")
            .AddStringParameter("@newName", newName)
            .AddIntParameter("@custodianId", custodianId)
            .Execute();
    }

    public void UpdateCustodianOrder(IDictionary<int, int> valuesToUpdate)
    {
        // Each pair becomes a VALUES row joined to Custodians by Id. For example, {4:1, 9:2} gives
        // (4,1) and (9,2), and ids missing from the table are ignored. Callers must pass at least
        // one pair, because an empty VALUES list is not valid T-SQL.
        string values = string.Join("," + Environment.NewLine, valuesToUpdate.Select(x => $"({x.Key.ToString()},{x.Value.ToString()})"));
        string query = $@"
UPDATE c
SET c.[Order] = tt.[Order]
FROM [dbo].[Custodians] c
JOIN (
    VALUES 
{values}
) tt ([Id], [Order])
    ON tt.[Id] = c.[Id]
";

        Qex.ReturnsNothing()
            .WithText(query)
            .Execute();
    }

    public void UpdateCustodianUfdrPhoneNumbers(int custodianId, string ufdrPhoneNumbers)
    {
        // LastMod is stamped with UTC time as well, like the existing-name branch of
        // InsertCustodianIfNotExists.
        Qex.ReturnsNothing()
            .WithText(@"UPDATE [dbo].[Custodians] 
SET [UfdrPhoneNumbers] = @ufdrPhoneNumbers, [LastMod] = GETUTCDATE()
WHERE [Id] = @custodianId")
            .AddStringParameter("@ufdrPhoneNumbers", ufdrPhoneNumbers)
            .AddIntParameter("@custodianId", custodianId)
            .Execute();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Every full-row query must select all eight of these columns under these names.
    /// </summary>
    private static Custodian ParseCustodian(DbDataReader r)
    {
        return new Custodian()
        {
            Id = r.GetInt32("Id"),
            Name = r.GetString("Name"),
            Description = r.GetString("Description"),
            Creator = r.GetString("Creator"),
            Created = r.GetDateTime("Created"),
            LastMod = r.GetDateTime("LastMod"),
            Order = r.GetInt32("Order"),
            UfdrPhoneNumbers = r.GetString("UfdrPhoneNumbers"),
        };
    }
    #endregion
}
