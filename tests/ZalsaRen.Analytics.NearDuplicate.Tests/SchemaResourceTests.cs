using System;
using System.Linq;
using System.Xml.Schema;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Sql;
using Xunit;

namespace ZalsaRen.Analytics.NearDuplicate.Tests
{
    public class SchemaResourceTests
    {
        [Fact]
        public void SchemaManagersFindTheirEmbeddedScriptsAndLegacyStatements()
        {
            // The legacy upgrade steps PolarisSchemaManager asks for by type, up to the file's version.
            var statements = PolarisSchemaManager.GetSqlStatements();
            // The file declares version 5, so the upgrades run from v2-v3 through v4-v5.
            Assert.Equal(5, statements.SchemaVersion);
            foreach (var type in new[] { "v2-v3-Upgrade", "v3-v4-Upgrade", "v4-v5-Upgrade" })
                Assert.Contains("[Polaris].[VersionHistory]", statements.Single(s => s.Type == type).GetCommand(Target.SqlServer));

            // Each manager takes only the script under its own resource folder.
            var polaris = new PolarisSchemaManager().InstallScripts.Single();
            Assert.Equal("ZalsaRen.Analytics.NearDuplicate.Sql.MasterInstall.Create.sql", polaris.Name);
            Assert.Contains("CREATE PROCEDURE [Polaris].[DocSet_Create]", polaris.Sql);
            var minHash = new MinHashSchemaManager();
            Assert.Equal("ZalsaRen.Analytics.NearDuplicate.MinHash.Sql.MasterInstall.Create.sql", minHash.InstallScripts.Single().Name);
            Assert.Contains("CREATE PROCEDURE [NearDupe].[Insert_Documents]", minHash.InstallScripts.Single().Sql);
            Assert.Equal(0, minHash.CurrentSchemaVersion);
        }

        [Fact]
        public void StatementFileIsCheckedAgainstItsSchema()
        {
            // The namespace must match the schema's, or the document is not validated against it.
            const string head = "<Statements Version='5' xmlns='urn:ProjectSqlStatements'>";
            var read = SqlStatementCollection.ReadXml(head +
                "<Statement Name='a' Type='t'><Command Target='Default'>SELECT 1</Command></Statement>" +
                "<Statement Name='b' Type='t'><Reference Source='a' /></Statement></Statements>");
            // A Reference takes its command from the named statement, so b returns a's text. A
            // Default command also serves SqlServer.
            Assert.Equal("SELECT 1", read.Single(s => s.Name == "b").GetCommand(Target.SqlServer));

            // Oracle is not an allowed Target value in the schema.
            Assert.Throws<XmlSchemaValidationException>(() => SqlStatementCollection.ReadXml(head +
                "<Statement Name='a' Type='t'><Command Target='Oracle'>SELECT 1</Command></Statement></Statements>"));
            // Type is required, so a statement without it fails validation.
            Assert.Throws<XmlSchemaValidationException>(() => SqlStatementCollection.ReadXml(head +
                "<Statement Name='a'><Command Target='Default'>SELECT 1</Command></Statement></Statements>"));
        }
    }
}
