/*
 * Holds the outcome of choosing documents for a review: included inventory ids, and excluded
 * documents with the reason for each.
 */
using System.Collections.Generic;
using IXVARO.Eda.Repositories.Objects;

namespace IXVARO.Eda.Models.ReviewProjects.Creation
{
	class ReviewDocumentSelectionResults
	{
		public ReviewDocumentSelectionResults()
		{
			// Empty arrays make Count read zero when nothing is set. Adding to them throws, so
			// callers replace the collection instead, as ReviewUpdater does.
			IncludedInventoryItemIds = new int[0];
			ReviewDocumentExclusions = new ReviewDocumentExclusion[0];
		}

		public ICollection<int> IncludedInventoryItemIds { get; set; }

		public ICollection<ReviewDocumentExclusion> ReviewDocumentExclusions { get; set; }
	}

	class ReviewDocumentExclusion
	{
		public InventoryItemSourceInfoObject InventoryItemSourceInfoObject { get; set; }

		public ReviewDocumentExclusionType ReviewDocumentExclusionType { get; set; }
	}
}
