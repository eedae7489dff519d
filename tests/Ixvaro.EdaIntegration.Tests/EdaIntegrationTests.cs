using System;
using System.IO;
using System.Linq;
using EdaIntegrationContract.Case;
using EdaIntegrationContract.Exceptions;
using EdaIntegrationContract.OCR;
using EdaIntegrationContract.OCR.Abbyy;
using Ixvaro.EdaIntegration.EDLConversion;
using Ixvaro.EdaIntegration.Exceptions;
using Ixvaro.EdaIntegration.Exports;
using Ixvaro.EdaIntegration.Ocr;
using IXVARO.Eda;
using IXVARO.Eda.Config;
using IXVARO.Eda.Management;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Management;
using Moq;
using VELMELIA.GenUtils.Sql;
using Xunit;

namespace Ixvaro.EdaIntegration.Tests
{
    /// <summary>
    /// The jobs of the integration API that need no SQL Server: the engine's case and environment
    /// models are faked only where they would go to the database.
    /// </summary>
    public class EdaIntegrationTests
    {
        /// <summary>
        /// The INI file sits beside the test binaries, so the settings test reads known starting
        /// values from it.
        /// </summary>
        private static readonly string EdlIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EDLoaderCaseConfig.ini");

        /// <summary>
        /// Only Properties is set up; other members of the mock return Moq's default values.
        /// </summary>
        internal static IEdaCase Case(CaseProperties properties)
        {
            var edaCase = new Mock<IEdaCase>();
            edaCase.Setup(c => c.Properties).Returns(properties);
            return edaCase.Object;
        }

        /// <summary>A TurboImport connection over an environment whose case creation records its options.</summary>
        internal static TurboImportRoot TurboImport(Mock<IEdaEnvironment> env)
        {
            // DefaultValue.Mock makes unset nested members such as Management return mocks rather
            // than null, so ApiEnvironment can walk them.
            env.DefaultValue = DefaultValue.Mock;
            env.Setup(e => e.SharedProperties).Returns(new EdaSharedProperties());
            return new TurboImportRoot(new ApiEnvironment(CaseProcessingType.TurboImport, env.Object));
        }

        [Fact]
        public void EdlSettingsAreReadFromTheEdloaderIniAndSavedBackUnderTheirKeys()
        {
            // MemoryIni keys values as "SECTION|KEY", as the assertions after Save show.
            var ini = new MemoryIni(EdlIni);
            var settings = EDLSettings.Create(EdlIni, ini);
            Assert.Equal(2, settings.Action);
            Assert.Equal(4097, settings.EmailHashFields);
            Assert.Equal("(GMT-05:00) Eastern Time (US & Canada)", settings.GeneralTimeZone);
            Assert.Equal(1, settings.ActiveHash);
            Assert.Equal(".\\edloader.pwdfile.txt", settings.GeneralPasswordFile);

            settings.ActiveHash = 2;
            settings.NistServer = "127.0.0.1";
            settings.Save();
            Assert.Equal("2", ini.Values["DEDUP_SETTINGS|DEDUP_ActiveHash"]);
            Assert.Equal("127.0.0.1", ini.Values["NIST_SETTINGS|NIST_Server"]);

            // A new read from the same INI shows that changed values persist and that
            // EmailHashFields, which was not changed, keeps its loaded value.
            var reread = EDLSettings.Create(EdlIni, ini);
            Assert.Equal(2, reread.ActiveHash);
            Assert.Equal("127.0.0.1", reread.NistServer);
            Assert.Equal(4097, reread.EmailHashFields);
        }

