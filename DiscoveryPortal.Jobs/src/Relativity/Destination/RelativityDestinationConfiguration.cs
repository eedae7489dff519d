/*
 * Init-only settings record for a Relativity destination: batch size, completion wait, native-file
 * copy and overwrite modes, workspace id, source application and an export folder, all set through
 * object initializers.
 */
using DiscoveryPortal.Domain.Jobs;
using static DiscoveryPortal.Domain.Relativity.RelativityEnums;
using System;

namespace DiscoveryPortal.Jobs.Relativity.Destination
{
    internal record RelativityDestinationConfiguration
    {
        public int BatchSize { get; init; }
        /// <summary>
        /// Keeps five seconds unless an initializer supplies another value; the other properties
        /// fall back to type defaults such as zero or null.
        /// </summary>
        public TimeSpan CompletionWait { get; init; } = TimeSpan.FromSeconds(5);
        public RelativityNativeFileCopyModeEnum NativeFileMode { get; init; }
        public RelativityOverwriteModeEnum OverwriteMode { get; init; }
        public int RelativityWorkspaceId { get; init; }
        public SourceApplication Source { get; init; }
        public string IxvaroExportFolder { get; init; }
    }
}
