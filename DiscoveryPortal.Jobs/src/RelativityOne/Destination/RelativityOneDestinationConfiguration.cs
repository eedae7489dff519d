/*
 * Init-only settings record for a RelativityOne destination, with the same members as the
 * Relativity destination settings plus a RelativityFolder string; CompletionWait also defaults to
 * five seconds.
 */
using DiscoveryPortal.Domain.Jobs;
using static DiscoveryPortal.Domain.Relativity.RelativityEnums;
using System;

namespace DiscoveryPortal.Jobs.Relativity.Destination
{
    internal record RelativityOneDestinationConfiguration
    {
        public int BatchSize { get; init; }
        public TimeSpan CompletionWait { get; init; } = TimeSpan.FromSeconds(5);
        public RelativityNativeFileCopyModeEnum NativeFileMode { get; init; }
        public RelativityOverwriteModeEnum OverwriteMode { get; init; }
        public int RelativityWorkspaceId { get; init; }
        public string RelativityFolder { get; init; }
        public SourceApplication Source { get; init; }
        public string IxvaroExportFolder { get; init; }
    }
}
