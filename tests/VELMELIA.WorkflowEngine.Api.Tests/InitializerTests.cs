using System;
using System.IO;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Api;
using VELMELIA.WorkflowEngine.Common;
using Xunit;

namespace VELMELIA.WorkflowEngine.Api.Tests
{
    /// <summary>
    /// The tests point the static settings path at a temp file and put it back in Dispose.
    /// </summary>
    public class InitializerTests : IDisposable
    {
        /// <summary>
        /// The folder is not created here. Writing the configuration file must create it.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "wfe049-" + Guid.NewGuid().ToString("N"));
        private readonly string OriginalPath = WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile;

        public InitializerTests()
        {
            // Redirecting the static path keeps these tests away from the real settings file.
            WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile = Path.Combine(Folder, "broker.json");
        }

        public void Dispose()
        {
            WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile = OriginalPath;
            // Tests that never write the file leave no folder behind.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        [Fact]
        public void ConfigurationFileIsWrittenAndReadBack()
        {
            var initializer = new WorkflowEngineRoot().GetInitializer();
            Assert.False(initializer.LocalConfigurationSettingsFileExists());

            initializer.CreateUpdateConfigurationFile(new LocalConfigurationFileInitializationSettings(
                new DbConnector("127.0.0.1", "WorkflowMaster", "wfuser", "secret", SqlAuthenticationMode.Sql)));

            Assert.True(initializer.LocalConfigurationSettingsFileExists());
            var settings = initializer.GetLocallyStoredSettings();
            Assert.Equal("127.0.0.1", settings.Server);
            Assert.Equal("WorkflowMaster", settings.Database);
            Assert.Equal("secret", settings.Password);
            Assert.Equal(SqlAuthenticationMode.Sql, settings.AuthMode);
        }

        [Fact]
        public void ExistingFileIsKeptUnlessOverwriteIsAskedAndAMissingFileIsReported()
        {
            var initializer = new WorkflowEngineRoot().GetInitializer();
            // Reading before any file exists throws, and the message names the missing path.
            var missing = Assert.Throws<ConfigurationFileException>(() => initializer.GetLocallyStoredSettings());
            Assert.Contains(WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile, missing.Message);

            initializer.CreateUpdateConfigurationFile(new LocalConfigurationFileInitializationSettings(new DbConnector("first", "Db", "u", "p", SqlAuthenticationMode.Sql)));
            var windows = new DbConnector("second", "Db2", "", "", SqlAuthenticationMode.Windows);
            // Without OverwriteLocalConfigurationFileIfExists the second write is ignored, so the
            // first server stays.
            initializer.CreateUpdateConfigurationFile(new LocalConfigurationFileInitializationSettings(windows));
            Assert.Equal("first", initializer.GetLocallyStoredSettings().Server);

            initializer.CreateUpdateConfigurationFile(new LocalConfigurationFileInitializationSettings(windows) { OverwriteLocalConfigurationFileIfExists = true });
            var settings = initializer.GetLocallyStoredSettings();
            Assert.Equal("second", settings.Server);
            Assert.Equal(SqlAuthenticationMode.Windows, settings.AuthMode);
        }

        [Fact]
        public void EmptyConnectorIsRejectedBeforeAnyDatabaseWork()
        {
            var initializer = new WorkflowEngineRoot().GetInitializer();
            // DbConnector.Empty is refused by every entry point before any connection is tried.
            Assert.Throws<InvalidRepositoryConnectorException>(() => initializer.WorkflowRepositoryExists(DbConnector.Empty));
            Assert.Throws<InvalidRepositoryConnectorException>(() => initializer.CreateWorkflowRepository(DbConnector.Empty));
            Assert.Throws<InvalidRepositoryConnectorException>(() => new WorkflowEngineRoot().GetManager(DbConnector.Empty));
        }
    }
}
