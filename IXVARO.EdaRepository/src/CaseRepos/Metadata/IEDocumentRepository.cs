namespace IXVARO.EdaRepository.CaseRepos.Metadata;

using System.Collections.Generic;
using IXVARO.EdaData.Inventory;

/// <summary>
/// Case database repository interface for EDoc.
/// </summary>
public interface IEDocumentRepository
{
    /// <summary>
    /// Gets the edoc for inventory item.
    /// </summary>
    /// <param name="inventoryId">The inventory id.</param>
    /// <returns>EDocument</returns>
    EDocument GetEDocForInventoryItem(int inventoryId);

    /// <summary>
    /// Gets the edocs for inventory items.
    /// </summary>
    /// <param name="inventoryIds">The inventory ids.</param>
    /// <returns>Collection of EDocument</returns>
    ICollection<EDocument> GetEDocsForInventoryItems(IEnumerable<int> inventoryIds);
}
