/*
 * Manages who works on a review batch: assigning a user, clearing the assignment, checking access
 * and claiming a review's next available batch. Both assignment paths go through
 * ValidateAccessAndAssign, which requires access to the review and can refuse a batch that is
 * already assigned. It then writes the single user and marks the batch Assigned. Batch users and
 * batch states live in two case repositories, which are created once in the constructor.
 */
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Repositories.Review;
using IXVARO.Eda.Review;
using System;
using System.Linq;


namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class BatchManagementModel : IBatchManagementModel
    {
        private readonly IReviewAccessModel _reviewAccessModel;
        private readonly IReviewBatchRepository _reviewBatchRepository;
        private readonly IReviewBatchUserRepository _reviewBatchUserRepository;

        public BatchManagementModel(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IReviewAccessModel reviewAccessModel)
        {
            _reviewAccessModel = reviewAccessModel;
            _reviewBatchUserRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchUserRepository>();
            _reviewBatchRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchRepository>();

        }

        /// <summary>
        /// The batch is loaded only to find its review, so access is checked against the review
        /// that owns the batch.
        /// </summary>
        public void SetBatchUser(int reviewBatchId, Guid userId, bool overwriteUser)
        {
            var batch = _reviewBatchRepository.Get(reviewBatchId);

            ValidateAccessAndAssign(batch.ReviewId, reviewBatchId, userId, overwriteUser);
        }

        /// <summary>
        /// Clears all users by writing an empty list and returns the batch to Available, with no
        /// access check.
        /// </summary>
        public void ResetBatchUser(int reviewBatchId)
        {
            _reviewBatchUserRepository.SetUsers(reviewBatchId, new Guid[]{});
            _reviewBatchRepository.SetBatchState(reviewBatchId, ReviewBatchState.Available);
        }

        public bool CanAccessBatch(int reviewBatchId, Guid userId)
        {
            return _reviewBatchUserRepository.CanAccessBatch(reviewBatchId, userId);
        }

        /// <summary>
        /// Returns 0 when the review has no available batch. Otherwise it assigns the user,
        /// overwriting any existing assignment, and returns the batch id. Lack of review access
        /// throws instead of returning 0.
        /// </summary>
        public int ClaimFirstAvailableBatch(int reviewId, Guid userId)
        {
            var batch = _reviewBatchRepository.GetFirstAvailableBatch(reviewId);

            if (batch == null)
            {
                return 0;
            }
            
            ValidateAccessAndAssign(batch.ReviewId, batch.Id, userId, true);
             return batch.Id;
        }

        /// <summary>
        /// Returns the first user id stored for the batch, or null when there is none. This class
        /// only ever writes a single user.
        /// </summary>
        public Guid? GetAssignedUserId(int reviewBatchId)
        {
            var userIds = _reviewBatchUserRepository.GetUserIdsForBatch(reviewBatchId);
            if (!(userIds.Any()))
            {
                return null;
            }

            var user = userIds.FirstOrDefault();

            return user;
        }

        private void ValidateAccessAndAssign(int reviewId, int reviewBatchId, Guid userId, bool overwriteUser)
        {
            var canAccessReview = _reviewAccessModel.CanAccessReview(reviewId, userId);
            
            if (!canAccessReview)
            {
                throw new InvalidOperationException("Cannot assign user to a review batch when the user is not assigned to the review.");
            }

            // When overwriteUser is false, an already assigned batch throws
            // InvalidOperationException instead of being reassigned.
            if (overwriteUser==false)
            {
                if (GetAssignedUserId(reviewBatchId).HasValue)
                {
                    throw new InvalidOperationException("This batch is already assigned.");
                }
            }

            // Users are written before the state, replacing any previous user list with just this
            // user.
            _reviewBatchUserRepository.SetUsers(reviewBatchId, new[] { userId });
            _reviewBatchRepository.SetBatchState(reviewBatchId, ReviewBatchState.Assigned);
        }
    }
}
