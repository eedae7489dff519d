using System.Collections.Generic;
using IXVARO.EdaData.Inventory;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Electronic document details, looked up by inventory id.
    /// </summary>
    public interface IEDocumentModel
    {
        /// <summary>
        /// Gets the eDocument for the provided inventory id.
        /// </summary>
        /// <param name="inventoryId">Inventory id.</param>
        /// <returns>null, if an edoc with the specified id was not found.</returns>
        EDocument GetEDocForInventoryItem(int inventoryId);

        /// <summary>
        /// Ids that have no electronic document are left out of the result.
        /// </summary>
        ICollection<EDocument> GetEDocsForInventoryItems(IEnumerable<int> inventoryIds);
    }
}
