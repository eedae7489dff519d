using System.Collections.Generic;
using CallaRo.Core.Backend.Responses;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Transfer.Backend
{
	internal static class OperationStatusAdapter
	{
		/// <summary>
		/// Throws KeyNotFoundException for any status not listed in the mapping below, so a new
		/// backend status must be added here before it can be reported.
		/// </summary>
		public static TransferStepState GetStepState(OperationStatus operationStatus)
			=> _OPERATION_STATUS_TO_STEP_STATE_MAPPING[operationStatus];

		/// <summary>
		/// TransferCompleted and TransferRolledBack both map to CompletedWithFailed; only
		/// TransferSucceeded counts as a successful completion.
		/// </summary>
		private static readonly IDictionary<OperationStatus, TransferStepState> _OPERATION_STATUS_TO_STEP_STATE_MAPPING = new Dictionary<OperationStatus, TransferStepState>
		{
			{ OperationStatus.TransferCanceled,       TransferStepState.CompletedCanceled         },
			{ OperationStatus.TransferSucceeded,      TransferStepState.CompletedSuccessfuly      },
			{ OperationStatus.TransferCanceling,      TransferStepState.Cancelling              },
			{ OperationStatus.TransferCompleted,      TransferStepState.CompletedWithFailed        },
			{ OperationStatus.TransferNotBegun,       TransferStepState.NotStarted              },
			{ OperationStatus.TransferInProgress,     TransferStepState.Running               },
			{ OperationStatus.TransferRolledBack,     TransferStepState.CompletedWithFailed      },
			{ OperationStatus.TransferPaused,         TransferStepState.Paused                 }
		};
	}
}
