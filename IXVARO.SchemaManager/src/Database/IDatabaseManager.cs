/*
 * Declares the database operations the schema managers rely on: creating a database, probing
 * tables, and reading or writing case and management schema versions. The case migration manager
 * also reads legacy code-migration keys and sets the initial case version through it.
 */
using VELMELIA.GenUtils.Sql;
using System.Collections.Generic;

namespace IXVARO.SchemaManager.Database
{
    internal interface IDatabaseManager
    {
        void CreateDatabase(DbConnector connector, int growthFactorMb = 0);

        void DeleteTable(DbConnector connector, string schema, string table);

        int GetCaseSchemaVersion(DbConnector connector);

        ICollection<string> GetLegacyCaseCodeMigration(DbConnector connector);

        int GetManagementSchemaVersion(DbConnector connector);

        void SetCaseSchemaVersion(DbConnector connector, int schemaVersion);
        void SetManagementSchemaVersion(DbConnector connector, int schemaVersion);

        bool TableExists(DbConnector connector, string table);

        ConnectionTestResult Test(DbConnector connector);

        void SetCaseInitialSchemaVersion(DbConnector connector, int schemaVersion);
    }
}
