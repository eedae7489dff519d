using System.Linq;
using System.Reflection;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.EmailThreading.Sql;
using Xunit;

namespace ZalsaRen.Analytics.EmailThreading.Tests
{
    public class SchemaResourceTests
    {
        [Fact]
        public void SchemaManagerFindsTheEmbeddedInstallScript()
        {
            // The manager InstallThreadingSchema and UpgradeSchema build, up to the point where they
            // would open a connection.
            var manager = (ISchemaManager)typeof(SchemaManager).GetMethod("ConstructSchemaManager", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            // Single means exactly one embedded .sql must sit under this manager's resource
            // folder. A second script there would fail the test.
            var script = manager.InstallScripts.Single();
            Assert.Equal("ZalsaRen.Analytics.EmailThreading.Sql.MasterInstall.Create.sql", script.Name);
            // The check goes past the name to the content, so the resource must actually load as
            // text.
            Assert.Contains("CREATE PROCEDURE [Threading].[Name_Upsert]", script.Sql);
            Assert.Empty(manager.StoredProcedures);
            Assert.Equal(0, manager.CurrentSchemaVersion);
        }
    }
}
