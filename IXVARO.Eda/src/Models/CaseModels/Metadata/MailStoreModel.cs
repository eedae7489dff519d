using System.Collections.Generic;
using IXVARO.EdaData.Emails;
using IXVARO.EdaRepository.CaseRepos.Metadata;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    /// <summary>
    /// Each member forwards directly to the mail store repository.
    /// </summary>
    internal sealed class MailStoreModel : IMailStoreModel
    {
        /// <summary>
        /// The model keeps no state of its own, so every read and write goes straight to this
        /// repository.
        /// </summary>
        private readonly IMailStoreRepository MailStoreRepo;

        internal MailStoreModel(IMailStoreRepository mailStoreRepo)
        {
            MailStoreRepo = mailStoreRepo;
        }

        public MailStoreData GetMailStoreData(int containerId)
        {
            return MailStoreRepo.GetMailStoreData(containerId);
        }

        /// <summary>
        /// Takes an inventory id, whereas GetMailStoreData takes a container id.
        /// </summary>
        public MailStoreCacheData GetMailStoreCacheData(int inventoryId)
        {
            return MailStoreRepo.GetMailStoreCacheData(inventoryId);
        }

        public ICollection<MailStoreExportData> GetMailStoreExportData()
        {
            return MailStoreRepo.GetMailStoreExportData();
        }

        public void UpdateMailStoreEntryId(int inventoryId, string entryId)
        {
            MailStoreRepo.UpdateMailStoreEntryId(inventoryId, entryId);
        }
    }
}
