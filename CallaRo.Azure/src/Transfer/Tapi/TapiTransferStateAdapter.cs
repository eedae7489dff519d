/*
 * Translates Transfer API state objects into job states and step states by their exact runtime
 * type.
 */
using System;
using System.Collections.Generic;
using CallaRo.Interfaces.ProgressReporting;
using CallaRo.Interfaces.ProgressReporting.JobStates;
using Relativity.TransferApi.Interfaces.TransferStates;

namespace CallaRo.Azure.Transfer.Tapi
{
	internal static class TapiTransferStateAdapter
	{
		/// <summary>
		/// Each job state instance is created once and returned to every caller. The lookup uses
		/// GetType, so a subclass of a mapped type is not found and throws KeyNotFoundException.
		/// </summary>
		private static readonly IDictionary<Type, (ITransferJobState jobState, TransferStepState progressState)> _TRANSFER_STATE_TO_JOB_STATE_MAPPING =
			new Dictionary<Type, (ITransferJobState jobState, TransferStepState progressState)>
			{
				{typeof(TransferCancelled), (new TransferJobCancelled(), TransferStepState.Canceled)},
				{typeof(TransferCompleted), (new TransferJobCompleted(), TransferStepState.Completed)},
				{typeof(TransferFailed), (new TransferJobFailed(), TransferStepState.Failed)},
				{typeof(TransferCompletedWithWarnings), (new TransferJobCompletedWithWarnings(), TransferStepState.CompletedWithWarnings)},
				{typeof(TransferInProgress), (new TransferJobInProgress(), TransferStepState.InProgress)},
			};

		public static ITransferJobState GetJobState(ITransferState tapiTransferState)
		{
			return _TRANSFER_STATE_TO_JOB_STATE_MAPPING[tapiTransferState.GetType()].jobState;
		}

		/// <summary>
		/// Reads the same entry as GetJobState, so the job state and step state returned for one
		/// state object always correspond.
		/// </summary>
		public static TransferStepState GetStepState(ITransferState tapiTransferState)
		{
			return _TRANSFER_STATE_TO_JOB_STATE_MAPPING[tapiTransferState.GetType()].progressState;
		}
	}
}
