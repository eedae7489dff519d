/*
 * Gives telemetry sinks their own repository type over DisposableRepository, adding no members.
 */
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Telemetry;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal class TelemetrySinkRepository : DisposableRepository<ITelemetrySink>
	{
	}
}
