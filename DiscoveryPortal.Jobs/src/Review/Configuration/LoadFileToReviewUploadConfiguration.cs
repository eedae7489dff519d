/*
 * Project upload configuration typed to DirectoryGroup groups, adding no members of its own.
 */
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
	public sealed record LoadFileToReviewUploadConfiguration : ReviewProjectUploadConfiguration<DirectoryGroup>;
}
