/*
 * Queues language identification statuses per inventory item and writes them to the inventory item
 * model in batches of a thousand. UpdateLangIdStatus instead writes one status at once. Complete
 * must be called to flush the final partial batch.
 */
namespace IXVARO.Eda.Models.CaseModels.Metadata;

using IXVARO.Dps;

internal sealed class InventoryItemLanguageIdStatusBatchModel : IInventoryItemLanguageIdStatusBatchModel
{
    private const int BatchSize = 1000;
    private readonly IInventoryItemModel InventoryItemModel;

    private Dictionary<int, int> statuses;

    internal InventoryItemLanguageIdStatusBatchModel(IInventoryItemModel inventoryItemModel)
    {
        this.InventoryItemModel = inventoryItemModel;
        this.ResetForNextStatusUpdateBatch();
    }

    public void AddForBatchLangIdStatusUpdate(int id, SubProcessStates status)
    {
        // Assigning by index lets a repeated id replace its earlier status, so only new ids raise
        // the count, and the flush happens exactly at BatchSize.
        this.statuses[id] = (int)status;
        if (this.statuses.Count == BatchSize)
        {
            this.DoBatchUpdate();
        }
    }

    public void Complete()
    {
        if (this.statuses.Count == 0)
        {
            return;
        }

        this.DoBatchUpdate();
    }

    public void UpdateLangIdStatus(int inventoryId, SubProcessStates status)
    {
        // Removing the queued status keeps a later batch flush from writing an older status over
        // this immediate update.
        if (this.statuses.ContainsKey(inventoryId))
        {
            this.statuses.Remove(inventoryId);
        }

        this.InventoryItemModel.UpdateLanguageIdStatus(inventoryId, (int)status);
    }

    private void DoBatchUpdate()
    {
        try
        {
            this.InventoryItemModel.AddLanguageIdStatuses(this.statuses);
        }
        finally
        {
            this.ResetForNextStatusUpdateBatch();
        }
    }

    private void ResetForNextStatusUpdateBatch()
    {
        this.statuses = new Dictionary<int, int>();
    }
}
