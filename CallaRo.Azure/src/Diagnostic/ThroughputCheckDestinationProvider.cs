/*
 * Builds the diagnostic folder path for one job on a fileshare host: the host, then the diagnostic
 * directory constant, then "Throughput-check-" followed by the job GUID.
 */
using System;
using System.IO;
using CallaRo.Interfaces.Paths;

namespace CallaRo.Azure.Diagnostic
{
    internal static class ThroughputCheckDestinationProvider
    {
        public static string CreateDestinationPath(FileshareHost fileshareHostName, Guid diagnosticJobId)
        {
            return Path.Combine(fileshareHostName.Host, Constants.DIAGNOSTIC_DIRECTORY_NAME, $"Throughput-check-{diagnosticJobId}");
        }
    }
}
