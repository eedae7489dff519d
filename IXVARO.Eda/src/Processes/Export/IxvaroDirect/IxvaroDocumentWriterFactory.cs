/*
 * Builds a document writer for one case and one export run, along with the config it needs.
 * CreateDocumentWriter makes a fresh doc info cache and passes that one instance to both the
 * document manager and the export document creator, so info cached by one is read by the other.
 * The session is fetched once and shared the same way. The case object itself serves as the case
 * directory and as the tag, field and session manager. CreateIxvaroDocumentWriterConfig gathers
 * settings from the case properties, its filters and tagging model, the export and the agent id.
 */
using IXVARO.Eda.Models;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Tagging;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.IxvaroInterop.EdSessions;
using System.Linq;
using System.Collections.Generic;

using VELMELIA.GenUtils.Util;
using LXI = IXVARO.IxvaroInterop;

using System;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    using Export = IXVARO.EdaData.Exports.Export;

    public class IxvaroDocumentWriterFactory : IIxvaroDocumentWriterFactory
    {
        public IIxvaroDocumentWriter CreateDocumentWriter(IIxvaroCase ixvaroCase, IxvaroDocumentWriterConfig writerConfig)
        {
            // Each writer gets a new cache, so entries last only as long as this writer and are
            // not shared between writers.
            IIxvaroDocInfoCache ixvaroDocInfoCache = new IxvaroDocInfoCache();
            // The session is found by the id in the config, so the config must already carry
            // IxvaroSessionId; the manager, the session source manager and the writer all receive
            // this one object.
            LXI.EdSessions.EdSession edSession = ixvaroCase.GetSession(writerConfig.IxvaroSessionId);

            IIxvaroCustodianManager ixvaroCustodianManager = new IxvaroCustodianManager(ixvaroCase);
            IDirectFileManager directFileManager = new DirectFileManager(ixvaroCase);
            IIxvaroVolumeManager ixvaroVolumeManager = new IxvaroVolumeManager(ixvaroCase);
            IIxvaroDocumentManager ixvaroDocumentManager = new IxvaroDocumentManager(ixvaroCase, ixvaroCustodianManager, ixvaroDocInfoCache, directFileManager, edSession, ixvaroVolumeManager, writerConfig);
            IIxvaroEdFolderManager ixvaroEdFolderManager = new IxvaroEdFolderManager(ixvaroCase);
            IIxvaroSessionSourceManager ixvaroSessionSourceManager = new IxvaroSessionSourceManager(edSession, ixvaroCase);
            IIxvaroCaseDirectory ixvaroCaseDirectory = ixvaroCase;
            // The source file name manager starts with an empty name map.
            IIxvaroSourceFileNameManager ixvaroSourceFileNameManager = new IxvaroSourceFileNameManager(new Dictionary<string, string>(), writerConfig);
            IIxvaroDocCatManager ixvaroDocCatManager = new IxvaroDocCatManager();
            IFile fileimpl = new FileImpl();

            IIxvaroExportDocCreator ixvaroExportDocCreator = new IxvaroExportDocCreator(
                writerConfig,
                ixvaroEdFolderManager,
                ixvaroCaseDirectory,
                ixvaroDocInfoCache,
                ixvaroSessionSourceManager,
                ixvaroSourceFileNameManager,
                ixvaroDocCatManager,
                fileimpl);

            // The case is passed three times, as the tag, field and session manager.
            return new IxvaroDocumentWriter(ixvaroExportDocCreator, ixvaroDocumentManager, ixvaroCase, ixvaroCase, ixvaroCase, edSession);
        }

        public IxvaroDocumentWriterConfig CreateIxvaroDocumentWriterConfig(
            IEdaCase edaCase,
            string agentUid,
            Export export)
        {
            string ixvaroFtmDb = edaCase.EdaEnvironment.SharedProperties.IxvaroFileTypeDatabaseRaw;
            // The case's stored time zone id is turned into a TimeZoneInfo through the supported
            // time zone list.
            TimeZoneInfo ixvaroTimeZoneInfo = TimeZones.SupportedTimeZoneFromId(edaCase.Properties.TimeZoneId);
            ExportConfig exportConfig = export.GetExportConfig();
            IFiltersProvider filtersProvider = edaCase.FiltersModel.Filters;
            var ixvaroDocumentWriterConfig = new IxvaroDocumentWriterConfig()
            {
                TimeZoneInfo = ixvaroTimeZoneInfo,
                IxvaroCasePath = exportConfig.IxvaroCaseIni,
                IxvaroFtmDb = ixvaroFtmDb,
                ExportName = export.Name,
                ExportRunCount = export.RunCount,
                CaseName = edaCase.Properties.Name,
                CaseGuid = edaCase.Properties.Uuid,
                CaseHomeDir = edaCase.HomeDir,
                IsDupEnabled = filtersProvider.DuplicatesFilter?.IsEnabled ?? false,
                IsDupExcluded = filtersProvider.DuplicatesFilter?.IsExcludingItems ?? false,
                DedupMethod = edaCase.Properties.DeduplicationMethod,
                EDLCompatibilityDedupMethod = edaCase.Properties.EDLCompatibilityDedupMethod,
                IsEdaProcessing = (edaCase.Properties.IsEdaProcessing),
                WorkStation = agentUid,
                DirectExportVersion = edaCase.Properties.IxvaroDirectExportVersion,
                IxvaroSessionId = export.IxvaroSessionId,
                CustomFields = new List<string>(),
                ExportSetOrderBys = (ExportConfig.ExportSetOrderBy[])exportConfig?.ExportSetOrderBys?.Clone(),
                UseLegacyFolderStructure = exportConfig.UseLegacyFolderStructure,
                MaxDocOrder = exportConfig.IxvaroMaxDocOrder,
                UseNestedFilenames = exportConfig.UseNestedFilenames,
                Tags = edaCase.TaggingModel.GetTagsForExport(export.ID).Select(x => x.Name + IxvaroExportDocument.IxvaroTagExtension).ToList()
            };

            return ixvaroDocumentWriterConfig;
        }
    }
}
