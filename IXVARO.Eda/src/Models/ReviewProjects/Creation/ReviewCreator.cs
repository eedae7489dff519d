/*
 * Creates a review in a fixed order. It selects documents, validates the review against the
 * included count, and writes the review record. It then stores the item links, runs the creation
 * processor and marks creation complete. If any of those last three steps throws, the new review
 * is deleted and the exception rethrown. A failure in selection, validation or record creation
 * propagates before any review id exists, so nothing is deleted.
 */
using System;
using System.Linq;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Repositories.Review;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	internal class ReviewCreator : IReviewCreator
	{
		private readonly IReviewDataCreator _reviewDataCreator;
		private readonly IReviewDocumentSelector _reviewDocumentSelector;
		private readonly IReviewCreationProcessor _reviewCreationProcessor;
		private readonly IReviewCreationValidator _reviewCreationValidator;
		private readonly IReviewDeleter _reviewDeleter;
		private readonly IReviewInventoryItemsRepository _reviewInventoryItemsRepository;

		public ReviewCreator(IEdaCaseRepositoryFactory edaCaseRepositoryFactory,
			IReviewDataCreatorFactory reviewDataCreatorFactory,
			IReviewDocumentSelector reviewDocumentSelector,
			IReviewCreationProcessor reviewCreationProcessor,
			IReviewCreationValidator reviewCreationValidator, IReviewDeleter reviewDeleter)
		{
			_reviewDocumentSelector = reviewDocumentSelector;
			_reviewCreationProcessor = reviewCreationProcessor;
			_reviewCreationValidator = reviewCreationValidator;
			_reviewDeleter = reviewDeleter;
			_reviewDataCreator = reviewDataCreatorFactory.CreateReviewDataCreator(edaCaseRepositoryFactory);
			_reviewInventoryItemsRepository = edaCaseRepositoryFactory.CreateCaseRepository<IReviewInventoryItemsRepository>();
		}

		public int CreateReview(Review review)
		{
			var reviewDocumentSelectionResults = _reviewDocumentSelector.ChooseDocumentsForReview(review);

			_reviewCreationValidator.ValidateReview(review, reviewDocumentSelectionResults.IncludedInventoryItemIds.Count);

			var reviewId = _reviewDataCreator.CreateReview(review, reviewDocumentSelectionResults.IncludedInventoryItemIds.Count);

			try
			{
				_reviewInventoryItemsRepository.Create(reviewId, reviewDocumentSelectionResults.IncludedInventoryItemIds);
				// false marks this as a fresh creation; ReviewUpdater passes true when adding
				// documents to an existing review.
				_reviewCreationProcessor.Process(reviewId, review, reviewDocumentSelectionResults, false);
				_reviewDataCreator.CompleteCreation(reviewId);
			}
			catch (Exception)
			{
				// Deleting undoes the record and any partial links or batches before the original
				// exception resurfaces; throw keeps its stack trace.
				_reviewDeleter.Delete(reviewId);
				throw;
			}

			return reviewId;
		}
	}
}
