using System;
using System.Collections.Generic;
using System.Linq;
using DbUp.Builder;
using IXVARO.SchemaManager;
using IXVARO.SchemaManager.Case;
using IXVARO.SchemaManager.Database;
using IXVARO.SchemaManager.DbUpEngine;
using IXVARO.SchemaManager.FileTypeManagement;
using IXVARO.SchemaManager.Management;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace IXVARO.SchemaManager.Tests
{
    public class SchemaManagerTests
    {
        /// <summary>
        /// The fakes ignore the connector, so no server at this address is ever contacted.
        /// </summary>
        private static readonly DbConnector Connector = new DbConnector("127.0.0.1", "Ftm", "", "", SqlAuthenticationMode.Windows);

        [Fact]
        public void FileTypeManagementStatusFollowsConnectionDatabaseSchemaAndPendingScripts()
        {
            // The checks run in order: connection (throws), database, schema, then pending
            // scripts. The first failing check decides the status.
            Assert.Throws<CannotConnectException>(() => Manager(new FakeDatabase(canConnect: false), new FakeMigrations()).GetMigrationStatus());
            Assert.Equal(MigrationStatus.CreateRequired, Manager(new FakeDatabase(databaseExists: false), new FakeMigrations()).GetMigrationStatus());
            Assert.Equal(MigrationStatus.CreateRequired, Manager(new FakeDatabase(), new FakeMigrations { SchemaExistsValue = false }).GetMigrationStatus());
            Assert.Equal(MigrationStatus.MigrationRequired, Manager(new FakeDatabase(), new FakeMigrations { UpToDate = false }).GetMigrationStatus());
            Assert.Equal(MigrationStatus.UpToDate, Manager(new FakeDatabase(), new FakeMigrations()).GetMigrationStatus());
        }

        [Fact]
        public void CreateAndMigrateRunOnlyFromTheStatusTheyExpect()
        {
            var upToDate = new FakeMigrations();
            // Migrate refuses any status but MigrationRequired, and the message names the actual
            // status.
            var error = Assert.Throws<InvalidSchemaStatusException>(() => Manager(new FakeDatabase(), upToDate).Migrate());
            Assert.Contains("UpToDate", error.Message);
            Assert.Throws<InvalidSchemaStatusException>(() => Manager(new FakeDatabase(), upToDate).CreateFileTypeManagement());
            // Neither fake was called, so the status is checked before any work.
            Assert.Equal(0, upToDate.Migrated + upToDate.Created);

            var pending = new FakeMigrations { UpToDate = false };
            Manager(new FakeDatabase(), pending).Migrate();
            Assert.Equal(1, pending.Migrated);

            var missing = new FakeMigrations { SchemaExistsValue = false };
            Manager(new FakeDatabase(), missing).CreateFileTypeManagement();
            Assert.Equal(1, missing.Created);
        }

        [Fact]
        public void ScriptAndCodeMigrationNamesCarryTheirVersions()
        {
            // The folders _00._30._00 give version 0.30.0, and the leading 026 gives script
            // version 26. ScriptName is the part after the version folders.
            var script = ResourceParser.Parse("IXVARO.SchemaManager.Case.Scripts.Migration.IXVARO._00._30._00.026_999_AddColumn.sql");
            Assert.Equal(new Version(0, 30, 0), script.ApplicationVersion);
            Assert.Equal(26, script.ScriptVersion);
            Assert.Equal("026_999_AddColumn.sql", script.ScriptName);

            var code = new NamedMigration("Fix", 41);
            // Code migrations use version 0.0.0, a three-digit version and "_999_", so 41 becomes
            // "041".
            Assert.Equal("_00._00._00.041_999_Fix", code.GetMigrationIdentifier());
            // The identifier must parse back to the same version for ordering against scripts.
            Assert.Equal(41, ResourceParser.Parse(code.GetMigrationIdentifier()).ScriptVersion);
        }

        [Fact]
        public void EmbeddedSchemaScriptsAreFoundOrderedAndVersioned()
        {
            // A new case runs the IXVARO, Explore and near-native scripts in the order queued, though
            // "Explore" sorts before "IXVARO" by name; only the near-native script is journaled.
            var caseCreate = new CompositeScriptCollection(new[] { CaseMigrationManager.IxvaroCreateCollection,
                CaseMigrationManager.ExploreCreateCollection, CaseMigrationManager.NearNativeMigrationCollection }).GetScripts();
            var dbUp = new UpgradeConfiguration();
            // DbUp's default sorter and comparer are used, as the runner would use them.
            var ordered = dbUp.ScriptSorter.Sort(caseCreate, dbUp.ScriptNameComparer).ToList();
            Assert.Equal(new[]
            {
                "IXVARO.SchemaManager.Case.Scripts.Create.IXVARO._00._00._00.001_000_CreateIxvaroCase.sql",
                "IXVARO.SchemaManager.Case.Scripts.Create.Explore._00._00._00.001_000_CreateExploreCase.sql",
                "IXVARO.SchemaManager.NearNativeImaging.Scripts.Migration._00._00._00.001_000_CreateImaging.sql"
            }, ordered.Select(s => s.Name));
            // Only the near-native script goes into the journal. The create scripts are not
            // recorded.
            Assert.Equal(new[] { false, false, true }, ordered.Select(OptionalJournalingSqlScript.IsJournalable));
            Assert.Contains("CREATE TABLE [dbo].[tblDoc]", ordered[0].Contents);
            Assert.Contains("CREATE TABLE [dbo].[InventoryItems]", ordered[1].Contents);
            Assert.Contains("CREATE PROCEDURE [dbo].[DeleteDocumentsForJobId]", ordered[1].Contents);

            // Latest versions come from the migration scripts (and a case's code migrations).
            Assert.Equal(1, new ManagementMigrationManager(null).GetLatestSchemaVersion());
            Assert.Equal(1, new CaseMigrationManager(null, new Migrations()).GetLatestSchemaVersion());
            // A code migration with a higher version raises the case's latest version above its
            // scripts'.
            Assert.Equal(162, new CaseMigrationManager(null, new Migrations(new NamedMigration("FamilySize", 162))).GetLatestSchemaVersion());
        }

        private static FileTypeManagementSchemaManager Manager(FakeDatabase database, FakeMigrations migrations)
            => new FileTypeManagementSchemaManager(Connector, database, migrations);

        private sealed class NamedMigration : CodeMigration
        {
            public NamedMigration(string name, int version) : base(name, version) { }

            public override void Execute() { }
        }

        private sealed class Migrations : ICodeMigrationProvider
        {
            private readonly CodeMigration[] migrations;

            public Migrations(params CodeMigration[] migrations) => this.migrations = migrations;

            public IEnumerable<CodeMigration> GetCodeMigrations() => migrations;
        }

        /// <summary>
        /// Counts Migrate and Create calls so tests can check which one ran, and how often.
        /// </summary>
        private sealed class FakeMigrations : IFileTypeManagementMigrationManager
        {
            public bool SchemaExistsValue { get; set; } = true;
            public bool UpToDate { get; set; } = true;
            public int Created { get; private set; }
            public int Migrated { get; private set; }

            public bool IsUpToDate(DbConnector connector) => UpToDate;
            public void Migrate(DbConnector connector) => Migrated++;
            public void Create(DbConnector connector) => Created++;
            public bool SchemaExists(DbConnector connector) => SchemaExistsValue;
        }

        /// <summary>
        /// Only Test is expected to be called. Any other member throws, failing a test that reaches
        /// it.
        /// </summary>
        private sealed class FakeDatabase : IDatabaseManager
        {
            private readonly bool canConnect;
            private readonly bool databaseExists;

            public FakeDatabase(bool canConnect = true, bool databaseExists = true)
            {
                this.canConnect = canConnect;
                this.databaseExists = databaseExists;
            }

            /// <summary>
            /// The database-exists flag only matters when the connection succeeds. A refused
            /// connection carries an exception.
            /// </summary>
            public ConnectionTestResult Test(DbConnector connector)
                => new ConnectionTestResult(new DbConnectionTestResult(canConnect, databaseExists, canConnect ? null : new Exception("refused")));

            public void CreateDatabase(DbConnector connector, int growthFactorMb = 0) => throw new NotSupportedException();
            public void DeleteTable(DbConnector connector, string schema, string table) => throw new NotSupportedException();
            public int GetCaseSchemaVersion(DbConnector connector) => throw new NotSupportedException();
            public ICollection<string> GetLegacyCaseCodeMigration(DbConnector connector) => throw new NotSupportedException();
            public int GetManagementSchemaVersion(DbConnector connector) => throw new NotSupportedException();
            public void SetCaseSchemaVersion(DbConnector connector, int schemaVersion) => throw new NotSupportedException();
            public void SetManagementSchemaVersion(DbConnector connector, int schemaVersion) => throw new NotSupportedException();
            public bool TableExists(DbConnector connector, string table) => throw new NotSupportedException();
            public void SetCaseInitialSchemaVersion(DbConnector connector, int schemaVersion) => throw new NotSupportedException();
        }
    }
}
