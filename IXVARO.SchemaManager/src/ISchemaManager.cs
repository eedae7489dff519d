/*
 * Common public operations: run a migration and report the migration status.
 */
namespace IXVARO.SchemaManager
{
    public interface ISchemaManager
    {
        void Migrate();
        MigrationStatus GetMigrationStatus();
    }
}
