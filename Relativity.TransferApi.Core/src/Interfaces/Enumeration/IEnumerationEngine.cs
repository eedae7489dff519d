using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using System.Collections.Generic;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Polly;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface IEnumerationEngine
	{
		/// <summary>
		/// Same result and token as IEnumerationJob.ExecuteAsync, but the job is an argument, so
		/// one engine is not tied to one job.
		/// </summary>
		Task<EnumerationResult> ExecuteAsync(IEnumerationJob enumerationJob, CancellationToken cancellationToken);
	}
}
