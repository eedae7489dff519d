using System.Collections.Generic;

namespace IXVARO.Eda.Repositories.Review
{
    /// <summary>
    /// Assigns inventory items to a review and reads them back.
    /// </summary>
    internal interface IReviewInventoryItemsRepository : ICaseRepository
    {
        /// <summary>
        /// Assigns the documents specified by the internal EDA inventory ids to the Review with the specified id.
        /// <para>Typically used by administrative users to assign inventory items (Documents) to a review.</para>
        /// </summary>
        /// <param name="reviewId">The unique identifier of the Review to which the identified Inventory Items are being assigned (or added).</param>
        /// <param name="inventoryIds">
        /// A collection<see cref="ICollection{T}"/> of EDA internal unique identifiers of the Inventory items to be assigned to the specified Review.
        /// Based on Inventory item Attributes some Inventory items may not be assigned to a Review.
        /// </param>
        void Create(int reviewId, IEnumerable<int> inventoryIds);

        /// <summary>
        /// Removes the records connecting the identified documents to the specified review.
        /// <para>Typically used by administrative users to manage Review contents.</para>
        /// </summary>
        /// <param name="reviewId">The unique identifier of the Review to which the identified Inventory Items have been assigned.</param>
        /// <param name="inventoryIds">
        /// A collection<see cref="ICollection{T}"/> of EDA internal unique identifiers of the Inventory items that have been assigned to the specified Review.
        /// </param>
        void Delete(int reviewId, IEnumerable<int> inventoryIds);

        /// <summary>
        /// Retrieves the identifiers of all Inventory records which have been assigned to the specified Review.
        /// <para>May also typically also be used by some administrative functions.</para>
        /// </summary>
        /// <param name="reviewId">The unique identifier of the Review to be queried.</param>
        /// <returns>A collection<see cref="ICollection{T}"/> containing the unique identifiers of inventory records which have been assigned to the specified Review.</returns>
        IEnumerable<int> GetIds(int reviewId);

        /// <summary>
        /// Retrieves the identifiers of all EDA Inventory records which have been assigned to the specified Review.
        /// </summary>
        /// <param name="reviewId">The unique identifier of the Review to be queried.</param>
        /// <returns>A collection<see cref="ICollection{T}"/> containing the unique identifiers of inventory records which have been assigned into the specified Review.</returns>
        IEnumerable<int> GetInventoryIds(int reviewId);

        /// <summary>
        /// Turns review inventory item ids into the underlying EDA inventory item ids.
        /// </summary>
        IEnumerable<int> GetInventoryItemIdsFromReviewInventoryItemIds(IEnumerable<int> reviewInventoryItemIds);
    }
}
