/*
 * Sets up the creation of a link: credentials, a local or remote exporter, and a process memory
 * limit, with shared default and minimum constants.
 */
using System;

namespace OILink.API
{
    public static class OILinkConfigurationConstants
    {
        public const int DEFAULT_PROCESS_MEM_LIMIT = 1024;
        public const int MINIMUM_PROCESS_MEM_LIMIT = 200;
    }

    public interface IOILinkConfiguration : IEquatable<IOILinkConfiguration>
    {
        IAuthenticate Authenticate { get; }

        ExporterType ExpType { get; }

        int ProcessMemoryLimit { get; set; }
    }
}
