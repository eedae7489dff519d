/*
 * Declares queuing of an id and hash pair, plus a parameterless completion call.
 */
namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface IEmailHashHistoryBatchModel
    {
        void Complete();
        void QueueHashHistoryToAdd(int id, string hash);
    }
}
