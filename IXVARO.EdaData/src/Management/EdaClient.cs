/*
 * Client record: integer id and display name.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("{Name, nq}")]
    public sealed class EdaClient
    {
        public int Id { get; init; }

        public string Name { get; init; }
    }
}
