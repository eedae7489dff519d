/*
 * Fetches electronic document records for one inventory item or for a set of them. Each request
 * goes to the injected EDocument repository, and its result comes back unchanged with no caching
 * in between.
 */
using IXVARO.EdaData.Inventory;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    internal sealed class EDocumentModel : IEDocumentModel
    {
        private readonly IEDocumentRepository EDocRepo;

        internal EDocumentModel(IEDocumentRepository eDocumentRepository)
        {
            EDocRepo = eDocumentRepository;
        }

        public EDocument GetEDocForInventoryItem(int inventoryId)
        {
            return EDocRepo.GetEDocForInventoryItem(inventoryId);
        }

        public ICollection<EDocument> GetEDocsForInventoryItems(IEnumerable<int> inventoryIds)
        {
            return EDocRepo.GetEDocsForInventoryItems(inventoryIds);
        }
    }
}
