using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using System.Collections.Generic;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	/// <summary>
	/// Observable for three element types; with more than one IObservable&lt;T&gt;, Rx extension
	/// methods such as Subscribe with a lambda cannot infer T and need a cast to the wanted
	/// interface.
	/// </summary>
	internal interface IEnumerationJob : IObservable<EnumerationStatistic>, IObservable<IDirectory>, IObservable<IBucketsProvider>
	{
		Task<EnumerationResult> ExecuteAsync(CancellationToken cancellationToken);
	}
}
