/*
 * Translates a backend OperationStatus into the TransferStepState used for progress reporting
 * through one fixed lookup table built once for the type. Each listed status has exactly one step
 * state; New becomes InQueue, Cancelled becomes Canceled, and Fatal stays apart from Failed.
 */
using System.Collections.Generic;
using CallaRo.Core.Backend.Responses;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Transfer.Backend
{
	internal static class OperationStatusAdapter
	{
		/// <summary>
		/// Uses the dictionary indexer, so a status with no entry in the table throws
		/// KeyNotFoundException instead of yielding a default; a new OperationStatus member needs a
		/// matching entry here.
		/// </summary>
		public static TransferStepState GetStepState(OperationStatus operationStatus)
			=> _OPERATION_STATUS_TO_STEP_STATE_MAPPING[operationStatus];

		/// <summary>
		/// CompletedWithWarnings and the obsolete Inconclusive both map to CompletedWithWarnings;
		/// only Completed counts as a successful completion.
		/// </summary>
		private static readonly IDictionary<OperationStatus, TransferStepState> _OPERATION_STATUS_TO_STEP_STATE_MAPPING = new Dictionary<OperationStatus, TransferStepState>
		{
			{ OperationStatus.Cancelled,              TransferStepState.Canceled                  },
			{ OperationStatus.Completed,              TransferStepState.Completed                 },
			{ OperationStatus.CompletedWithWarnings,  TransferStepState.CompletedWithWarnings     },
			{ OperationStatus.Failed,                 TransferStepState.Failed                    },
			{ OperationStatus.New,                    TransferStepState.InQueue                   },
			{ OperationStatus.InProgress,             TransferStepState.InProgress                },
#pragma warning disable CS0618 // the obsolete status can still arrive from the service
			{ OperationStatus.Inconclusive,           TransferStepState.CompletedWithWarnings     },
#pragma warning restore CS0618
			{ OperationStatus.Fatal,                  TransferStepState.Fatal                     }
		};
	}
}
