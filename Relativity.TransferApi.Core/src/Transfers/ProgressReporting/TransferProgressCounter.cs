/*
 * Counts finished items of a transfer from progress events, updating its counters through
 * Interlocked so concurrent events are not lost. Succeeded and skipped items share one counter and
 * failures use another; a restart clears only the failure counter, so CurrentCount afterwards
 * keeps successes and skips but drops failures. Event types outside the handled list are ignored.
 */
using System;
using System.Linq;
using System.Threading;
using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;

namespace Relativity.TransferApi.Core.Transfers.ProgressReporting
{
	internal class TransferProgressCounter : ITransferProgressCounter
	{
		private long _currentCount;
		private long _failedItems;

		public void HandleTransferProgress(TransferProgress transferProgress)
		{
			// Unlisted types return here, so the default throw below is reached only if the
			// handled list and the switch cases disagree.
			if (!IsHandledEventType(transferProgress))
			{
				return;
			}

			switch (transferProgress.Type)
			{
				case TransferProgressType.ItemSucceeded:
				case TransferProgressType.ItemSkipped:
					HandleSucceededOrSkipped();
					break;
				case TransferProgressType.ItemFailed:
					HandleFailed();
					break;
				case TransferProgressType.TransferRestarted:
					HandleRestart();
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(transferProgress));
			}
		}

		private void HandleRestart()
		{
			// Only failures are reset; successes and skips survive a restart.
			Interlocked.Exchange(ref _failedItems, 0);
		}

		/// <summary>
		/// Example: 5 succeeded, 2 skipped and 3 failed give 10; after a restart it reads 7.
		/// </summary>
		public long CurrentCount => Interlocked.Read(ref _currentCount) + Interlocked.Read(ref _failedItems);

		private void HandleSucceededOrSkipped()
		{
			Interlocked.Increment(ref _currentCount);
		}

		private void HandleFailed()
		{
			Interlocked.Increment(ref _failedItems);
		}

		/// <summary>
		/// Must list the same types as the switch cases in HandleTransferProgress.
		/// </summary>
		private static readonly TransferProgressType[] _HANDLED_TRANSFER_PROGRESS_TYPES =
		{
			TransferProgressType.ItemSucceeded,
			TransferProgressType.ItemSkipped,
			TransferProgressType.ItemFailed,
			TransferProgressType.TransferRestarted
		};

		private static bool IsHandledEventType(TransferProgress transferProgress)
		{
			return _HANDLED_TRANSFER_PROGRESS_TYPES.Contains(transferProgress.Type);
		}
	}
}
