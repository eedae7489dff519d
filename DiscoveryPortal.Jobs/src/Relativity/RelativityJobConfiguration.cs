/*
 * Immutable settings for a Relativity import job: the error recovery, native file copy and
 * overwrite modes, set only at initialization.
 */
using DiscoveryPortal.Domain.Relativity;

namespace DiscoveryPortal.Jobs.Relativity
{
    public sealed record RelativityJobConfiguration
    {
        public RelativityEnums.RelativityErrorRecoveryModeEnum ErrorRecoveryMode { get; init; }

        public RelativityEnums.RelativityNativeFileCopyModeEnum NativeFileMode { get; init; }

        public RelativityEnums.RelativityOverwriteModeEnum OverwriteMode { get; init; }
    }
}