        [Fact]
        public void ExportFieldsAndTheMetadataSelectFollowTheReaderMode()
        {
            var fields = new ExportManager(null, Case(new CaseProperties())).AllFields.ToList();
            // The integration field list must have exactly as many entries as the engine's export
            // document field list.
            Assert.Equal(IXVARO.Eda.Processes.Export.ExportDocument.AllFields.Count(), fields.Count);
            Assert.Contains(fields, f => f.Name == "Custodian" && f.Alias == "Custodian");

            // Kept in the first commit but marked obsolete as an error, so it is reached by name.
            var generator = typeof(ReaderMode).Assembly.GetType("Ixvaro.EdaIntegration.Exports.MetadataSelectGenerator");
            // Generate is a static method, so it is invoked with a null target.
            string Select(ReaderMode mode) => (string)generator.GetMethod("Generate").Invoke(null, new object[] { mode });
            var documents = Select(ReaderMode.Document);
            var export = Select(ReaderMode.Export);
            Assert.StartsWith("SELECT", documents);
            Assert.DoesNotContain("[ex]", documents);
            // This regex catches a comma left after the last selected column, just before FROM.
            Assert.DoesNotMatch(@",\s*FROM", documents);
            Assert.Contains("[ex].[ExportNativeFileTitle],", export);
            Assert.Contains("INNER JOIN [dbo].[ExportItems] AS [ex]", export);
            Assert.EndsWith("WHERE [ii].[Id] IN @ids" + Environment.NewLine + "  AND [ex].[ExportId]=@exportId" + Environment.NewLine, export);
        }

        [Fact]
        public void CaseStatisticsSumTheSourcesWarnings()
        {
            // Nested members such as EdaEnvironment and SourceModel return mocks, so the chained
            // setups below work.
            var edaCase = new Mock<IEdaCase> { DefaultValue = DefaultValue.Mock };
            edaCase.Setup(c => c.Properties).Returns(new CaseProperties());
            edaCase.Setup(c => c.EdaEnvironment.SharedProperties).Returns(new EdaSharedProperties());
            // Nothing listens on port 1, so the OCR counts come back as -1.
            edaCase.Setup(c => c.Connector).Returns(new DbConnector("127.0.0.1,1", "Case", "sa", "pw"));
            // A lambda builds a new repository on each access to OcrItems.
            edaCase.Setup(c => c.OcrItems).Returns(() => new IXVARO.Eda.Repositories.OcrItemsRepository(edaCase.Object));
            edaCase.Setup(c => c.SourceModel.GetAllSources()).Returns(new[]
            {
                new IXVARO.EdaData.Sources.Source { Id = 1, ImportSessionId = 3, Errors = 1, Exceptions = 2 },
                new IXVARO.EdaData.Sources.Source { Id = 2, ImportSessionId = 3, Exceptions = 5 }
            });

            var stats = new Statistics.StatisticsManager(null, edaCase.Object).CaseStatistics();

            // Two sources give NumSources 2, and both are in import session 3, so NumImportSets is
            // 1. Errors sum to 1 + 0 = 1, and Exceptions sum to 2 + 5 = 7 warnings.
            Assert.Equal((2, 1, 1, 7), (stats.NumSources, stats.NumImportSets, stats.Errors, stats.Warnings));
        }

        [Fact]
        public void ExceptionFiltersCompareByTypeAndIdListsInOrder()
        {
            var filter = new UnifiedExceptionFilter
            {
                UnifiedExceptionType = UnifiedExceptionType.Processing,
                ExceptionFilter = new ExceptionFilter { CustodianIds = new[] { 1, 2 }, Types = new[] { ExceptionType.AnalysisFailed } }
            };
            var unified = new UnifiedExceptionFilterEqualityComparer();
            // The copy gets its own ExceptionFilter, because changing the copy's Types below
            // leaves the original unchanged.
            var copy = new UnifiedExceptionFilter(filter);
            Assert.True(unified.Equals(filter, copy));

            ((ExceptionFilter)copy.ExceptionFilter).Types = new[] { ExceptionType.ArchiveOpenError };
            Assert.False(unified.Equals(filter, copy));
            // After Types differ, the plain comparer still reports equal while the unified
            // comparer does not, so only the unified one compares Types.
            Assert.True(new ExceptionFilterEqualityComparer().Equals((ExceptionFilter)filter.ExceptionFilter, (ExceptionFilter)copy.ExceptionFilter));

            var reordered = new UnifiedExceptionFilter(filter);
            ((ExceptionFilter)reordered.ExceptionFilter).CustodianIds = new[] { 2, 1 };
            // The same custodian IDs in another order make the filters unequal.
            Assert.False(unified.Equals(filter, reordered));
            Assert.False(unified.Equals(filter, new UnifiedExceptionFilter(filter) { UnifiedExceptionType = UnifiedExceptionType.Critical }));
            // A default filter and one with an empty SourceIds array compare equal.
            Assert.True(new ExceptionFilterEqualityComparer().Equals(new ExceptionFilter(), new ExceptionFilter { SourceIds = new int[0] }));

            var values = new[] { Value(3, "Smith", 4), Value(3, "Smith (export)", 1), Value(5, "Jones", 2) };
            // Distinct keeps the first value for each Id, so 3 and 5 remain and descriptions and
            // counts play no part.
            Assert.Equal(new[] { 3, 5 }, values.Distinct(new ExceptionFilterValueEqualityComparer()).Select(v => v.Id));
        }

