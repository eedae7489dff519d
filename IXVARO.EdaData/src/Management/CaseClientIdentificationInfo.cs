/*
 * A case's name and uuid together with its client. ClientId is nullable, so a case may carry no
 * client id.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Name, nq}")]
    public sealed class CaseClientIdentificationInfo
    {
        public string Client { get; init; }

        public int? ClientId { get; init; }

        public string Name { get; init; }

        public string Uuid { get; init; }
    }
}
