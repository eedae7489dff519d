/*
 * Prepares an IXVARO case before the base class queues families. It posts a progress detail and
 * opens the case. It gets a session and stores that session's ID on the export. It saves the
 * case's current maximum document order into the export config. It sets the session's item total
 * and initializes fields and custodian lookup values.
 */
using System;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.CaseModels;
using IXVARO.Eda.Processes.Export.IxvaroDirect;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.Eda.Util;
using IXVARO.EdaData;
using IXVARO.IxvaroInterop.EdSessions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVARO.Eda.Processes.Export
{
    public class PrepareIxvaroPopulationProcessor : PrepareExternalPopulateProcessorBase
    {
        public IIxvaroDocumentWriterFactory IxvaroDocumentWriterFactory { get; set; }

        protected override IXVARO.EdaData.Processes ExportProcess => IXVARO.EdaData.Processes.PopulateIxvaroDirect;

        protected override void PerformExternalInitialization(IXVARO.EdaData.Exports.Export export)
        {
            // Reuses the Generate operation's description with its wording swapped. If the
            // description lacks that phrase, the text is left unchanged.
            string message = ExportOperations.Generate.GetDescription()
                .Replace("Generating export set", "Initializing IXVARO session and fields");
            // Total and Processed start at zero because no items have been counted yet at this
            // stage.
            ExportDetail exportDetail = new ExportDetail()
            {
                Operation = ExportOperations.Generate,
                Total = 0,
                Processed = 0,
                Message = message
            };
            EdaCase.ExportModel.UpdateDetail(export.ID, exportDetail);

            var config = IxvaroDocumentWriterFactory.CreateIxvaroDocumentWriterConfig(EdaCase, AgentUid, export);
            var ixvaroApp = IxvaroCaseInitializer.OpenIxvaroCase(config.IxvaroCasePath, config.IxvaroFtmDb);
            // The single opened case object fills all four roles the initializer takes.
            var initializer = new IxvaroCaseInitializer(ixvaroApp, ixvaroApp, ixvaroApp, ixvaroApp);
            // Zero is set so that no previously stored session ID is carried into
            // GetOrCreateSession.
            config.IxvaroSessionId = 0;
            var session = initializer.GetOrCreateSession(config);
            // The ID is set on the in-memory export and also persisted, so later steps that read
            // either copy see the same session.
            export.IxvaroSessionId = session.Id;
            EdaCase.ExportModel.UpdateIxvaroSessionId(export.ID, export.IxvaroSessionId);

            var exportConfig = export.GetExportConfig();
            // The maximum document order is read from the open case and persisted with the export
            // config.
            exportConfig.IxvaroMaxDocOrder = ixvaroApp.GetMaxDocOrder();
            EdaCase.ExportModel.UpdateConfig(export.ID, exportConfig);

            var totalItems = EdaCase.ExportItemsModel.GetCountOfItemsInExport(export.ID, false, false, false, true, false);
            // Sets the session total up front so progress in IXVARO can be measured against the full
            // item count.
            UpdateSessionTotalDocs(ixvaroApp, session, totalItems);

            initializer.InitializeFields(config);
            var custodianNames = EdaCase.ExportItemsModel.GetCustodianNamesInExport(export.ID);
            // Lookup values are seeded from the custodian names actually present in this export.
            initializer.InitializeLookupValues(ixvaroApp, custodianNames);

            // Outlook is closed only when the case has EDL compatibility enabled.
            if (EdaCase.Properties.EDLCompatibilityEnabled)
            {
                OutlookInspector.CloseOutlook();
            }


        }

        /// <summary>
        /// Writes the total onto the session object and then persists it through the session
        /// manager, here the opened case.
        /// </summary>
        private void UpdateSessionTotalDocs(IIxvaroCaseSessionManager ixvaroSessionManager, EdSession ixvaroSession, int total)
        {
            ixvaroSession.ItemTotal = total;
            ixvaroSessionManager.UpdateSession(ixvaroSession);
        }
    }
}
