/*
 * Builds an ITransferStatusHandler from callbacks supplied by the caller, choosing how they are
 * wrapped. A builder starts from the Asynchronous or Synchronous property, collects callbacks
 * through the fluent On methods and turns them into reporters in Create.
 */
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using System;
using System.Threading.Channels;

namespace Relativity.TransferApi.Core.Transfers
{
	public class TransferStatusHandlerBuilder : ITransferStatusHandlerBuilder
	{
		/// <summary>
		/// Shared no-op default, so a callback that is never set is silently ignored instead of
		/// being null.
		/// </summary>
		private static readonly Action<TransferElementState> _NULL_HANDLER = action => { };

		private readonly bool _isAsynchronous;

		private Action<TransferElementState> _failedPathAction = _NULL_HANDLER;

		private Action<TransferStatistics> _statisticsAction = transferStatistics => { };

		private Action<TransferElementState> _succeededPathAction = _NULL_HANDLER;
		private Action<TransferElementState> _skippedPathAction = _NULL_HANDLER;

		private TransferStatusHandlerBuilder(bool isAsynchronous) =>
			_isAsynchronous = isAsynchronous;

		/// <summary>
		/// Each access returns a fresh builder, so callbacks set on one chain never leak into
		/// another.
		/// </summary>
		public static ITransferStatusHandlerBuilder Asynchronous => new TransferStatusHandlerBuilder(isAsynchronous: true);

		public static ITransferStatusHandlerBuilder Synchronous => new TransferStatusHandlerBuilder(isAsynchronous: false);

		public ITransferStatusHandlerBuilder OnFailedElement(Action<TransferElementState> action)
		{
			// Null is rejected; calling this again replaces the earlier action, and the last one
			// set wins.
			Assertions.RequireNonNull(action, nameof(action));
			_failedPathAction = action;
			return this;
		}

		public ITransferStatusHandlerBuilder OnSucceededElement(Action<TransferElementState> action)
		{
			Assertions.RequireNonNull(action, nameof(action));
			_succeededPathAction = action;
			return this;
		}

		public ITransferStatusHandlerBuilder OnSkippedElement(Action<TransferElementState> action)
		{
			Assertions.RequireNonNull(action, nameof(action));
			_skippedPathAction = action;
			return this;
		}

		public ITransferStatusHandlerBuilder OnStatisticsUpdate(Action<TransferStatistics> action)
		{
			Assertions.RequireNonNull(action, nameof(action));
			_statisticsAction = action;
			return this;
		}

		/// <summary>
		/// Each call builds new reporters from the actions set so far, so Create may be called
		/// again after further On calls.
		/// </summary>
		public ITransferStatusHandler Create()
		{
			// Progress<T> captures the SynchronizationContext current when it is constructed here,
			// and posts callbacks to it, or to the thread pool when there is none, so callbacks
			// run apart from the reporting call.
			if (_isAsynchronous)
			{
				return new TransferStatusHandler(
					new Progress<TransferElementState>(_succeededPathAction),
					new Progress<TransferElementState>(_failedPathAction),
					new Progress<TransferElementState>(_skippedPathAction),
					new Progress<TransferStatistics>(_statisticsAction));
			}

			return new TransferStatusHandler(
				new SynchronousProgress<TransferElementState>(_succeededPathAction),
				new SynchronousProgress<TransferElementState>(_failedPathAction),
				new SynchronousProgress<TransferElementState>(_skippedPathAction),
				new SynchronousProgress<TransferStatistics>(_statisticsAction));
		}
	}
}
