/*
 * Extends ReviewInfo with batch availability figures: available and open assigned counts, plus
 * optional next-available and first-assigned batch ids.
 */
namespace IXVARO.Eda.Models.ReviewProjects
{
	public class UserReviewInfo : ReviewInfo
	{
		public int AvailableBatches { get; internal set; }

		public int? NextAvailableBatchId { get; internal set; }

		public int? FirstAssignedBatchId { get; internal set; }

		public int OpenAssignedBatches { get; internal set; }
	}
}
