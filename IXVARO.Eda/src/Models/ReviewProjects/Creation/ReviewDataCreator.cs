/*
 * Writes the stored data for a new review in two steps. CreateReview saves the review record, its
 * assigned users, its tags and its document source links, and returns the new review id.
 * CompleteCreation later reloads that record and moves it to the Pending state, so callers are
 * expected to call it after any other setup that uses the id. Tags are stored with the primary tag
 * at sort order 0, followed by the additional tags in the order they are listed.
 */
using System.Linq;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Repositories.Review;
using IReviewTagRepository = IXVARO.Eda.Repositories.Review.IReviewTagRepository;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
    internal class ReviewDataCreator : IReviewDataCreator
    {
        private readonly IDocumentSourceRepository _documentSourceRepository;
        private readonly IReviewUserRepository _edaReviewUserRepository;
        private readonly IReviewsRepository _reviewsRepository;
        private readonly IReviewTagRepository _reviewTagRepository;

        public ReviewDataCreator(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            // All four repositories come from the same case repository factory, so each write
            // targets the same case.
            _edaReviewUserRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewUserRepository>();
            _reviewsRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewsRepository>();
            _documentSourceRepository = edaCaseRepositoryFactory.CreateCaseRepository<IDocumentSourceRepository>();
            _reviewTagRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewTagRepository>();
        }

        public int CreateReview(Review review, int reviewItemCount, int? parentReviewId = null)
        {
            // The item count is passed twice to ReviewObject.New, so both count arguments start
            // with the same value.
            ReviewObject reviewObject = ReviewObject.New(review, reviewItemCount, reviewItemCount, parentReviewId);
            int reviewId = _reviewsRepository.Create(reviewObject);
            // The user write is skipped when no users are assigned, so a review without users gets
            // no user rows.
            if (review.AssignedUsers.Any())
            {
                _edaReviewUserRepository.SetUsers(reviewId, review.AssignedUsers);
            }
            CreateTags(review, reviewId);
            // Document sources are stored last, after the review id exists and tags are written.
            _documentSourceRepository.Create(reviewId, review.DocumentSourceType, review.DocumentSourceIds);
            return reviewId;
        }

        public void CompleteCreation(int reviewId)
        {
            ReviewObject reviewObject = _reviewsRepository.Get(reviewId);
            // The record is loaded, changed and written back as a whole, so fields changed by
            // others since it was loaded are overwritten by this copy.
            reviewObject.ReviewState = IXVARO.Eda.Review.ReviewStates.Pending;
            _reviewsRepository.Update(reviewObject);
        }

        /// <summary>
        /// The second parameter is the review id returned by the reviews repository.
        /// </summary>
        private void CreateTags(Review review, int reviewDataObject)
        {
            _reviewTagRepository.Create(reviewDataObject, review.PrimaryTagId, ReviewTagType.PrimaryTag, 0);

            var sortOrder = 0;
            foreach (var tag in review.AdditionalTags)
            {
                // The counter is bumped before each write, so two additional tags get orders 1 and
                // 2, after the primary tag's 0.
                sortOrder++;
                _reviewTagRepository.Create(reviewDataObject, tag, ReviewTagType.OptionalTag, sortOrder);
            }
        }
    }
}
