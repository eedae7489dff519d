using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Sinks;
using Relativity.TransferApi.Core.Telemetry.Sinks.File;
using Relativity.TransferApi.Interfaces.Telemetry;
using System.Collections.Generic;
using System.Linq;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry.Sinks.File
{
	internal interface IFileTelemetryAdapter
	{
		/// <summary>
		/// Turns an event or a metric into one line of text; the overload is chosen by the
		/// argument's static type.
		/// </summary>
		string Adapt(ITelemetryEvent telemetryEvent);
		string Adapt(ITelemetryMetric telemetryMetric);
	}
}
