/*
 * Prepares the DbUp journal table before any engine uses it: it creates a non-default schema when
 * needed, moves a clashing primary key name off another table, and creates the journal table with
 * Id, ScriptName and Applied columns if it is missing. Each step checks first, so repeated calls
 * leave existing objects alone.
 */
using DbUp.Engine;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;

namespace IXVARO.SchemaManager.DbUpEngine;

internal sealed class Journal
{
    private const string DEFAULT_SCHEMA = "dbo";
    public static void EnsureJournalTableExists(
        DbConnector connector, 
        string schema = DEFAULT_SCHEMA,
        string table = "SchemaVersions")
    {
        var qex = QueryStart.WithDatabase(connector);

        if (DEFAULT_SCHEMA != schema)
        {
            EnsureSchemaExists(qex, schema);
        }

        // Runs before CREATE TABLE because the new table's key would be named PK_SchemaVersions_Id
        // when the journal is called SchemaVersions, and SQL Server constraint names must be
        // unique within a schema.
        FixConstraintName(qex, schema, table);

        var sql = $@"
IF (NOT EXISTS (SELECT * 
                FROM INFORMATION_SCHEMA.TABLES 
                WHERE TABLE_SCHEMA = @TableSchema 
                AND  TABLE_NAME = @TableName))
BEGIN
    CREATE TABLE [{EscapeIdentifier(schema)}].[{EscapeIdentifier(table)}] (
        [Id] INT IDENTITY(1,1) NOT NULL 
            CONSTRAINT [PK_{EscapeIdentifier(table)}_Id] PRIMARY KEY,
        [ScriptName] NVARCHAR(255) not null,
        [Applied] DATETIME NOT NULL
    )
END
";

        var result = qex
            .ReturnsNothing()
            .WithText(sql)
            .AddStringParameter("@TableSchema", schema)
            .AddStringParameter("@TableName", table)
            .Execute();

        Log.Info($"{nameof(EnsureJournalTableExists)} result: {result}");
    }

    private static void EnsureSchemaExists(QueryExecutor qex, string schema = DEFAULT_SCHEMA)
    {
        // CREATE SCHEMA must open its own batch, so it runs as dynamic SQL inside the existence
        // check, with the name passed through QUOTENAME.
        var sql = @"
IF NOT EXISTS (SELECT * FROM sys.schemas WHERE name = @Schema)
BEGIN
DECLARE @CreateSql NVARCHAR(MAX) = N'CREATE SCHEMA ' + QUOTENAME(@Schema) + N' AUTHORIZATION [dbo]';
EXEC (@CreateSql);
END
";

        var result = qex
            .ReturnsNothing()
            .WithText(sql)
            .AddStringParameter("@Schema", schema)
            .Execute();

        Log.Info($"{nameof(EnsureSchemaExists)} result: {result}");
    }

    /// <summary>
    /// Need to fix some of the constraint names due to Primary PK naming conflict
    /// </summary>
    private static void FixConstraintName(QueryExecutor qex, string schema, string table)
    {
        var searchSql = $@"
SELECT TABLE_NAME 
FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS
WHERE CONSTRAINT_NAME = 'PK_SchemaVersions_Id'
    AND NOT TABLE_NAME = @TableName
    AND TABLE_SCHEMA = @TableSchema
";

        var altTableName = qex
            .ReturnsScalar<string>()
            .WithText(searchSql)
            .AddStringParameter("@TableName", table)
            .AddStringParameter("@TableSchema", schema)
            .Execute();

        // No other table in that schema holds the name (null or blank result), so nothing changes.
        if (string.IsNullOrWhiteSpace(altTableName))
        {
            return;
        }

        // The constraint is dropped and re-added as PK_<thatTable>_Id on Id; for a table named Old
        // it becomes PK_Old_Id.
        qex
            .ReturnsNothing()
            .WithText("ALTER TABLE [" + EscapeIdentifier(schema) + "].[" + EscapeIdentifier(altTableName) + "] DROP CONSTRAINT [PK_SchemaVersions_Id];")
            .Execute();

        var xsql = $@"
ALTER TABLE [{EscapeIdentifier(schema)}].[{EscapeIdentifier(altTableName)}] 
ADD CONSTRAINT [PK_{EscapeIdentifier(altTableName)}_Id] 
    PRIMARY KEY CLUSTERED ([Id] ASC);
";
        qex
            .ReturnsNothing()
            .WithText(xsql)
            .Execute();

        Log.Info("Fixed 'PK_SchemaVersions_Id' confict");
    }

    /// <summary>
    /// Doubles closing brackets for bracket-quoted names, so a]b becomes a]]b; null stays null.
    /// </summary>
    private static string EscapeIdentifier(string name)
    {
        return name?.Replace("]", "]]");
    }
}
