/*
 * Declares reads of mail store data, cache data and export data, plus one write of an entry id.
 * Store data is keyed by container id, while cache data and the entry id update are keyed by
 * inventory id.
 */
using System.Collections.Generic;

using IXVARO.EdaData.Emails;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface IMailStoreModel
    {
        MailStoreData GetMailStoreData(int containerId);

        MailStoreCacheData GetMailStoreCacheData(int inventoryId);

        ICollection<MailStoreExportData> GetMailStoreExportData();

        void UpdateMailStoreEntryId(int inventoryId, string entryId);
    }
}
