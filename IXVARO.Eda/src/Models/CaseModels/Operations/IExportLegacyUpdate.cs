/*
 * Declares a single parameterless call that updates legacy export data.
 */
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IExportLegacyUpdate
    {
        void UpdateLegacyExport();
    }
}
