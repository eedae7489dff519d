using IXVARO.EdaData.Communication;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Email and other communication records keyed by inventory id, and the hashing used to group
    /// them.
    /// </summary>
    public interface ICommunicationItemModel
    {
        /// <summary>
        /// Gets a CommunicationItem for the provided inventoryId
        /// </summary>
        CommunicationItem GetCommunicationItemForInventoryId(int inventoryId);

        /// <summary>
        /// Gets CommunicationAttachments for the provided inventoryId
        /// </summary>
        ICollection<CommunicationAttachment> GetCommunicationAttachments(int inventoryId);

        /// <summary>
        /// Gets CommunicationHashingItems for the paginated list of communication item inventoryIds
        /// </summary>
        ICollection<CommunicationHashingItem> GetCommunicationHashingItems(IEnumerable<int> inventoryIds);

        /// <summary>
        /// Updates communication items for the paginated list of communication hashing items with the groupingId on the provided processing session
        /// </summary>
        void UpdateCommunicationHashingItems(ICollection<CommunicationHashingItem> items, int processingSessionId);
    }
}
