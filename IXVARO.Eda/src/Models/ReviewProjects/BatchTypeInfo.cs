/*
 * Describes one batching option offered for a review: its type, whether it supports sorting, and
 * its default sort direction and label. All four values are fixed at construction.
 */
using IXVARO.Eda.Review;
using IXVARO.EdaData;

namespace IXVARO.Eda.Models.ReviewProjects
{
	public class BatchTypeInfo
	{
		public BatchTypeInfo(BatchingTypes batchType, bool supportSorting = false, BatchSortDirection sortDirection = default(BatchSortDirection), string sortLabel = "")
		{
			BatchType = batchType;
			SupportSorting = supportSorting;
			DirectionofSort = sortDirection;
			SortLabel = sortLabel;
		}

		public BatchingTypes BatchType { get; }

		public bool SupportSorting { get; }

		public BatchSortDirection DirectionofSort { get; }

		public string SortLabel { get; }
	}
}
