/*
 * Holds the data handed between pipeline steps: the transfer result and a storage path.
 */
using System;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Pipelines
{
	internal sealed class PipelinePayload
	{
		public TransferJobResult TransferResult { get; set; }

		public Uri DataLakeStoragePath { get; set; }
	}
}
