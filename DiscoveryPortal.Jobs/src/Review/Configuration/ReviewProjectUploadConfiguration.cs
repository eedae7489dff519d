/*
 * Abstract base that adds the target project, upload name and custodian to the inherited upload
 * settings, for any NativeGroup group type.
 */
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
	public abstract record ReviewProjectUploadConfiguration<T>
		: ReviewUploadConfiguration<T>, IReviewProjectUploadConfiguration
		where T : NativeGroup
	{
		public Project Project { get; init; }

		public string UploadName { get; init; }

		/// <summary>
		/// Empty rather than null when not set.
		/// </summary>
		public string CustodianName { get; init; } = "";
	}
}
