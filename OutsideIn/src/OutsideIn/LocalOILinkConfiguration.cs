using OILink;
using OILink.API;

namespace OutsideIn
{
    /// <summary>
    /// Settings of a link to the engine on this machine: the caller's authentication handler and
    /// the process memory limit. Links with equal settings can share a process.
    /// </summary>
    public class LocalOILinkConfiguration : IOILinkConfiguration
    {
        public IAuthenticate Authenticate { get; }

        public ExporterType ExpType
        {
            get { return ExporterType.Local; }
        }

        public int ProcessMemoryLimit { get; set; } = OILinkConfigurationConstants.DEFAULT_PROCESS_MEM_LIMIT;

        public LocalOILinkConfiguration()
        {
        }

        public LocalOILinkConfiguration(IAuthenticate authenticate)
        {
            Authenticate = authenticate;
        }

        public bool Equals(IOILinkConfiguration other)
        {
            return other != null
                && ReferenceEquals(Authenticate, other.Authenticate)
                && ExpType == other.ExpType
                && ProcessMemoryLimit == other.ProcessMemoryLimit;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IOILinkConfiguration);
        }

        public override int GetHashCode()
        {
            return (Authenticate?.GetHashCode() ?? 0) ^ ProcessMemoryLimit;
        }
    }
}
