/*
 * Carries out per-item review work inside a batch: listing and paging batch items, reading and
 * setting tag decisions, skipping and claiming items, and reporting batch progress. Tag changes go
 * through the case tagging model, applied to the item's inventory id. The review decision itself
 * is recorded on the batch item. Primary tag and skip decisions then call the review status
 * updater for the batch. Repositories are created once in the constructor, and their data objects
 * are wrapped by the Create methods of ReviewBatchItem and ReviewBatchInventoryItem.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IXVARO.Eda.EarlyReview;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Repositories.Review;
using IXVARO.Eda.Review;
using IXVARO.Eda.Models.Tagging;
using IXVARO.Eda.Models.ReviewProjects.Batches;

namespace IXVARO.Eda.Models.ReviewProjects
{
    internal class BatchReviewModel : IBatchReviewModel
    {
        private readonly IReviewStatusUpdater _reviewStatusUpdater;
        private readonly IEdaTaggingModel _edaTaggingModel;
        private readonly IReviewBatchItemRepository _reviewBatchItemRepository;
        private readonly IReviewBatchRepository _reviewBatchRepository;
        private readonly IReviewTagRepository _reviewTagsRepository;
        private readonly IReviewsRepository _reviewRepository;
        private readonly IEdaCaseRepositoryFactory _edaCaseRepositoryFactory;

        public BatchReviewModel(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, 
            IEdaTaggingModel edaTaggingModel, IReviewStatusUpdaterFactory reviewStatusUpdaterFactory)
        {
            _edaTaggingModel = edaTaggingModel;
            _reviewBatchItemRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchItemRepository>();
            _reviewTagsRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewTagRepository>();
            _reviewBatchRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchRepository>();
            // The status updater is built from the same repository factory, so it works against
            // the same case.
            _reviewStatusUpdater = reviewStatusUpdaterFactory.CreateReviewStatusUpdater(edaCaseRepositoryFactory);
            _reviewRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewsRepository>();
            _edaCaseRepositoryFactory = edaCaseRepositoryFactory;

        }

        public int GetReviewBatchInventoryItemsPageCount(int reviewBatchId, int pageSize, ReviewFilters reviewFilter)
        {
            return _reviewBatchItemRepository
                .GetReviewBatchInventoryItemsPageCount(reviewBatchId, pageSize, reviewFilter);
        }

        /// <summary>
        /// The Select is deferred, so wrapping into ReviewBatchItem happens only when the caller
        /// enumerates the result.
        /// </summary>
        public IEnumerable<ReviewBatchItem> GetReviewBatchItems(int reviewBatchId, ReviewFilters reviewFilters)
        {
            return _reviewBatchItemRepository
                .GetReviewBatchItems(reviewBatchId, reviewFilters)
                .Select(ReviewBatchItem.Create);
        }

        /// <summary>
        /// Splits an item's tag rows into the primary tag and all other tags. The additional states
        /// are a deferred projection over the repository rows.
        /// </summary>
        public ReviewBatchItemTagInfo GetItemTagStates(int reviewBatchItemId)
        {
            var tagStates = _reviewBatchItemRepository.GetReviewBatchItemTagStates(reviewBatchItemId);
            // Only the first primary-tag row is used.
            var primaryTagState = tagStates.FirstOrDefault(f => f.ReviewTagType == ReviewTagType.PrimaryTag);
            IEnumerable<ReviewBatchItemTagState> additionalStates = tagStates
                .Where(t => t.ReviewTagType != ReviewTagType.PrimaryTag)
                .Select(dataObject => new ReviewBatchItemTagState()
                {
                    TagId = dataObject.TagId,
                    TagName = dataObject.TagName,
                    TagState = dataObject.IsTagged
                });

            return new ReviewBatchItemTagInfo()
            {
                PrimaryTagState = new ReviewBatchItemTagState()
                {
                    TagId = primaryTagState.TagId,
                    TagName = primaryTagState.TagName,
                    TagState = primaryTagState.IsTagged
                },
                AdditionalTagStates = additionalStates,
            };
        }

        /// <summary>
        /// Page and page size go straight to the repository along with the filter.
        /// GetReviewBatchInventoryItemsPageCount with the same page size and filter gives the
        /// matching page range.
        /// </summary>
        public IEnumerable<ReviewBatchInventoryItem> GetReviewBatchInventoryItems(int reviewBatchId, int page, int pageSize, ReviewFilters reviewFilter)
        {
            return _reviewBatchItemRepository
                .GetReviewBatchInventoryItems(reviewBatchId, page, pageSize, reviewFilter)
                .Select(ReviewBatchInventoryItem.Create);
        }

        public ReviewBatchItem GetReviewBatchItemById(int reviewBatchItemId)
        {
            return ReviewBatchItem
                .Create(_reviewBatchItemRepository.GetReviewBatchItem(reviewBatchItemId));
        }

        public ReviewBatchItem GetReviewBatchItemByInventoryId(int reviewBatchId, int inventoryId)
        {
            return ReviewBatchItem
                .Create(_reviewBatchItemRepository.GetReviewBatchItemByInventoryId(reviewBatchId, inventoryId));
        }

        /// <summary>
        /// This overload finds the batch item from the inventory id alone, without a batch id.
        /// </summary>
        public ReviewBatchItem GetReviewBatchItemByInventoryId(int inventoryId)
        {
            return ReviewBatchItem.Create(_reviewBatchItemRepository.GetReviewBatchItemByInventoryId(inventoryId));
        }

        /// <summary>
        /// Applies the primary decision in three steps. It adds or removes the batch's primary tag
        /// on the item's inventory id, then records PrimaryYes or PrimaryNo with the user on the
        /// batch item. Finally it updates the batch status and returns the updater's result.
        /// Because the tag change comes first, an exception there leaves the item state untouched.
        /// </summary>
        public int SetPrimaryTagState(int reviewBatchId, int reviewBatchItemId, bool primaryTagState, string userName, Guid userId)
        {
            // Only the first primary tag configured for the batch is used.
            var primaryTag = _reviewTagsRepository
                .GetReviewTagsForBatch(reviewBatchId, ReviewTagType.PrimaryTag)
                .FirstOrDefault();

            var inventoryIdInBatchItem = _reviewBatchItemRepository.GetReviewBatchItem(reviewBatchItemId);

            if (primaryTagState)
            {
                _edaTaggingModel.AddTag(new[] { inventoryIdInBatchItem.InventoryItemId }, primaryTag.TagId);
            }
            else
            {
                _edaTaggingModel.RemoveTag(new[] { inventoryIdInBatchItem.InventoryItemId }, primaryTag.TagId);
            }

            _reviewBatchItemRepository.UpdateItemState(reviewBatchItemId, userName, userId,
                GetReviewItemState(primaryTagState));

            return _reviewStatusUpdater.UpdateStateByBatchId(reviewBatchId);
        }

        /// <summary>
        /// Marks the item Skipped without changing any tags, then updates the status of the batch
        /// read from the item itself.
        /// </summary>
        public void SkipItem(int reviewBatchItemId, string userName, Guid userId)
        {
            var reviewBatchItem = _reviewBatchItemRepository.GetReviewBatchItem(reviewBatchItemId);

            _reviewBatchItemRepository.UpdateItemState(reviewBatchItemId, userName, userId, ReviewItemStates.Skipped);
            _reviewStatusUpdater.UpdateStateByBatchId(reviewBatchItem.ReviewBatchId);
        }

        /// <summary>
        /// Returns -1 when the review has no parent.
        /// </summary>
        public int GetReviewParentId(int reviewId)
        {
            var parentId = _reviewRepository.Get(reviewId).ParentId;
            if (!(parentId.HasValue))
                return -1;
            return parentId.Value;
        }

        /// <summary>
        /// Combines the batch progress row with the state of the review whose id the repository
        /// returns for this batch. Total decision time is stored in milliseconds, so 90000 becomes
        /// one minute thirty seconds.
        /// </summary>
        public ReviewBatchProgressInfo GetReviewBatchProgress(int reviewBatchId)
        {
            ReviewBatchProgressObject reviewBatchProgres = _reviewBatchRepository.GetBatchProgress(reviewBatchId);
            var reviewId = _reviewRepository.GetReviewParentIdFromBatchId(reviewBatchId);
            var review = _reviewRepository.Get(reviewId);
            return new ReviewBatchProgressInfo()
            {
                PrimaryYes = reviewBatchProgres.PrimaryYes,
                PrimaryNo = reviewBatchProgres.PrimaryNo,
                SkippedDocs = reviewBatchProgres.Skipped,
                TotalDecisionTime = TimeSpan.FromMilliseconds(reviewBatchProgres.TotalDuration),
                TotalDocuments = reviewBatchProgres.TotalItems,
                ReviewBatchState = reviewBatchProgres.ReviewBatchState,
                ReviewBatchId = reviewBatchProgres.ReviewBatchId,
                ReviewBatchName = reviewBatchProgres.ReviewBatchName,
                ReviewState = review.ReviewState,
                ReviewType = reviewBatchProgres.ReviewType,
            };
        }

        /// <summary>
        /// Accepts only tags configured as OptionalTag for the batch and throws
        /// ArgumentOutOfRangeException for any other tag. Unlike SetPrimaryTagState, it records no
        /// item state and triggers no status update.
        /// </summary>
        public void SetTagState(int reviewBatchId, int reviewBatchItemId, int tagId, bool tagState)
        {
            var reviewTags = _reviewTagsRepository
                .GetReviewTagsForBatch(reviewBatchId, ReviewTagType.OptionalTag);

            if (reviewTags.All(t => t.TagId != tagId))
            {
                throw new ArgumentOutOfRangeException("tagId", "The tagId specifed is not with review/batch.");
            }

            var inventoryIdInBatchItem = _reviewBatchItemRepository.GetReviewBatchItem(reviewBatchItemId);

            if (tagState)
            {
                _edaTaggingModel.AddTag(new[] { inventoryIdInBatchItem.InventoryItemId }, tagId);
            }
            else
            {
                _edaTaggingModel.RemoveTag(new[] { inventoryIdInBatchItem.InventoryItemId }, tagId);
            }
        }

        /// <summary>
        /// Passes the claim and user name straight to the repository.
        /// </summary>
        public void ClaimItem(int reviewBatchItemId, string username)
        {
            _reviewBatchItemRepository.ClaimItem(reviewBatchItemId, username);
        }

        /// <summary>
        /// True maps to PrimaryYes, false to PrimaryNo.
        /// </summary>
        private ReviewItemStates GetReviewItemState(bool primaryTagState)
        {
            return primaryTagState ? ReviewItemStates.PrimaryYes : ReviewItemStates.PrimaryNo;
        }

        /// <summary>
        /// Both accessors forward to the status updater and throw InvalidOperationException if it
        /// is null.
        /// </summary>
        public string EdaWebLocation
        {
            get
            {
                if(_reviewStatusUpdater == null)
                {
                    throw new InvalidOperationException("A ReviewStatusUpdater does not exist.");
                }
                return _reviewStatusUpdater.EdaWebLocation;
            }
            set
            {
                if(_reviewStatusUpdater == null) {
                    throw new InvalidOperationException("A ReviewStatusUpdater does not exist.");
                }
                _reviewStatusUpdater.EdaWebLocation = value;
            }
        }
    }
}
