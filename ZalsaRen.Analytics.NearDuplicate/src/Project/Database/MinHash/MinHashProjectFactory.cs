/*
 * Opens MinHash projects against a database after checking that the schema is installed and not
 * older than the schema manager's current version. Schema install, upgrade and presence checks are
 * all delegated to that same schema manager.
 */
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.NearDuplicate.Exceptions;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database.MinHash
{
    public class MinHashProjectFactory : IMinHashProjectFactory
    {
        private readonly ISchemaManager _schemaManager;

        public MinHashProjectFactory(
            ISchemaManager schemaManager
        )
        {
            _schemaManager = schemaManager;
        }

        /// <summary>
        /// The non-generic factory path uses fingerprint length 200, shingle size 3 and threshold
        /// 0.85.
        /// </summary>
        IProject IProjectFactory.Create(IDatabase database) => Create(database, 200, 3, 0.85f);

        public IMinHashProject Create(IDatabase database, int fingerprintLength, int shingleSize, float threshold)
        {
            if (!SchemaIsInstalled(database))
                throw new SchemaNotFoundException();

            var schemaVersion = _schemaManager.GetSchemaVersion(database);

            if (schemaVersion < _schemaManager.CurrentSchemaVersion)
                throw new SchemaVersionException(schemaVersion, _schemaManager.CurrentSchemaVersion);

            // Wrapped only after the schema checks, so those checks use the plain database while
            // all four repositories share the retrying wrapper.
            database = new AutoRetryDatabase(database);

            return new MinHashProject(
                new MinHashIngestionRepository(database),
                new MinHashDeletionRepository(database),
                new MinHashIndexingRepository(database),
                new MinHashGroupRepository(database),
                fingerprintLength,
                shingleSize,
                threshold
            );
        }

        public void InstallProject(IDatabase database)
        {
            _schemaManager.InstallSchema(database);
        }

        public int UpgradeSchema(IDatabase database)
        {
            var newVersion = _schemaManager.UpgradeSchema(database);

            // A positive result from the upgrade is reported as the current schema version; zero
            // or less becomes -1.
            if (newVersion > 0)
                return _schemaManager.CurrentSchemaVersion;

            return -1;
        }

        public bool SchemaIsInstalled(IDatabase database)
        {
            return _schemaManager.IsSchemaInstalled(database);
        }
    }
}
