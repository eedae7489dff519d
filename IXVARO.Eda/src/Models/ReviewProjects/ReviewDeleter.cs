/*
 * Deletes a review, or selected batch details of one, through a reviews repository that is
 * obtained once from the case repository factory when the deleter is built.
 */
using System.Collections.Generic;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewDeleter : IReviewDeleter
    {
        private readonly IReviewsRepository _reviewsRepository;

        public ReviewDeleter(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
        {
            _reviewsRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewsRepository>();
        }

        public void Delete(int reviewId)
        {
            //Make sure review exists before we delete
            _reviewsRepository.Get(reviewId);
            // This line is reached only if the Get call above returned without throwing.
            _reviewsRepository.Delete(reviewId);
        }

        public void DeleteBatchDetails(int reviewId, ICollection<int> inventoryIds, ICollection<int> documentSourceIds)
        {
            // Passes the ids straight to the repository without first checking that the review
            // exists.
            _reviewsRepository.DeleteBatchDetails(reviewId, inventoryIds, documentSourceIds);
        }
    }
}
