/*
 * Case name and uuid pair, shaped like CaseIdentificationInfo but with Case-prefixed property
 * names.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{CaseName, nq}")]
    public sealed class CaseListingIdentificationInfo
    {
        public string CaseName { get; init; }

        public string CaseUuid { get; init; }
    }
}
