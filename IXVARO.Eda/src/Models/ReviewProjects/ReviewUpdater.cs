/*
 * Applies edits to an existing review. Name, instructions, tags and assigned users are always
 * saved. For standard reviews it also reruns document selection from the stored settings with the
 * given source ids. It batches only documents not yet in the review, using the update flag so
 * ordinals continue, and records newly added document sources. If that path throws, the deleter
 * removes the new batch details and the exception is rethrown. Batches whose user was unassigned
 * drop from Assigned back to Available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models.ReviewProjects.Creation;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.Eda.Review;
using IXVARO.Eda.Repositories.Review;

namespace IXVARO.Eda.Models.ReviewProjects
{
	internal class ReviewUpdater : IReviewUpdater
	{
		private readonly IReviewUserRepository _edaReviewUserRepository;
		private readonly IReviewBatchRepository _reviewBatchRepository;
		private readonly IReviewBatchUserRepository _reviewBatchUsersRepository;
		private readonly IReviewsRepository _reviewRepository;
		private readonly IReviewTagRepository _reviewTagRepository;
		private readonly IReviewDocumentSelector _reviewDocumentSelector;
		private readonly IReviewCreationProcessor _reviewCreationProcessor;
		private readonly IReviewCreationValidator _reviewCreationValidator;
		private readonly IReviewInventoryItemsRepository _reviewInventoryItemsRepository;
		private readonly IDocumentSourceRepository _documentSourceRepository;
		private readonly IReviewDeleter _reviewDeleter;

		public ReviewUpdater(IEdaCaseRepositoryFactory edaCaseRepositoryFactory, IReviewDocumentSelector reviewDocumentSelector, IReviewCreationProcessor reviewCreationProcessor, IReviewCreationValidator reviewCreationValidator, IReviewDeleter reviewDeleter)
		{
			_reviewDeleter = reviewDeleter;
			_reviewDocumentSelector = reviewDocumentSelector;
			_reviewCreationProcessor = reviewCreationProcessor;
			_reviewCreationValidator = reviewCreationValidator;
			_edaReviewUserRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewUserRepository>();
			_reviewRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewsRepository>();
			_reviewBatchUsersRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchUserRepository>();
			_reviewBatchRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewBatchRepository>();
			_reviewTagRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewTagRepository>();
			_reviewInventoryItemsRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewInventoryItemsRepository>();
			_documentSourceRepository = edaCaseRepositoryFactory.CreateCaseRepository<IDocumentSourceRepository>();
		}

		public void Update(int reviewId, string username, string name, string instructions, ICollection<Guid> assignedUsers, ICollection<int> selectedTags, ICollection<int> groupItemIds)
		{
			// The name and instructions change only on the fetched object; they are saved later in
			// UpdateRepository.
			var review = _reviewRepository.Get(reviewId);
			review.Name = name;
			review.Instruction = instructions;

			if (review.ReviewType == ReviewTypes.StandardReview)
			{
				// Rebuilds a creation request from the stored review, so selection, validation and
				// batching reuse the creation logic; groupItemIds become the document source ids.
				var createReview = RetrieveReview(review, groupItemIds);

				ICollection<int> currentDocSources = null;

				ICollection<int> newDocSources = null;

				// Current sources are loaded only when ids are supplied; otherwise they stay null
				// and the source step below is skipped.
				if (createReview.DocumentSourceIds.Count > 0)
				{
					currentDocSources = GetDocumentSourceIds(createReview);
				}

				// Validation gets zero as the document count and true as the last argument, unlike
				// creation, which passes the selected count.
				_reviewCreationValidator.ValidateReview(createReview, 0, currentDocSources, true);

				var hasNewDocuments = _reviewDocumentSelector.ChooseDocumentsForReview(createReview);
				// Except drops ids already linked to the review and any duplicates. For example,
				// selection {1,2,3,4} against existing {1,2} leaves {3,4}, a count of 2.
				hasNewDocuments.IncludedInventoryItemIds = hasNewDocuments.IncludedInventoryItemIds.Except(_reviewInventoryItemsRepository.GetInventoryIds(reviewId)).ToList();
				var count = hasNewDocuments.IncludedInventoryItemIds.Count;

                try
                {
					// Both counts grow by the new documents only. With none, no batches are made,
					// but the rest of the update still runs.
					if (count > 0)
					{
						review.SourceDocumentCount = review.SourceDocumentCount + count;
						review.DocumentCount = review.DocumentCount + count;
						// The new batches take the updating user as creator instead of the
						// original creator copied in RetrieveReview.
						createReview.Creator = username;
						CreateBatches(reviewId, hasNewDocuments, createReview);
					}

					if (createReview.DocumentSourceIds.Count > 0 && currentDocSources != null)
					{
						// Only sources not already stored are created: current {5,6} and requested
						// {5,6,7} give {7}.
						newDocSources = createReview.DocumentSourceIds.Except(currentDocSources).ToList();
						if (newDocSources.Count > 0)
						{
							_documentSourceRepository.Create(createReview.Id, createReview.DocumentSourceType, newDocSources);
						}
					}
					UpdateRepository(review, reviewId, selectedTags, assignedUsers);
				}				
				catch (Exception)
				{
					// newDocSources is still null if the failure came before the source step; the
					// deleter also gets the ids that were meant to be added.
					_reviewDeleter.DeleteBatchDetails(reviewId, hasNewDocuments.IncludedInventoryItemIds, newDocSources);
				   throw;
				}
			}
            else
            {
				UpdateRepository(review, reviewId, selectedTags, assignedUsers);
			}
		}

		/// <summary>
		/// The review and tags are saved first. Then users are replaced, batch assignments for
		/// users not in the list are removed, and their batches are freed.
		/// </summary>
		private void UpdateRepository(ReviewObject reviewObj, int reviewId, ICollection<int> selectedTags, ICollection<Guid> assignedUsers)
        {
			_reviewRepository.Update(reviewObj);
			_reviewTagRepository.UpdateTag(reviewId, selectedTags);
			_edaReviewUserRepository.SetUsers(reviewId, assignedUsers);
			var affectedBatches = _reviewBatchUsersRepository.RemoveReviewBatchUsersNotInList(reviewId, assignedUsers);
			SetAssignedToAvailable(affectedBatches);
		}

		/// <summary>
		/// Links the new items to the review before processing, the same order as creation.
		/// </summary>
		private void CreateBatches(int reviewId, ReviewDocumentSelectionResults reviewDocumentSelectionResults, Review review)
		{
			_reviewInventoryItemsRepository.Create(reviewId, reviewDocumentSelectionResults.IncludedInventoryItemIds);
			_reviewCreationProcessor.Process(reviewId, review, reviewDocumentSelectionResults, true);
		}

		/// <summary>
		/// Stored names map to request names here: SamplingType to SampleType and BatchMethod to
		/// BatchType. The nested initializers set properties on the SampleConfig and
		/// BatchConfiguration objects that Review already holds, rather than replacing them.
		/// </summary>
		private Review RetrieveReview(ReviewObject review, ICollection<int> groupItemIds)
		{
			var createReview = new Review()
			{
				ReviewType = review.ReviewType,
				DocumentSourceIds = groupItemIds ?? new List<int>(),
				Creator = review.CreatedBy,
				Instructions = review.Instruction,
				DocumentSourceType = review.DocumentSourceType,
				DocumentSourceIncludeFamily = review.DocumentSourceIncludeFamily,
				Name = review.Name,
				SampleType = review.SamplingType,
				SampleConfig =
					{
						ConfidenceInterval = review.ConfidenceInterval,
						ConfidenceLevel = review.ConfidenceLevel,
						FixedDocumentCount = review.FixedDocumentCount
					},
				BatchConfiguration =
					{
						BatchType = review.BatchMethod,
						MaxBatchSize = review.MaxBatchSize,
						SortDirection = review.BatchSortDirection
					},
				Id = review.Id
			};

			return createReview;
		}

		private void SetAssignedToAvailable(IEnumerable<int> affectedBatches)
		{
			// Only batches in the Assigned state are reset; any other state is left as is.
			foreach (var batchId in affectedBatches)
			{
				var batch = _reviewBatchRepository.Get(batchId);
				if (batch.ReviewBatchState == ReviewBatchState.Assigned)
				{
					_reviewBatchRepository.SetBatchState(batch.Id, ReviewBatchState.Available);
				}
			}
		}

		private ICollection<int> GetDocumentSourceIds(Review review)
		{
			// Looks up source records for this single review id and keeps only their source ids.
			return _documentSourceRepository.GetDocumentSourceInfos(new[] { review.Id }).Select(d => d.DocumentSourceId).ToList();
		}
	}
}
