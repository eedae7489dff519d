using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Events;
using Relativity.TransferApi.Core.Telemetry.Metrics.Machine;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry
{
	/// <summary>
	/// Adds no members: a marker type, so legacy event producers can be told apart from, or
	/// resolved separately from, other IEventProducer implementations.
	/// </summary>
	internal interface ILegacyEventProducer : IEventProducer
	{
	}
}
