/*
 * Declares two ways to set a SubProcessStates value per inventory id, plus a parameterless
 * completion call.
 */
using IXVARO.Dps;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface IInventoryItemLanguageIdStatusBatchModel
    {
        void AddForBatchLangIdStatusUpdate(int id, SubProcessStates status);
        void Complete();
        void UpdateLangIdStatus(int inventoryId, SubProcessStates status);
    }
}
