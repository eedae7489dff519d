/*
 * Migration outcomes reported to callers of GetMigrationStatus.
 */
namespace IXVARO.SchemaManager
{
    public enum MigrationStatus
    {
        ProgramUpdateRequired,

        UpToDate,

        MigrationRequired,

        CreateRequired
    }
}
