/*
 * Assigns user Guids to batches and checks a user's access to a batch. It also removes a review's
 * batch users that are absent from a given list, returning ints.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;

namespace IXVARO.Eda.Repositories.Review
{
    internal interface IReviewBatchUserRepository : ICaseRepository
    {
        bool CanAccessBatch(int reviewBatchId, Guid userId);

        ICollection<Guid> GetUserIdsForBatch(int reviewBatchId);

        void SetUsers(int reviewBatchId, IEnumerable<Guid> userIds);

        IEnumerable<int> RemoveReviewBatchUsersNotInList(int reviewId, IEnumerable<Guid> userIds);
    }
}
