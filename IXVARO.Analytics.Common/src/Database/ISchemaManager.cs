/*
 * Describes versioned schema management: install, stored procedure and upgrade script sets, plus
 * checking, installing, upgrading and reading the schema version of a given database.
 */
namespace IXVARO.Analytics.Common.Database
{
    public interface ISchemaManager
    {
        int CurrentSchemaVersion { get; }
        ScriptCollection InstallScripts { get; }
        ScriptCollection StoredProcedures { get; }
        ScriptCollection UpgradeScripts { get; }

        bool IsSchemaInstalled(IDatabase database);
        void InstallSchema(IDatabase database);
        int UpgradeSchema(IDatabase database);
        int GetSchemaVersion(IDatabase database);
    }
}
