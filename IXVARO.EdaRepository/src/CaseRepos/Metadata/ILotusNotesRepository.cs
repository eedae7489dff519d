using IXVARO.EdaData.Emails;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Reads Lotus Notes account, group and rule records, each keyed by the inventory item ID of
    /// the stored object.
    /// </summary>
    public interface ILotusNotesRepository
    {
        /// <summary>
        /// Given a database id in the inventory item table, obtains the lotus notes account
        /// </summary>
        /// <param name="inventoryItemId">Inventory ID of the account</param>
        /// <returns>The  account data</returns>
        LotusNotesAccount GetAccountForInventoryItem(int inventoryItemId);

        /// <summary>
        /// Given a database id in the inventory item table, obtains the lotus notes group
        /// </summary>
        /// <param name="inventoryItemId">Inventory ID of the group</param>
        /// <returns>The  group data</returns>
        LotusNotesGroup GetGroupForInventoryItem(int inventoryItemId);

        /// <summary>
        /// Given a database id in the inventory item table, obtains the lotus notes rule
        /// </summary>
        /// <param name="inventoryItemId">Inventory ID of the rule</param>
        /// <returns>The  rule data</returns>
        LotusNotesRule GetRuleForInventoryItem(int inventoryItemId);
    }
}
