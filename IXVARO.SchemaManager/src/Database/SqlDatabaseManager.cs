/*
 * Performs database administration over SQL Server for the schema manager: creating a database,
 * dropping a table, probing connections and tables, listing legacy migration labels, and reading
 * or raising schema version numbers kept as name/value rows in the CaseProperties and
 * EdaSharedProperties tables. Every method opens its own query from the connector it is given, so
 * no state is held between calls.
 */
using VELMELIA.GenUtils.Sql;
using System.Collections.Generic;

namespace IXVARO.SchemaManager.Database;

internal sealed class SqlDatabaseManager : IDatabaseManager
{
    public void CreateDatabase(DbConnector connector, int growthFactorMb = 0)
    {
        // Existence is checked through the target database itself; the creation is then sent
        // through master, since the target does not exist yet.
        var exists = new SqlDatabase(connector).DatabaseExists();
        if (exists)
        {
            return;
        }
        var serverConnection = connector.GetServerConnection();
        serverConnection.CreateDatabase(connector.Database, growthFactorMb);
    } 

    public void DeleteTable(DbConnector connector, string schema, string table)
    {
        // Table names can't be parameters, so the DROP is built as dynamic SQL with QUOTENAME; a
        // missing table does nothing. Null schema or table become empty strings, which match no
        // table.
        var sql = @"
IF (EXISTS (SELECT * 
            FROM INFORMATION_SCHEMA.TABLES 
            WHERE TABLE_SCHEMA = @TableSchema 
            AND  TABLE_NAME = @TableName))
BEGIN
    DECLARE @DropSql NVARCHAR(MAX) = N'DROP TABLE ' + QUOTENAME(@TableSchema) + N'.' + QUOTENAME(@TableName);
    EXEC (@DropSql);
END
";
        QueryStart.WithDatabase(connector).ReturnsNothing().WithText(sql)
            .AddStringParameter("@TableSchema", schema ?? string.Empty)
            .AddStringParameter("@TableName", table ?? string.Empty)
            .Execute();
    }

    public int GetCaseSchemaVersion(DbConnector connector)
    {
        return GetSchemaVersion(connector, tableName: "CaseProperties");
    }

    public ICollection<string> GetLegacyCaseCodeMigration(DbConnector connector)
    {
        // Labels starting with an underscore are skipped; an empty label passes the filter, a NULL
        // label does not.
        const string MIGRATION_SQL = @"
SELECT [Label]
FROM [dbo].[Migrations]
WHERE LEFT([Label], 1) <> '_'
";

        var migrationItems = QueryStart.WithDatabase(connector)
            .ReturnsCollection(r => r.GetString(0))
            .WithText(MIGRATION_SQL)
            .Execute();

        return migrationItems;
    }

    public int GetManagementSchemaVersion(DbConnector connector)
    {
        return GetSchemaVersion(connector, tableName: "EdaSharedProperties");
    }

    public void SetCaseInitialSchemaVersion(DbConnector connector, int schemaVersion)
    {
        SetSchemaVersion(connector, tableName: "CaseProperties",  "InitialSchemaVersion", schemaVersion);
    }

    public void SetCaseSchemaVersion(DbConnector connector, int schemaVersion)
    {
        SetSchemaVersion(connector, tableName: "CaseProperties", "SchemaVersion", schemaVersion);
    }

    public void SetManagementSchemaVersion(DbConnector connector, int schemaVersion)
    {
        SetSchemaVersion(connector, tableName: "EdaSharedProperties", "SchemaVersion", schemaVersion);
    }

    public bool TableExists(DbConnector connector, string table)
    {
        return QueryStart.WithDatabase(connector).AsAdmin().TableExists(table);
    }

    public ConnectionTestResult Test(DbConnector connector)
    {
        var result = QueryStart.WithDatabase(connector).AsAdmin().TestConnection();
        return new ConnectionTestResult(result);
    }

    #region helpers
    private static int GetSchemaVersion(DbConnector connector, string tableName)
    {
        var qex = QueryStart.WithDatabase(connector);

        // A missing properties table reads as version 0 rather than an error.
        if (!qex.AsAdmin().TableExists(tableName))
        {
            return 0;
        }

        // The one-row derived table supplies a default of 0, so a missing SchemaVersion row also
        // yields 0; an existing value goes through VARCHAR(MAX) to INT, matching the NTEXT text
        // that SetSchemaVersion writes. Example: stored '12' returns 12, no row returns 0.
        var sql = @"
SELECT 
	COALESCE(
		CONVERT(INT, CONVERT(VARCHAR(MAX), [props].[Value]))
		, [df].[Value]) as [Value]
FROM 
(
	SELECT @Name AS [Name], 0 AS [Value]
) AS [df] 
LEFT JOIN [dbo].[" + tableName + @"] [props]
	ON [props].[Name] = [df].[Name]
WHERE [df].[Name] = @Name
";

        return qex.ReturnsScalar<int>().WithText(sql).AddStringParameter("Name", "SchemaVersion").Execute();
    }

    #pragma warning disable CA1822 // Mark members as static
    /// <summary>
    /// The version only ever rises: with 5 stored, passing 3 changes nothing and passing 7 writes
    /// '7'; a missing name is inserted.
    /// </summary>
    private void SetSchemaVersion(DbConnector connector, string tableName, string name, int version)
    #pragma warning restore CA1822 // Mark members as static
    {
        // NOTE: "MERGE" has been used to make the operation atomic
        var sql = @"
MERGE [dbo].[" + tableName + @"] AS TARGET
USING (
	SELECT 
		@Name AS [Name]
		, @Value AS [Value]
		, CONVERT(NTEXT, CONVERT(NVARCHAR(MAX), @Value)) AS [ValueText]
) AS SOURCE 
	ON (TARGET.[Name] = SOURCE.[Name])
WHEN MATCHED AND CONVERT(INT, CONVERT(VARCHAR(MAX), [TARGET].[Value])) < [SOURCE].[Value]
	THEN 
		UPDATE SET [TARGET].[Value] = [SOURCE].[ValueText]
WHEN NOT MATCHED BY TARGET
	THEN 
		INSERT ([Name], [Value]) 
		VALUES ([SOURCE].[Name], [SOURCE].[ValueText]);
";

        QueryStart.WithDatabase(connector)
            .ReturnsNothing()
            .WithText(sql)
            .AddStringParameter("Name", name)
            .AddIntParameter("Value", version)
            .Execute();
    }

#endregion
}
