/*
 * Holds the three Relativity job modes as settable properties, and ToApi copies them field for
 * field into a new RelativityJobConfiguration. The ToApi extension beside the controller does the
 * reverse copy, so a new mode field needs adding in both places.
 */
using DiscoveryPortal.Domain.Jobs;
using DiscoveryPortal.Domain.Relativity;
using DiscoveryPortal.Jobs.Relativity;

namespace DiscoveryPortal.Api.Jobs.Relativity
{
	public sealed class RelativityConfiguration
	{
		public RelativityEnums.RelativityErrorRecoveryModeEnum ErrorRecoveryMode { get; set; }

		public RelativityEnums.RelativityNativeFileCopyModeEnum NativeFileMode { get; set; }

		public RelativityEnums.RelativityOverwriteModeEnum OverwriteMode { get; set; }

		public RelativityJobConfiguration ToApi()
		{
			return new RelativityJobConfiguration
			{
				ErrorRecoveryMode = ErrorRecoveryMode,
				NativeFileMode = NativeFileMode,
				OverwriteMode = OverwriteMode
			};
		}
	}
}
