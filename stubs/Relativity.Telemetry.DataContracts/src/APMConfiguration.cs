// Stand-in for the telemetry data contracts (Relativity.Telemetry.DataContracts.Shared): the APM
// settings the metrics configuration service returns. No caller reads a member of it.
namespace Relativity.Telemetry.DataContracts.Shared
{
	public class APMConfiguration
	{
	}
}
