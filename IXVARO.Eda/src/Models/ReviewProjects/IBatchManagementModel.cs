using System;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Manages review batch information.
    /// </summary>
    public interface IBatchManagementModel
    {
        /// <summary>
        /// Determines whether the user has access to the indicated batch.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <returns>True if the batch can be accessed by the indicated user, false otherwise.</returns>
        bool CanAccessBatch(int reviewBatchId, Guid userId);

        /// <summary>
        /// Gets the first available batch for reviewing.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="userId">The user identifier to assign to the given batch.</param>
        /// <returns>Review batch identifier.</returns>
        int ClaimFirstAvailableBatch(int reviewId, Guid userId);

        /// <summary>
        /// Gets the assigned user's id for the indicated batch.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <returns>User identifier, null if no user.</returns>
        Guid? GetAssignedUserId(int reviewBatchId);

        /// <summary>
        /// Removes the assigned user for the indicated batch.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        void ResetBatchUser(int reviewBatchId);

        /// <summary>
        /// Sets the user for the given batch.
        /// </summary>
        /// <param name="reviewBatchId">The review batch identifier.</param>
        /// <param name="userId">The user identifier.</param>
        /// <param name="overwriteUser">if set to <c>true</c> [overwrite user].</param>
        void SetBatchUser(int reviewBatchId, Guid userId, bool overwriteUser);
    }
}
