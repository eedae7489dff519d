namespace IXVARO.EdaRepository.CaseRepos.Metadata;

using System.Collections.Generic;

using IXVARO.EdaData;
using IXVARO.EdaData.Communication;

/// <summary>
/// Communication Item Repository Interface
/// </summary>
public interface ICommunicationItemRepository
{
    /// <summary>
    /// Gets the communication attachments from the database.
    /// If no attachments are found, an empty list is returned.
    /// </summary>
    /// <param name="inventoryId">The inventory id.</param>
    /// <returns></returns>
    ICollection<CommunicationAttachment> GetCommunicationAttachments(int inventoryId);

    /// <summary>
    /// Gets the communication hashing items from the database.
    /// </summary>
    /// <param name="inventoryIds">The inventory ids to gather the items from.</param>
    /// <returns></returns>
    ICollection<CommunicationHashingItem> GetCommunicationHashingItems(IEnumerable<int> inventoryIds);

    /// <summary>
    /// Gets the full communication item for inventory id.
    /// </summary>
    /// <param name="inventoryId">The inventory id.</param>
    /// <returns>CommunicationItem</returns>
    CommunicationItem GetCommunicationItemForInventoryId(int inventoryId);

    /// <summary>
    /// Saves the hash values for the corresponding Inventory Ids
    /// </summary>
    /// <param name="items"></param>
    /// <param name="processingSessionId"></param>
    void UpdateCommunicationHashingItems(ICollection<CommunicationHashingItem> items, int processingSessionId);
}
