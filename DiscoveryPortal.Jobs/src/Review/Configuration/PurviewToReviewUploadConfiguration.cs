/*
 * Project upload configuration over FileGroup groups that also carries the Purview case, export
 * and cloud connector names and ids as settable public fields.
 */
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
	public sealed record PurviewToReviewUploadConfiguration : ReviewProjectUploadConfiguration<FileGroup>
	{
		public string PurviewCaseName;

		public string PurviewCaseId;

		public string PurviewExportName;

		public string PurviewExportId;

		public string CloudConnectorName;
	}
}
