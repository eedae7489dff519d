using IXVARO.EdaData.Emails;
using System.Collections.Generic;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Reads and updates data kept alongside mail store containers. Every member is keyed by the
    /// inventory ID of the container or of the item in it.
    /// </summary>
    public interface IMailStoreRepository
    {
        /// <summary>
        /// Obtains e-mail data cached with a mailstore.
        /// </summary>
        /// <param name="inventoryId">The inventory id to lookup.</param>
        /// <returns>The e-mail data.</returns>
        MailStoreCacheData GetMailStoreCacheData(int inventoryId);

        /// <summary>
        /// Returns the mailstore-specific information stored with a mailstore.
        /// </summary>
        /// <param name="containerId">Inventory ID of the container lookup for.</param>
        /// <returns>The data.</returns>
        MailStoreData GetMailStoreData(int containerId);

        /// <summary>
        /// Gets a list of mailstore paths and the related GUIDs for Sources in the database which are containers
        /// with fileTypeId -9 (this is the category for mailstore files.)
        /// </summary>
        /// <returns>List of mailstore containers with their GUID and path.</returns>
        ICollection<MailStoreExportData> GetMailStoreExportData();

        /// <summary>
        /// Updates the entry id of the email stored in the mail store.
        /// </summary>
        /// <param name="inventoryId">The inventory item id for the mail store</param>
        /// <param name="entryId">The generated entry id for a particular email</param>
        void UpdateMailStoreEntryId(int inventoryId, string entryId);
    }
}
