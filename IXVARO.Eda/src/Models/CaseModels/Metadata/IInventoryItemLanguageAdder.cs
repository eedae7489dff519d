/*
 * Declares queuing a list of language ids per inventory id, plus a completion call.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.Models.CaseModels.Metadata
{
    public interface IInventoryItemLanguageAdder
    {
        void Complete();
        void QueueLanguagesToAdd(int inventoryId, IList<int> languageIds);
    }
}
