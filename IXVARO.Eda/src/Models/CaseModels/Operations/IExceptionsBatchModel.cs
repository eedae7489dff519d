/*
 * Declares gathering exception ids for a batch delete, then ending the batch with Complete.
 */
namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface IExceptionsBatchModel
    {
        void AddForBatchDelete(int id);

        void RemoveFromBatchDelete(int id);

        void Complete();
    }
}
