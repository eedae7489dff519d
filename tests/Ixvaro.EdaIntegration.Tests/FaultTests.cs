/*
 * Tests of the integration layer's refusal paths. Most build their subject over Moq mocks of the
 * environment, case or export, trigger one bad input or state, and check the thrown exception's
 * message. Several also verify that the mocked engine received no unwanted call. The case-creation
 * and export tests each make their own uniquely named temp folder and remove it in finally. The
 * connection test needs the real SQL client driver and a local port that refuses connections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EdaIntegrationContract;
using EdaIntegrationContract.Exports;
using EdaIntegrationContract.OCR;
using EdaIntegrationContract.OCR.Vintasoft;
using Ixvaro.EdaIntegration.EDLConversion;
using Ixvaro.EdaIntegration.Ocr;
using IXVARO.Eda;
using IXVARO.Eda.Config;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Management;
using IXVARO.EdaData.Indexing;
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
            // The "N" Guid format gives a folder name unique to this run, so repeated runs never
            // share a case folder.
            var caseDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "002-" + Guid.NewGuid().ToString("N"));
            var env = new Mock<IEdaEnvironment>();
            // Moq applies setups when a member is invoked, so setups added to env after this call
            // still govern what Create sees.
            var ixvaro = EdaIntegrationTests.TurboImport(env);
            try
            {
                // The listing already reports the name, so Create refuses before the engine is
                // asked to build anything.
                env.Setup(e => e.CaseListings.CaseExistsByName("Taken")).Returns(true);
                var listed = Assert.Throws<EdaApiException>(() => ixvaro.Cases.Create("Taken", caseDir, databaseConnectionString: "Server=127.0.0.1;Database=x"));
                Assert.Contains("[Taken] already exists", listed.Message);

                // A case database left behind without a listing shows up as a schema state mismatch.
                env.Setup(e => e.Management.CreateCase(It.IsAny<DbConnector>(), It.IsAny<CaseCreateOptions>()))
                    .Throws(new SchemaMigrationException("expected CreateRequired, but found UpToDate"));
                // "Orphan" has no CaseExistsByName setup, so Moq answers false and the listing
                // check passes; the engine's schema mismatch is then reported under the same
                // "already exists" wording.
                var database = Assert.Throws<EdaApiException>(() => ixvaro.Cases.Create("Orphan", caseDir, databaseConnectionString: "Server=127.0.0.1;Database=x"));
                Assert.Contains("[Orphan] already exists", database.Message);
                // A creation that failed in the engine must not be attached to the case listing.
                env.Verify(e => e.CaseListings.AttachCase(It.IsAny<IEdaCase>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<string>(), It.IsAny<bool>()), Times.Never);
            }
            finally
            {
                // A recursive delete removes whatever Create wrote into the folder.
                System.IO.Directory.Delete(caseDir, true);
            }
        }

        [Fact]
        public void OcrSettingsOutsideWhatTheCaseAllowsAreRefused()
        {
            var properties = new CaseProperties();
            // The manager wraps a case built from this CaseProperties object, so the test reads
            // properties directly to see whether a refused setting reached the case.
            var ocr = new OcrManager(EdaIntegrationTests.Case(properties));

            // Only Expervision and Abbyy are valid for a case by default.
            var vintasoft = ocr.GetOcrEngine<IVintasoftOcrEngine>();
            // A refused engine change leaves OcrEngineId at its default, as the next assertion
            // shows.
            Assert.Throws<InvalidOcrEngineException>(() => ocr.SetActiveOcrEngine(vintasoft));
            Assert.Equal(EdaOcrConfiguration.OcrEngines.Expervision, properties.OcrEngineId);
            // Asking for the base engine interface is refused as well.
            Assert.Throws<InvalidOcrEngineException>(() => ocr.GetOcrEngine<IOcrEngine>());

            // 1000 is refused and 999 accepted. The value reaches CaseProperties only after
            // UpdateProperties, and it is stored there as the string "999".
            Assert.Throws<EdaApiException>(() => ocr.Properties.MaxOcrAgents = 1000);
            ocr.Properties.MaxOcrAgents = 999;
            ocr.UpdateProperties();
            Assert.Equal("999", properties.MaxOcrAgents);
        }

        [Fact]
        public void UnreadableSettingsAndAnUnreachableManagementServerStopTheJob()
        {
            // An INI held in memory, so no file is read or written.
            var ini = new MemoryIni();
            ini.SetString("DEDUP_SETTINGS", "DEDUP_ActiveHash", "SHA1");
            // Create refuses "SHA1" for this key, and the exception message names the key.
            var bad = Assert.Throws<IniSerializationException>(() => EDLSettings.Create("EDLoaderCaseConfig.ini", ini));
            Assert.Contains("DEDUP_ActiveHash", bad.Message);

            // Nothing listens on port 1: the connection error comes back as the driver gives it.
            var refused = Record.Exception(() => new EdaIntegration().ConnectToTurboImport("Server=127.0.0.1,1;Database=Mgmt;User Id=sa;Password=pw;Connect Timeout=2"));
            // IsType requires the exact type, so this also shows the driver's exception is not
            // wrapped.
            Assert.IsType<Microsoft.Data.SqlClient.SqlException>(refused);
        }

        [Fact]
        public void StartQueuesANewExportAndRefusesOneStillProcessing()
        {
            // The export directory does not exist yet; Start is expected to create it.
            var dir = Path.Combine(Path.GetTempPath(), "002-" + Guid.NewGuid().ToString("N"));
            var export = new IXVARO.EdaData.Exports.Export { ID = 7, Name = "Prod", State = IXVARO.EdaData.ExportState.New };
            export.SetExportConfig(new IXVARO.Eda.Models.ExportConfig { ExportDirectory = dir });
            // DefaultValue.Mock makes unset members such as ExportModel return nested mocks, which
            // chained setups like c.ExportModel.GetExport(7) need.
            var edaCase = new Mock<IEdaCase> { DefaultValue = DefaultValue.Mock };
            edaCase.Setup(c => c.Properties).Returns(new CaseProperties());
            edaCase.Setup(c => c.ExportModel.GetExport(7)).Returns(export);
            var exports = new Exports.ExportManager(null, edaCase.Object);
            try
            {
                // A New export is queued once, and its export directory is created.
                exports.Start(7);
                edaCase.Verify(c => c.ExportModel.QueueExportJob(export, true, 0), Times.Once);
                Assert.True(Directory.Exists(dir));

                // The mock keeps returning this same object, so changing its State is enough to
                // make the next Start see an export still being processed.
                export.State = IXVARO.EdaData.ExportState.Processing;
                var running = Assert.Throws<EdaApiException>(() => exports.Start(7));
                Assert.Contains("already being processed", running.Message);
                // Still Times.Once: the refused Start queued nothing more.
                edaCase.Verify(c => c.ExportModel.QueueExportJob(export, true, 0), Times.Once);
            }
            finally
            {
                // The guard keeps Delete from throwing if the directory was never created.
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void IndexedFieldsTakenFromAnotherCaseAreSavedToTheCase()
        {
            // The other case excludes Custodian; this case starts with no exclusions.
            var other = new Indexing.IndexProperties(new CaseProperties { ExcludedIndexFields = IndexItemFields.Custodian });
            var caseProperties = new CaseProperties { ExcludedIndexFields = 0 };
            var properties = new Indexing.IndexProperties(caseProperties);

            // Taking another case's indexed-field set marks reindexing as required, and CopyTo
            // writes the resulting exclusions back into the case's own properties.
            properties.IndexedFields = other.IndexedFields;
            properties.CopyTo(caseProperties);

            Assert.True(properties.ReindexingRequired);
            Assert.Equal(IndexItemFields.Custodian, caseProperties.ExcludedIndexFields);
        }

        [Fact]
        public void ProcessingCountLeavingOutExcludedDocumentsSubtractsOnlyTheirOwnCriticalErrors()
        {
            // 10 errors, 2 of them critical; excluded documents add 3 more errors, all critical.
            var edaCase = new Mock<IEdaCase> { DefaultValue = DefaultValue.Mock };
            // The mock's answer depends on its arguments: 2 when any exception types are given
            // (the critical ones), 10 otherwise, plus 3 when errors of excluded documents are
            // included. It matches only calls whose last argument is false.
            edaCase.Setup(c => c.ExceptionsModel.CountFilteredExceptions(It.IsAny<IEnumerable<IXVARO.EdaData.EdaExceptionType>>(), It.IsAny<IEnumerable<IXVARO.EdaData.Exceptions.ExceptionFilter>>(), It.IsAny<bool>(), false))
                .Returns((IEnumerable<IXVARO.EdaData.EdaExceptionType> types, IEnumerable<IXVARO.EdaData.Exceptions.ExceptionFilter> filters, bool withExcluded, bool excludeItems)
                    => (types.Any() ? 2 : 10) + (withExcluded ? 3 : 0));
            var manager = new Exceptions.UnifiedExceptionManager(null, edaCase.Object);

            // Expected 8 is the 10 errors less the 2 critical ones. The excluded documents' 3
            // errors are all critical, so counting them on both sides leaves the difference
            // unchanged (13 - 5 is also 8).
            var count = manager.Count(new Exceptions.UnifiedExceptionFilter { ExceptionFilter = new Exceptions.ExceptionFilter { IncludeExceptionsForExcludedDocuments = false } });

            Assert.Equal(8, count);
        }

        [Fact]
        public void ExportErrorsExpandedWithoutAnExportExceptionKeepTheirOwnMessages()
        {
            // Local factory for a mocked export error with a fixed id and message.
            IExportError Error(int id, string message)
            {
                var error = new Mock<IExportError>();
                error.Setup(e => e.Id).Returns(id);
                error.Setup(e => e.Message).Returns(message);
                return error.Object;
            }
            var export = new Mock<IExport> { DefaultValue = DefaultValue.Mock };
            // With no export-level exception, the expansion falls back to the individual errors.
            export.Setup(e => e.Exception).Returns((Exception)null);
            // Only a call with exactly these arguments returns the two errors; any other call gets
            // Moq's empty default. The assertions therefore also confirm that the expansion asks
            // with them.
            export.Setup(e => e.Errors.All(null, false)).Returns(new[]
            {
                Error(1, "Export failed for \"a.pdf\". Reason: locked"),
                Error(2, "Export failed for \"b.msg\". Reason: missing")
            });

            var records = Exceptions.UnifiedException.FromExportExpanded(export.Object);

            Assert.Equal(new[] { "Export failed for \"a.pdf\". Reason: locked", "Export failed for \"b.msg\". Reason: missing" }, records.Select(r => r.Message));
            // The file reference is the quoted name inside each message, for example a.pdf from
            // "Export failed for \"a.pdf\"".
            Assert.Equal(new[] { "a.pdf", "b.msg" }, records.Select(r => r.FileReference));
        }
    }
}
