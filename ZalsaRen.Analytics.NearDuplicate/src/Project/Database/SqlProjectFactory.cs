/*
 * Creates SqlProject instances, each with one repository of every kind over a single database, and
 * loads their settings. Schema install and upgrade go through an injected schema manager.
 * Installing a project also stores an initial hash method and thresholds, so a newly installed
 * database reads back those values rather than the repository fallbacks.
 */
using System;

using IXVARO.Analytics.Common.Database;


namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
    public class SqlProjectFactory : IProjectFactory
    {
        private readonly ISchemaManager _schemaManager;

        public SqlProjectFactory(ISchemaManager schemaManager)
        {
            if (schemaManager == null)
                throw new ArgumentNullException(nameof(schemaManager));

            _schemaManager = schemaManager;
        }

        /// <summary>
        /// The interface path returns the same object as the public Create.
        /// </summary>
        IProject IProjectFactory.Create(IDatabase database) => Create(database);

        public IPolarisProject Create(IDatabase database)
        {
            var settingsRepository = new SettingsRepository(database);
            var ingestionRepository = new IngestionRepository(database);
            var indexingRepository = new IndexingRepository(database);
            var groupingRepository = new GroupingRepository(database);
            var deletionRepository = new DeletionRepository(database);
            var exportRepository = new ExportRepository(database);
            ISimilarityRepository similarityRepository = new SimilarityRepository(database);
            // Every repository gets the database object exactly as given; unlike the MinHash
            // factory, this path applies no retry wrapper and no schema version check.
            var polarisProject = Create(
                database,
                settingsRepository,
                ingestionRepository,
                indexingRepository,
                groupingRepository,
                deletionRepository,
                exportRepository,
                similarityRepository
            );

            return polarisProject;
        }

        public SqlProject Create(
            IDatabase database,
            ISettingsRepository settingsRepository,
            IIngestionRepository ingestionRepository,
            IIndexingRepository indexingRepository,
            IGroupingRepository groupingRepository,
            IDeletionRepository deletionRepository,
            IExportRepository exportRepository,
            ISimilarityRepository similarityRepository
        )
        {
            var polarisProject = new SqlProject(
                settingsRepository,
                ingestionRepository,
                indexingRepository,
                groupingRepository,
                deletionRepository,
                exportRepository,
                similarityRepository
            );

            // Must run before the project is returned, since the cached hash method and thresholds
            // stay at type defaults until it loads them.
            polarisProject.Initialize();

            return polarisProject;
        }

        /// <summary>
        /// Defaults: cluster threshold 70, family threshold 85, MD5 hashing, and -1 as the size
        /// limit for precise comparison.
        /// </summary>
        public void InstallProject(IDatabase database) => InstallPolarisProject(
            database,
            70,
            85,
            HashType.MD5,
            -1
        );

        public void InstallPolarisProject(
            IDatabase database, 
            byte clusterThreshold, 
            byte familyThreshold, 
            HashType hashType, 
            int fastComparisonThreshold
        )
        {
            _schemaManager.InstallSchema(database);

            // The cast holds because Create(IDatabase) always returns the SqlProject built by the
            // overload below.
            var project = (SqlProject) Create(database);

            project.SetHashMethod(hashType);
            // Runs after the schema install so that the settings table exists. Thresholds over 100
            // throw here, after the schema has already been installed.
            project.SetThresholds(clusterThreshold, familyThreshold, fastComparisonThreshold);
        }

        public int UpgradeSchema(IDatabase database)
        {
            var newVersion = _schemaManager.UpgradeSchema(database);

            // Same mapping as the MinHash factory: a positive upgrade result reports the current
            // version, and anything else gives -1.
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
