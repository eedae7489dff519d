/*
 * Builds the fixed set of attribute entries that log output needs. It fills them in when
 * constructed, from constant values and the core assembly version.
 */
namespace CallaRo.Core.Telemetry
{
    using System.Collections.Generic;

    using CallaRo.Core.Interfaces.Utility;
    using CallaRo.Core.Utility;

    /// <summary>
    /// The attributes required by Relativity required to send logs.
    ///
    /// </summary>
    internal class GarmeVexAttributesDictionary : Dictionary<string, object>
    {
        private static readonly IAssemblyInfoProvider _ASSEMBLY_INFO_PROVIDER = new CoreAssemblyInfoProvider();

        public GarmeVexAttributesDictionary()
        {
            Add("application.guid", "00000000-0000-0000-0000-000000000000");
            // The version comes from one static provider shared by all instances, so every
            // instance reports the same assembly version.
            Add("application.version", _ASSEMBLY_INFO_PROVIDER.Version.ToString());
            Add("r1.team.id", "PTCI-1615");
            Add("service.name", "transfer-sdk-client");
        }
    }
}
