/*
 * Front end for a case database: it checks the current state before creating a case and delegates
 * creation, versions and schema probes to ICaseMigrationManager. GetSchemaState classifies the
 * database by whether the IXVARO and Explore probe tables exist, and when both do, it compares the
 * stored version with the latest available one.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.SchemaManager.Database;

namespace IXVARO.SchemaManager.Case
{
    internal sealed class CaseSchemaManager : SchemaManager, ICaseSchemaManager
    {
        public CaseSchemaManager(DbConnector databaseConnector,
            IDatabaseManager databaseManager,
            ICaseMigrationManager caseMigrationManager) : base(databaseConnector, databaseManager,
            caseMigrationManager)
        {
            this.caseMigrationManager = caseMigrationManager;
        }

        private readonly ICaseMigrationManager caseMigrationManager;

        public void CreateCase()
        {
            // Creation goes ahead only when the status is CreateRequired.
            ValidateSchemeStatus(MigrationStatus.CreateRequired);
            caseMigrationManager.Create(DatabaseConnector);
        }

        public int GetSchemaVersion()
        {
            return DatabaseManager.GetCaseSchemaVersion(DatabaseConnector);
        }

        public int GetLatestSchemaVersion()
        {
            return caseMigrationManager.GetLatestSchemaVersion();
        }

        protected override SchemaState GetSchemaState()
        {
            bool ixvaroExists = caseMigrationManager.IxvaroSchemaExists(DatabaseConnector);
            bool exploreExists = caseMigrationManager.ExploreSchemaExists(DatabaseConnector);

            // Both probes have already run, so the non-short-circuit & gives the same result as
            // &&.
            if (exploreExists & ixvaroExists)
            {
                // Equal versions count as Exists. For example, stored 12 and latest 12 gives
                // Exists, while stored 13 and latest 12 gives NewerThanProgramVersion.
                if (GetSchemaVersion() <= GetLatestSchemaVersion())
                {
                    return SchemaState.Exists;
                }

                return SchemaState.NewerThanProgramVersion;
            }

            // Exactly one of the two schemas is present.
            if (exploreExists | ixvaroExists)
            {
                return SchemaState.Incomplete;
            }

            return SchemaState.Missing;
        }
    }
}