        internal static IExceptionFilterValue Value(int id, string description, int count)
            => new Exceptions.ExceptionFilterValue(new IXVARO.EdaData.Exceptions.ExceptionFilterValue(id, description, count));

        [Fact]
        public void OcrEngineChosenThroughTheManagerBecomesTheCaseEngine()
        {
            var properties = new CaseProperties();
            // The manager works on the case's CaseProperties, so the asserts read the effects
            // straight from properties.
            var ocr = new OcrManager(Case(properties));
            var abbyy = ocr.GetOcrEngine<IAbbyyOcrEngine>();
            Assert.Equal(OcrEngineType.Abbyy, abbyy.EngineType);
            Assert.False(abbyy.IsActiveEngine);

            abbyy.AutoRotate = false;
            abbyy.PageQuality = AbbyyPageQuality.DotMatrix;
            ocr.SetActiveOcrEngine(abbyy);
            Assert.Equal(EdaOcrConfiguration.OcrEngines.Abbyy, properties.OcrEngineId);
            // AutoRotate false is stored as the integer 0.
            Assert.Equal(0, properties.OcrAutoRotate);
            Assert.Equal((int)AbbyyPageQuality.DotMatrix, properties.OcrPageQuality);
        }

        [Fact]
        public void TurboImportCaseCreationPutsTheCaseDataInItsOwnSubfolder()
        {
            var caseDir = Path.Combine(Path.GetTempPath(), "002-" + Guid.NewGuid().ToString("N"), "Smith v Jones");
            var env = new Mock<IEdaEnvironment>();
            var ixvaro = TurboImport(env);
            CaseCreateOptions created = null;
            DbConnector connector = null;
            // The callback captures the connector and options, and the throw then stops creation
            // before any database is touched.
            env.Setup(e => e.Management.CreateCase(It.IsAny<DbConnector>(), It.IsAny<CaseCreateOptions>()))
                .Callback<DbConnector, CaseCreateOptions>((c, o) => { connector = c; created = o; })
                .Throws(new SchemaMigrationException("no SQL Server here"));
            try
            {
                // The case folder is passed with a trailing backslash, but IxvaroCaseDir must come
                // back as caseDir without one.
                Assert.Throws<SchemaMigrationException>(() => ixvaro.Cases.Create("Smith v Jones", caseDir + "\\", "", "", true, "Server=127.0.0.1;Database=Mgmt;User Id=sa;Password=pw"));
                Assert.Equal(Path.Combine(caseDir, "EDA"), created.HomeDirectory);
                // The EDA home folder exists before CreateCase is called.
                Assert.True(Directory.Exists(created.HomeDirectory));
                Assert.Equal(caseDir, created.Properties.IxvaroCaseDir);
                Assert.Equal(ProcessingType.TurboImport, created.Properties.ProcessingType);
                // The server comes from the management connection string, and the database takes
                // the case name.
                Assert.Equal(("127.0.0.1", "Smith v Jones"), (connector.Server, connector.Database));
            }
            finally
            {
                // Deleting the unique parent folder recursively removes the case folder and its
                // EDA subfolder.
                Directory.Delete(Path.GetDirectoryName(caseDir), true);
            }
        }
    }
}
