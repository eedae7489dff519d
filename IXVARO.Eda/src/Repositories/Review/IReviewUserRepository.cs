/*
 * Users assigned to reviews by Guid: access check, listing for one review or several, and setting
 * the users with SetUsers.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;

namespace IXVARO.Eda.Repositories.Review
{
    internal interface IReviewUserRepository : ICaseRepository
    {
        bool CanAccessReview(int reviewId, Guid userId);

        ICollection<Guid> GetUsersForReview(int reviewId);

        ICollection<ReviewUserObject> GetUsersForReviews(IEnumerable<int> reviewIds);

        void SetUsers(int reviewId, IEnumerable<Guid> userIds);
    }
}
