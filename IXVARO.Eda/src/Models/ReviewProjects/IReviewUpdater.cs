using System;
using System.Collections.Generic;

namespace IXVARO.Eda.Models.ReviewProjects
{
    /// <summary>
    /// Handles updating existing reviews.
    /// </summary>
    internal interface IReviewUpdater
    {
        /// <summary>
        /// Updates a review and its details.
        /// </summary>
        /// <param name="reviewId">The review identifier.</param>
        /// <param name="username">The user name.</param>
        /// <param name="name">The name.</param>
        /// <param name="instructions">The instructions.</param>
        /// <param name="assignedUsers">The assigned users.</param>
        /// <param name="selectedTags">The selected tags.</param>
        /// <param name="groupItemIds">The group item ids.</param>
        void Update(int reviewId, string username, string name, string instructions, ICollection<Guid> assignedUsers,
            ICollection<int> selectedTags, ICollection<int> groupItemIds);
    }
}
