using DiscoveryPortal.Common;
using DiscoveryPortal.Infrastructure;

namespace DiscoveryPortal.Jobs.Tests
{
    /// <summary>
    /// The program's start (025 Services) adds 032's infrastructure converters and then 004's job
    /// converters to the shared JSON settings; done here the same way, once, before any use.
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
                InfrastuctureJsonConverters.AddInfrastructureConverters(options);
                JobsJsonConverters.AddJobConverters(options);
                done = true;
            }
        }
    }
}
