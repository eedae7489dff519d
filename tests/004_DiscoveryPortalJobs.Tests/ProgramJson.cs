using DiscoveryPortal.Common;
using DiscoveryPortal.Domain.Native;
using DiscoveryPortal.Domain.Review;
using DiscoveryPortal.Domain.TimeZones;

namespace DiscoveryPortal.Jobs.Tests
{
    /// <summary>
    /// The program's start (025 Services) adds 032's infrastructure converters and then 004's job
    /// converters to the shared JSON settings. 032 is not built yet, so the value-record converters
    /// from its list that job configurations use are added here the same way, once, before any use.
    /// </summary>
    internal static class ProgramJson
    {
        private static readonly object gate = new();
        private static bool done;

        public static void Ensure()
        {
            lock (gate)
            {
                if (done) return;
                var options = JsonManager.JsonSerializerOptions;
                options.Converters.Add(ValueRecordConverter.IntConverter<ProjectId>());
                options.Converters.Add(ValueRecordConverter.StringConverter<TimeZoneId>());
                options.Converters.Add(ValueRecordConverter.StringConverter<FileGroupName>());
                options.Converters.Add(ValueRecordConverter.StringConverter<NativeFile>());
                options.Converters.Add(ValueRecordConverter.StringConverter<NativeDirectory>());
                JobsJsonConverters.AddJobConverters(options);
                done = true;
            }
        }
    }
}
