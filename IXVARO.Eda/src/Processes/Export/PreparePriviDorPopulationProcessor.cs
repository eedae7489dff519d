using IXVARO.Eda.Models;
using IXVARO.EdaData;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.Eda.Util;
using IXVARO.EdaData.Exports;
using IXVARO.Eda.Processes.SessionProcessing;

namespace IXVARO.Eda.Processes.Export
{
    /// <summary>
    /// Prepares an export for population into the external system named by PopulateDalmemex,
    /// reporting export sources to a cloud callback first when the case uses that processing.
    /// </summary>
    public class PreparePriviDorPopulationProcessor : PrepareExternalPopulateProcessorBase
    {
        protected override IXVARO.EdaData.Processes ExportProcess => IXVARO.EdaData.Processes.PopulateDalmemex;

        protected override void PerformExternalInitialization(IXVARO.EdaData.Exports.Export export)
        {
            if (EdaCase.Properties.IsPriviDorProcessing)
            {
                // Email sources are included so the reported set covers every source in the
                // export.
                var sources = EdaCase.ExportItemsModel.GetSourcesInExport(export.ID);
                var callbacks = new LANROZOCallbacks();
                callbacks.PopulateStarted(EdaCase, sources);
            }
        }
    }
}
