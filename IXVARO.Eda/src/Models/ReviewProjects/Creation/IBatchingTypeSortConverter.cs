using IXVARO.Eda.Review;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    /// <summary>
    /// Converts batch types list sorts.
    /// </summary>
    internal interface IBatchingTypeSortConverter
    {
        /// <summary>
        /// Converts the specified batch type.
        /// </summary>
        /// <param name="batchType">Type of the batch.</param>
        /// <returns>The batching type's sort.</returns>
        InventoryItemIdGroupSort Convert(BatchingTypes batchType);
    }
}
