using System;
using EdaIntegrationContract;
using EdaIntegrationContract.OCR;
using EdaIntegrationContract.OCR.Vintasoft;
using Ixvaro.EdaIntegration.EDLConversion;
using Ixvaro.EdaIntegration.Ocr;
using IXVARO.Eda;
using IXVARO.Eda.Config;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Management;
using Moq;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace Ixvaro.EdaIntegration.Tests
{
    public class FaultTests
    {
        [Fact]
        public void CaseCreationRefusesATakenNameBeforeAndAfterTheEngineTriesIt()
        {
            var caseDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "002-" + Guid.NewGuid().ToString("N"));
            var env = new Mock<IEdaEnvironment>();
            var ixvaro = EdaIntegrationTests.TurboImport(env);
            try
            {
                env.Setup(e => e.CaseListings.CaseExistsByName("Taken")).Returns(true);
                var listed = Assert.Throws<EdaApiException>(() => ixvaro.Cases.Create("Taken", caseDir, databaseConnectionString: "Server=127.0.0.1;Database=x"));
                Assert.Contains("[Taken] already exists", listed.Message);

                // A case database left behind without a listing shows up as a schema state mismatch.
                env.Setup(e => e.Management.CreateCase(It.IsAny<DbConnector>(), It.IsAny<CaseCreateOptions>()))
                    .Throws(new SchemaMigrationException("expected CreateRequired, but found UpToDate"));
                var database = Assert.Throws<EdaApiException>(() => ixvaro.Cases.Create("Orphan", caseDir, databaseConnectionString: "Server=127.0.0.1;Database=x"));
                Assert.Contains("[Orphan] already exists", database.Message);
                env.Verify(e => e.CaseListings.AttachCase(It.IsAny<IEdaCase>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>()), Times.Never);
            }
            finally
            {
                System.IO.Directory.Delete(caseDir, true);
            }
        }

        [Fact]
        public void OcrSettingsOutsideWhatTheCaseAllowsAreRefused()
        {
            var properties = new CaseProperties();
            var ocr = new OcrManager(EdaIntegrationTests.Case(properties));

            // Only Expervision and Abbyy are valid for a case by default.
            var vintasoft = ocr.GetOcrEngine<IVintasoftOcrEngine>();
            Assert.Throws<InvalidOcrEngineException>(() => ocr.SetActiveOcrEngine(vintasoft));
            Assert.Equal(EdaOcrConfiguration.OcrEngines.Expervision, properties.OcrEngineId);
            Assert.Throws<InvalidOcrEngineException>(() => ocr.GetOcrEngine<IOcrEngine>());

            Assert.Throws<EdaApiException>(() => ocr.Properties.MaxOcrAgents = 1000);
            ocr.Properties.MaxOcrAgents = 999;
            ocr.UpdateProperties();
            Assert.Equal("999", properties.MaxOcrAgents);
        }

        [Fact]
        public void UnreadableSettingsAndAnUnreachableManagementServerStopTheJob()
        {
            var ini = new MemoryIni();
            ini.SetString("DEDUP_SETTINGS", "DEDUP_ActiveHash", "SHA1");
            var bad = Assert.Throws<IniSerializationException>(() => EDLSettings.Create("EDLoaderCaseConfig.ini", ini));
            Assert.Contains("DEDUP_ActiveHash", bad.Message);

            // Nothing listens on port 1: the connection error comes back as the driver gives it.
            var refused = Record.Exception(() => new EdaIntegration().ConnectToTurboImport("Server=127.0.0.1,1;Database=Mgmt;User Id=sa;Password=pw;Connect Timeout=2"));
            Assert.IsType<Microsoft.Data.SqlClient.SqlException>(refused);
        }
    }
}
