/*
 * Exposes a case's communication records (attachments, hashing items, and the communication item
 * for an inventory ID) by passing each call straight to the injected repository and returning its
 * result unchanged. No validation, caching or auditing happens here, so the repository alone
 * decides how missing IDs or empty inputs are handled.
 */
using IXVARO.EdaData.Communication;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    internal sealed class CommunicationItemModel : ICommunicationItemModel
    {
        private readonly IEdaCase EdaCase;
        private readonly ICommunicationItemRepository CommunicationItemRepo;

        internal CommunicationItemModel(ICommunicationItemRepository communicationItemRepository, IEdaCase edaCase)
        {
            CommunicationItemRepo = communicationItemRepository;
            EdaCase = edaCase;
        }

        public ICollection<CommunicationAttachment> GetCommunicationAttachments(int inventoryId)
        {
            return CommunicationItemRepo.GetCommunicationAttachments(inventoryId);
        }

        public ICollection<CommunicationHashingItem> GetCommunicationHashingItems(IEnumerable<int> inventoryIds)
        {
            return CommunicationItemRepo.GetCommunicationHashingItems(inventoryIds);
        }

        public CommunicationItem GetCommunicationItemForInventoryId(int inventoryId)
        {
            return CommunicationItemRepo.GetCommunicationItemForInventoryId(inventoryId);
        }

        /// <summary>
        /// The processing session ID is forwarded alongside the items without being checked, so the
        /// repository receives both exactly as given.
        /// </summary>
        public void UpdateCommunicationHashingItems(ICollection<CommunicationHashingItem> items, int processingSessionId)
        {
            CommunicationItemRepo.UpdateCommunicationHashingItems(items, processingSessionId);
        }
    }
}
