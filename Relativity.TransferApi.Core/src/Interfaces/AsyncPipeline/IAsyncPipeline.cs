using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.AsyncPipeline;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.AsyncPipeline
{
	/// <summary>
	/// Built by IPipelineBuilder.Build; no token here, since cancellation is chosen while building.
	/// </summary>
	internal interface IAsyncPipeline
	{
		Task InitAsync();
		Task ExecuteAsync();
	}
}
