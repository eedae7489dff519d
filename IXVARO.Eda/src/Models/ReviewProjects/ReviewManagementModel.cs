/*
 * Serves as the entry point for creating, reading, updating and deleting reviews within one case,
 * mostly by forwarding to collaborators built in the constructor from case-scoped factories. Reads
 * go to the review retriever or the repositories, deletes go to the deleter, and sample-size
 * questions go to the sample count generator. Creation and updates are dispatched by review type
 * through two dictionaries. Both are built once at construction from the review types the setup
 * reports as enabled. Access checks are answered by the review-user repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models.Review;
using IXVARO.Eda.Models.ReviewProjects.Creation;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Review;
using IXVARO.Eda.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class ReviewManagementModel : IReviewManagementModel, IReviewAccessModel
    {
        private readonly IDocumentSourceInventoryIdSelector _documentSourceInventoryIdSelector;
        private readonly IDictionary<ReviewTypes, IReviewCreator> _reviewCreators;
        private readonly IReviewDeleter _reviewDeleter;
        private readonly IReviewRetriever _reviewRetriever;
        private readonly IReviewSetup _reviewSetup;
        private readonly IReviewsRepository _reviewsRepository;
        private readonly IDictionary<ReviewTypes, IReviewUpdater> _reviewUpdater;
        private readonly IReviewUserRepository _reviewUserRepository;
        private readonly ISampleTypeCountGenerator _sampleTypeCountGenerator;

        /// <summary>
        /// Order matters: _reviewSetup and _reviewDeleter must be assigned before the two Load
        /// calls at the end, because both are passed into them.
        /// </summary>
        public ReviewManagementModel(IEdaCase edaCase,
            IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
            IReviewManagementModelDependencyFactory reviewManagementModelDependencyFactory,
            ISampleTypeCountGenerator sampleTypeCountGenerator,
            IDocumentSourceInventoryIdSelectorFactory documentSourceInventoryIdSelectorFactory,
            IReviewCreatorFactory reviewCreatorFactory,
            IReviewSetupFactory reviewSetupFactory)
        {
            _reviewSetup = reviewSetupFactory.CreateReviewSetup(edaCaseRepositoryFactory);
            
            _documentSourceInventoryIdSelector = documentSourceInventoryIdSelectorFactory.CreateChooser(edaCase);
            _sampleTypeCountGenerator = sampleTypeCountGenerator;
            _reviewsRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewsRepository>();
            _reviewUserRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewUserRepository>();
            _reviewRetriever = reviewManagementModelDependencyFactory.CreateReviewRetriever(edaCaseRepositoryFactory);
            _reviewDeleter = reviewManagementModelDependencyFactory.CreateDeleter(edaCaseRepositoryFactory);
            // Construction fails with ArgumentOutOfRangeException if the setup enables any review
            // type other than StandardReview or StatisticalReview.
            _reviewCreators = LoadReviewCreators(reviewCreatorFactory, edaCase, edaCaseRepositoryFactory, _reviewDeleter, _reviewSetup);
            _reviewUpdater = LoadReviewUpdaters(reviewCreatorFactory, edaCase, edaCaseRepositoryFactory, _reviewSetup, reviewManagementModelDependencyFactory, _reviewDeleter);
        }

        public bool CanAccessReview(int reviewId, Guid userId)
        {
            return _reviewUserRepository.CanAccessReview(reviewId, userId);
        }

        /// <summary>
        /// Requested users are merged into review.AssignedUsers without duplicates. A null
        /// collection is treated as empty, and review.AssignedUsers must already be non-null. For
        /// example, existing {A} plus requested {A, B} leaves {A, B}.
        /// </summary>
        public int CreateReview(Review review, ICollection<Guid> assignedUsers)
        {
            assignedUsers = assignedUsers ?? new List<Guid>();
            
            foreach (var user in assignedUsers)
            {
                if (!review.AssignedUsers.Contains(user)) review.AssignedUsers.Add(user);
            }

            // Creation is dispatched by the review's type. A type that was not enabled at
            // construction has no entry, so the dictionary indexer throws KeyNotFoundException.
            return _reviewCreators[review.ReviewType].CreateReview(review);
        }

        public void Delete(int id)
        {
            _reviewDeleter.Delete(id);
        }
        
        public int GetDocumentSourceCount(DocumentSourceTypes documentSourceType, IEnumerable<int> documentSourceIds, DocumentSourceIncludeFamilyTypes documentSourceIncludeFamily)
        {
            return _documentSourceInventoryIdSelector.GetDocumentSourceCount(documentSourceType, documentSourceIds, documentSourceIncludeFamily);
        }

        public int GetReviewBatchesCount(int reviewId, Guid? userId)
        {
            return _reviewsRepository.GetReviewBatchesCount(reviewId, userId);
        }

        public Review Get(int reviewId)
        {
            return _reviewRetriever.GetReview(reviewId);
        }

        public IEnumerable<BatchTypeInfo> GetEnabledBatchingTypes(ReviewTypes reviewType)
        {
            return _reviewSetup.GetEnabledBatchingTypes(reviewType);
        }

        public IEnumerable<ReviewTypes> GetEnabledReviewTypes()
        {
            return _reviewSetup.GetEnabledReviewTypes();
        }

        public int GetReviewBatchId(int reviewId)
        {
            return _reviewsRepository.GetReviewBatchId(reviewId);
        }

        public ReviewDetails GetReviewDetails(int reviewId, int skipBatches, int takeBatches, bool skipReviewInfo)
        {
            return _reviewRetriever.GetReviewDetails(reviewId, skipBatches, takeBatches, skipReviewInfo);
        }

        public ReviewDetails GetReviewDetails(int reviewId, Guid userId, int skipBatches, int takeBatches, bool skipReviewInfo)
        {
            return _reviewRetriever.GetReviewDetails(reviewId, userId, skipBatches, takeBatches, skipReviewInfo);
        }

        public ReviewInfo GetReviewInfo(int reviewId)
        {
            return _reviewRetriever.GetReviewInfo(reviewId);
        }

        public IEnumerable<ReviewInfo> GetReviewInfos()
        {
            return _reviewRetriever.GetReviewInfos();
        }

        public ReviewStates GetReviewState(int reviewId)
        {
            var review = _reviewsRepository.Get(reviewId);
            // A review the repository does not return (null) is reported as Pending instead of
            // raising an error.
            return review?.ReviewState ?? ReviewStates.Pending;
        }

        public ReviewStates GetStateByType(int reviewId, ReviewTypes reviewType)
        {
            return _reviewsRepository.GetChildState(reviewId, reviewType);
        }

        /// <summary>
        /// Get number of documents to sample
        /// </summary>
        public int GetSampleTypeCount(SamplingTypes samplingType, int documentSourceCount, decimal percentOfDocuments = 0,
            ConfidenceIntervals? confidenceInterval = null, ConfidenceLevels? confidenceLevel = null, int fixedDocumentCount = 0)
        {
            // All arguments, including the defaults of 0 and null, are passed unchanged to the
            // sample count generator.
            return _sampleTypeCountGenerator.GetSampleDocumentCount(
                samplingType, documentSourceCount, percentOfDocuments, confidenceInterval, confidenceLevel, fixedDocumentCount);
        }
        
        public UserReviewInfo GetUserReviewInfo(int reviewId, Guid userId)
        {
            return _reviewRetriever.GetUserReviewInfo(reviewId, userId);
        }

        public IEnumerable<UserReviewInfo> GetUserReviewInfos(Guid userId)
        {
            return _reviewRetriever.GetUserReviewInfos(userId);
        }

        public bool NameExists(string name, int? excludedReviewId = null)
        {
            return _reviewsRepository.NameExists(name, excludedReviewId);
        }

        public void Update(int reviewId, string username, string name, string instructions, ICollection<Guid> assignedUsers,
            ICollection<int> selectedTags, ICollection<int> groupItemIds, ReviewTypes reviewType)
        {
            // The updater is chosen by the reviewType argument the caller passes, not by the type
            // stored on the review. A type that was not enabled throws KeyNotFoundException.
            _reviewUpdater[reviewType].Update(reviewId, username, name, instructions, assignedUsers, selectedTags, groupItemIds);
        }

        private Dictionary<ReviewTypes, IReviewCreator> LoadReviewCreators(
            IReviewCreatorFactory reviewCreatorFactory,  IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory, 
            IReviewDeleter reviewDeleter, IReviewSetup reviewSetup)
        {
            // One standard creator instance is built and shared by the StandardReview and
            // StatisticalReview entries.
            var standardCreator = reviewCreatorFactory.CreateStandardReviewCreator(edaCase, edaCaseRepositoryFactory, reviewDeleter);
            
            // Each enabled type becomes a key mapped to the shared creator. A repeated type in the
            // enabled list makes ToDictionary throw ArgumentException.
            return reviewSetup.GetEnabledReviewTypes().ToDictionary(i => i, reviewType =>
            {
                if (reviewType == ReviewTypes.StandardReview ||
                    reviewType == ReviewTypes.StatisticalReview)
                {
                    return standardCreator;
                }

                throw new ArgumentOutOfRangeException(nameof(reviewType));
            });
        }

        private Dictionary<ReviewTypes, IReviewUpdater> LoadReviewUpdaters(
            IReviewCreatorFactory reviewCreatorFactory, IEdaCase edaCase, IEdaCaseRepositoryFactory edaCaseRepositoryFactory, 
            IReviewSetup reviewSetup, IReviewManagementModelDependencyFactory reviewManagementModelDependencyFactory,
            IReviewDeleter reviewDeleter)
        {
            // Mirrors LoadReviewCreators: a single standard updater serves both supported types,
            // and any other enabled type throws during construction.
            var reviewUpdater = reviewCreatorFactory.CreateStandardReviewUpdater(edaCase, edaCaseRepositoryFactory, reviewManagementModelDependencyFactory, reviewDeleter);
            
            return reviewSetup.GetEnabledReviewTypes().ToDictionary(i => i, reviewType =>
            {
                if (reviewType == ReviewTypes.StandardReview ||
                    reviewType == ReviewTypes.StatisticalReview)
                {
                    return reviewUpdater;
                }

                throw new ArgumentOutOfRangeException(nameof(reviewType));
            });

        }
    }
}
