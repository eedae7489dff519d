/*
 * Assembles review read models from several case repositories: the review row, its document
 * sources, tags, assigned users and batch details. GetReview rebuilds the full Review. The info
 * methods pass repository summary rows through the review info factory, then attach document
 * source names and, for admin views, assigned users. The bulk methods load sources and users once
 * for all reviews and filter them per review. Because those methods are iterators, their
 * repository calls run only when enumeration starts. GetReviewDetails combines an optional info
 * object with one page of batch details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Repositories.Review;
using IXVARO.Eda.Review;
using IXVARO.Eda.Models.ReviewProjects.Batches;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewRetriever : IReviewRetriever
    {
        private readonly IBatchDetailFactory _batchDetailFactory;
        private readonly IDocumentSourceRepository _documentSourceRepository;
        private readonly IReviewBatchRepository _reviewBatchRepository;
        private readonly IReviewInfoFactory _reviewInfoFactory;
        private readonly IReviewsRepository _reviewsRepository;
        private readonly IReviewTagRepository _reviewTagRepository;
        private readonly IReviewUserRepository _reviewUserRepository;

        public ReviewRetriever(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, 
            IReviewInfoFactory reviewInfoFactory, IBatchDetailFactory batchDetailFactory)
        {
            _reviewInfoFactory = reviewInfoFactory;
            _batchDetailFactory = batchDetailFactory;
            _reviewsRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewsRepository>();
            _documentSourceRepository = edaCaseRepositoryFactory.CreateCaseRepository<IDocumentSourceRepository>();
            _reviewBatchRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchRepository>();
            _reviewTagRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewTagRepository>();
            _reviewUserRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewUserRepository>();
        }

        /// <summary>
        /// The review is expected to exist, because the result of Get is used without a null check.
        /// </summary>
        public Review GetReview(int reviewId)
        {
            var review = _reviewsRepository.Get(reviewId);

            var docSourceIds = _documentSourceRepository.GetDocumentSourceInfos(new[] { reviewId })
                .Select(d => d.DocumentSourceId).ToList();

            var docSourceNames = _documentSourceRepository.GetDocumentSourceInfos(new[] { reviewId })
                .Select(d => d.Name).ToList();

            var reviewTags = _reviewTagRepository.GetForReview(reviewId);
            // First throws InvalidOperationException when the review has no tag of type
            // PrimaryTag. Every non-primary tag becomes part of AdditionalTags.
            var primaryTagId = reviewTags.First(f => f.ReviewTagType == ReviewTagType.PrimaryTag).TagId;
            var tags = reviewTags.Where(t => t.ReviewTagType != ReviewTagType.PrimaryTag)
                .Select(t => t.TagId).ToArray();

            ICollection<Guid> users = _reviewUserRepository.GetUsersForReview(reviewId);
            
            return new Review
            {
                ReviewType = review.ReviewType,
                Creator = review.CreatedBy,
                DocumentSourceIds = docSourceIds,
                DocumentSourceNames = docSourceNames,
                DocumentDisplayCount = review.SourceDocumentCount,
                Instructions = review.Instruction,
                DocumentSourceType = review.DocumentSourceType,
                DocumentSourceIncludeFamily = review.DocumentSourceIncludeFamily,
                Name = review.Name,
                PrimaryTagId = primaryTagId,
                SampleType = review.SamplingType,
                SampleConfig =
                {
                    ConfidenceInterval = review.ConfidenceInterval,
                    ConfidenceLevel = review.ConfidenceLevel,
                    FixedDocumentCount = review.FixedDocumentCount
                },
                BatchConfiguration =
                {
                    BatchType =  review.BatchMethod,
                    MaxBatchSize = review.MaxBatchSize,
                    SortDirection = review.BatchSortDirection
                },
                AdditionalTags = tags,
                AssignedUsers = users,
                Id = reviewId
            };
        }

        public UserReviewInfo GetUserReviewInfo(int reviewId, Guid userId)
        {
            var reviewInfo = _reviewsRepository.GetUserReview(reviewId, userId);
            var documentSourceInfos = _documentSourceRepository.GetDocumentSourceInfos(new[] { reviewInfo.ReviewId });
            // The factory supplies counts and progress. Source names are attached afterwards by
            // filtering the loaded sources on the review Id.
            var userReviewInfo = _reviewInfoFactory.CreateUserReviewInfo(reviewInfo);
            PopulateDocumentSources(userReviewInfo, documentSourceInfos);
            return userReviewInfo;
        }

        /// <summary>
        /// As an iterator, this method queries nothing until the first MoveNext. Each full
        /// enumeration repeats both repository calls and creates fresh objects.
        /// </summary>
        public IEnumerable<UserReviewInfo> GetUserReviewInfos(Guid userId)
        {
            ICollection<UserReviewInfoObject> reviews = _reviewsRepository.GetUserReviews(userId);
            // Document sources for all of the user's reviews are loaded in one call, then filtered
            // per review in PopulateDocumentSources.
            ICollection<DocumentSourceInfoObject> documentSourceInfos = _documentSourceRepository.GetDocumentSourceInfos(reviews.Select(r => r.ReviewId));

            foreach (UserReviewInfoObject reviewInfo in reviews)
            {
                var userReviewInfo = _reviewInfoFactory.CreateUserReviewInfo(reviewInfo);
                PopulateDocumentSources(userReviewInfo, documentSourceInfos);
                yield return userReviewInfo;
            }
        }

        public IEnumerable<ReviewInfo> GetReviewInfos()
        {
            ICollection<AdminReviewInfoObject> reviews = _reviewsRepository.GetAdminReviews();
            int[] reviewIds = reviews.Select(r => r.ReviewId).ToArray();
            ICollection<ReviewUserObject> users = _reviewUserRepository.GetUsersForReviews(reviewIds);
            ICollection<DocumentSourceInfoObject> documentSourceInfos = _documentSourceRepository.GetDocumentSourceInfos(reviewIds);
            
            foreach (AdminReviewInfoObject reviewInfo in reviews)
            {
                var adminReviewInfo = _reviewInfoFactory.CreateAdminReviewInfo(reviewInfo);
                // AssignedUsers is a deferred Where/Select over the preloaded users, so the filter
                // runs again each time a caller enumerates it.
                adminReviewInfo.AssignedUsers = users.Where(u => u.ReviewId == adminReviewInfo.Id).Select(u => u.UserId);
                PopulateDocumentSources(adminReviewInfo, documentSourceInfos);
                yield return adminReviewInfo;
            }
        }

        /// <summary>
        /// With skipReviewInfo true, ReviewInfo is left null and only the batch page is loaded.
        /// skipBatches and takeBatches go to the repository for paging; for example, 20 and 10
        /// fetch the third page of ten.
        /// </summary>
        public ReviewDetails GetReviewDetails(int reviewId, Guid userId, int skipBatches, int takeBatches, bool skipReviewInfo)
        {
            UserReviewInfo reviewInfo = null;
            if (!skipReviewInfo)
            {
                reviewInfo = GetUserReviewInfo(reviewId, userId);
            }
            
            IEnumerable<BatchDetailObject> details = _reviewBatchRepository.GetBatchDetails(reviewId, userId, skipBatches, takeBatches);
            // BatchDetails is a deferred Select, so the batch detail factory runs again on each
            // enumeration of the result.
            return new ReviewDetails
            {
                ReviewInfo = reviewInfo, 
                BatchDetails = details.Select(b => _batchDetailFactory.Create(b))
            };
        }

        public ReviewDetails GetReviewDetails(int reviewId, int skipBatches, int takeBatches, bool skipReviewInfo)
        {
            ReviewInfo reviewInfo = null;
            if (!skipReviewInfo)
            {
                reviewInfo = GetReviewInfo(reviewId);
            }

            IEnumerable<BatchDetailObject> details = _reviewBatchRepository.GetBatchDetails(reviewId, skipBatches, takeBatches);
            return new ReviewDetails
            {
                ReviewInfo = reviewInfo,
                BatchDetails = details.Select(b => _batchDetailFactory.Create(b))
            };
        }

        /// <summary>
        /// Unlike GetReviewInfos, this method gives the admin info the user collection directly,
        /// not a filtered query.
        /// </summary>
        public ReviewInfo GetReviewInfo(int reviewId)
        {
            AdminReviewInfoObject reviewInfo = _reviewsRepository.GetAdminReview(reviewId);
            ICollection<Guid> users = _reviewUserRepository.GetUsersForReview(reviewId);
            ICollection<DocumentSourceInfoObject> documentSourceInfos = _documentSourceRepository.GetDocumentSourceInfos(new[] { reviewInfo.ReviewId });
            var adminReviewInfo = _reviewInfoFactory.CreateAdminReviewInfo(reviewInfo);
            adminReviewInfo.AssignedUsers = users;
            PopulateDocumentSources(adminReviewInfo, documentSourceInfos);

            return adminReviewInfo;
        }

        /// <summary>
        /// Replaces DocumentSourceNames with a materialized list of the names whose ReviewId
        /// matches. A review with no sources gets an empty list.
        /// </summary>
        private void PopulateDocumentSources(ReviewInfo reviewInfo, ICollection<DocumentSourceInfoObject> documentSourceInfos)
        {
            reviewInfo.DocumentSourceNames = documentSourceInfos.Where(s => s.ReviewId == reviewInfo.Id).Select(s => s.Name).ToList();
        }
    }
}
