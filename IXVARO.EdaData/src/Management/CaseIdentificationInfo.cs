/*
 * Minimal case identity: display name and uuid, both set once at construction.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Name, nq}")]
    public sealed class CaseIdentificationInfo
    {
        public string Name { get; init; }

        public string Uuid { get; init; }
    }
}
