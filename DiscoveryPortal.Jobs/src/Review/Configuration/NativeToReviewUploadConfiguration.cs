using System.Collections.Generic;
using DiscoveryPortal.Domain.Native;

namespace DiscoveryPortal.Jobs.Review.Configuration
{
	/// <summary>
	/// Native uploads group inputs by file; unlike the other init-only properties, Psts has a
	/// public setter and no default, so it may be null.
	/// </summary>
	public sealed record NativeToReviewUploadConfiguration : ReviewProjectUploadConfiguration<FileGroup>
	{
		/// <summary>
		/// PSTs that will need mail messages extracted from them
		/// </summary>
		public IReadOnlyCollection<PstGroup> Psts { get; set; }
	}
}
