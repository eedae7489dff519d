using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.AsyncPipeline;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.QualityCheck;
using Serilog;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.QualityCheck
{
	internal interface IQualityCheckPipelineFactory
	{
		/// <summary>
		/// Two tokens are in play: qcProcessCancellationToken is fixed at creation, while
		/// ExecuteAsync gets its own per run, so each can cancel apart from the other. Each call
		/// builds a pipeline for one transfer.
		/// </summary>
		IQualityCheckPipeline Create(ITransfer transfer, CancellationToken qcProcessCancellationToken);
	}
}
