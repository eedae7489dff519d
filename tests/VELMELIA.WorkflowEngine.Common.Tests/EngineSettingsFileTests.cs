using System;
using System.IO;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using Xunit;

namespace VELMELIA.WorkflowEngine.Common.Tests
{
    public class EngineSettingsFileTests : IDisposable
    {
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "wfe036-" + Guid.NewGuid().ToString("N"));
        private readonly string OriginalPath = WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile;

        public EngineSettingsFileTests()
        {
            // The standard file name is used, placed in a temp folder.
            WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile = Path.Combine(Folder, WorkflowEnginePaths.WorkflowEngineSettingsFilename);
        }

        public void Dispose()
        {
            WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile = OriginalPath;
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        [Fact]
        public void SavedSettingsReadBackAndThePasswordIsNotStoredPlain()
        {
            var settings = ConfigurationFactory.Instance.GetWorkflowEngineSettings(false);
            // The password contains "|" so the round trip covers a non-alphanumeric character.
            settings.Connector = new DbConnector("127.0.0.1", "WorkflowMaster", "wfuser", "p4ss|word", SqlAuthenticationMode.Sql);
            settings.Save();

            var fileText = File.ReadAllText(WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile);
            // The password must not appear in plain text in the file, yet it still loads back
            // below.
            Assert.DoesNotContain("p4ss|word", fileText);
            // The auth mode is written as its enum name, not its number.
            Assert.Contains("\"AuthMode\": \"Sql\"", fileText);

            var loaded = ConfigurationFactory.Instance.GetWorkflowEngineSettings();
            Assert.Equal("127.0.0.1", loaded.Server);
            Assert.Equal("WorkflowMaster", loaded.Database);
            Assert.Equal("wfuser", loaded.Login);
            Assert.Equal("p4ss|word", loaded.Password);
            Assert.Equal(new DbConnector("127.0.0.1", "WorkflowMaster", "wfuser", "p4ss|word", SqlAuthenticationMode.Sql), loaded.Connector);
        }

        [Fact]
        public void MissingFileOrFieldsGiveTheDefaults()
        {
            // With no file, the strings default to empty, Password is null and AuthMode takes the
            // enum default.
            var fromNothing = ConfigurationFactory.Instance.GetWorkflowEngineSettings();
            Assert.Equal(string.Empty, fromNothing.Server);
            Assert.Equal(string.Empty, fromNothing.Database);
            Assert.Equal(default(SqlAuthenticationMode), fromNothing.AuthMode);
            Assert.Null(fromNothing.Password);

            Directory.CreateDirectory(Folder);
            // Fields missing from the JSON take defaults. Login comes back empty, not null.
            File.WriteAllText(WorkflowEnginePaths.WorkflowEngineSettingsConfigurationFile, "{ \"Server\": \"db1\", \"AuthMode\": \"Windows\" }");
            var partial = ConfigurationFactory.Instance.GetWorkflowEngineSettings();
            Assert.Equal("db1", partial.Server);
            Assert.Equal(SqlAuthenticationMode.Windows, partial.AuthMode);
            Assert.Equal(string.Empty, partial.Login);
        }
    }
}
