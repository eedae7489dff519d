/*
 * Init-only snapshot of an agent's throughput and processed container count.
 */
using System.Diagnostics;

namespace IXVARO.EdaData.Management
{
    [DebuggerDisplay("Throughput:{Throughput}, Processed:{ContainerProcessed}")]
    public sealed class AgentProgressInfo
    {
        public long ContainerProcessed { get; init; }

        public double Throughput { get; init; }
    }
}
