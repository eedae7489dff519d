/*
 * Pairs a document count with a sequence of inventory ids, both set once in the constructor and
 * stored exactly as passed.
 */
using System.Collections.Generic;

namespace IXVARO.Eda.Models.Review
{
    public class ReviewSetDocuments
    {
        public ReviewSetDocuments(int documentsToChoosefrom, IEnumerable<int> inventoryIds)
        {
            DocumentsToChooseFrom = documentsToChoosefrom;
            InventoryIds = inventoryIds;
        }

        public int DocumentsToChooseFrom { get;}

        public IEnumerable<int> InventoryIds { get;}
    }
}
