/*
 * Converts a transfer state object into a small integer code for telemetry by testing its runtime
 * type.
 */
using Relativity.TransferApi.Interfaces.TransferStates;

namespace Relativity.TransferApi.Core.Telemetry
{
	internal static class TransferStateTelemetryExtensions
	{
		/// <summary>
		/// Returned for null and for any state type not matched below.
		/// </summary>
		public const int UNKNOWN_TRANSFER_STATE = -1;

		/// <summary>
		/// In progress maps to 1, completed to 2, completed with warnings to 3, cancelled to 4 and
		/// failed to 0. Checks run in this order and the first match wins, so a type deriving from
		/// an earlier one takes the earlier code.
		/// </summary>
		public static int GetTelemetryCodeNumber(this ITransferState transferState)
		{
			if (transferState is TransferInProgress)
			{
				return 1;
			}

			if (transferState is TransferCompleted)
			{
				return 2;
			}

			if (transferState is TransferCompletedWithWarnings)
			{
				return 3;
			}

			if (transferState is TransferCancelled)
			{
				return 4;
			}

			if (transferState is TransferFailed)
			{
				return 0;
			}

			return UNKNOWN_TRANSFER_STATE;
		}
	}
}
