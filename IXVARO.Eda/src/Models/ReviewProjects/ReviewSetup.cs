/*
 * Reports which review types and batching options are offered. Standard and statistical reviews
 * both get Custodian and DocumentCreatedDate, each sortable and defaulting to ascending. Custodian
 * carries the "Date created" sort label. Priority is appended, without sorting, only when the
 * inventory model reports that review priority is set. Any other review type throws, so every
 * caller gets these defaults or an exception.
 */
using System;
using System.Collections.Generic;
using IXVARO.Eda.Models.CaseModels.Metadata;
using IXVARO.Eda.Repositories;
using IXVARO.Eda.Review;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.ReviewProjects
{
	internal sealed class ReviewSetup : IReviewSetup
	{
		private readonly IInventoryItemModel InventoryItemModel;

		public ReviewSetup(IEdaCaseRepositoryFactory edaCaseRepositoryFactory)
		{
			InventoryItemModel = edaCaseRepositoryFactory.EdaCase.InventoryItemModel;
		}

		public IEnumerable<BatchTypeInfo> GetEnabledBatchingTypes(ReviewTypes reviewType)
		{
			var returnvalue = new List<BatchTypeInfo>();

			returnvalue.AddRange(GetDefaultBatchingTypes(reviewType));

			// Priority depends on case data, so it is checked on every call rather than included
			// in the fixed defaults.
			if (InventoryItemModel.IsReviewPrioritySet())
			{
				returnvalue.Add(new BatchTypeInfo(BatchingTypes.Priority));
			}

			return returnvalue;
		}

		private IEnumerable<BatchTypeInfo> GetDefaultBatchingTypes(ReviewTypes reviewType)
		{
			if (reviewType == ReviewTypes.StandardReview || reviewType == ReviewTypes.StatisticalReview)
			{
				return new[]
				{
					new BatchTypeInfo(BatchingTypes.Custodian,true,BatchSortDirection.Ascending, "Date created"),
					new BatchTypeInfo(BatchingTypes.DocumentCreatedDate,true,BatchSortDirection.Ascending)
				};
			}

			// A review type outside the two supported ones is rejected here rather than returning
			// an empty list.
			throw new ArgumentOutOfRangeException(nameof(reviewType), reviewType, null);
		}

		public IEnumerable<ReviewTypes> GetEnabledReviewTypes()
		{
			return new[]
			{
				ReviewTypes.StatisticalReview,
				ReviewTypes.StandardReview
			};
		}
	}
}
