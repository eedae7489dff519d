/*
 * Collects callbacks for transfer progress events through a fluent interface and turns them into a
 * TransferProgressHandler. A caller starts from Instance, chains any of the On methods and then
 * calls Create. Any event left unset keeps a do-nothing callback, so the handler can report every
 * kind of event.
 */
using System;
using System.Collections.Generic;
using CallaRo.Core.Extensions;
using CallaRo.Interfaces.ProgressReporting;
namespace CallaRo.Core.ProgressReporting
{
    public sealed class TransferProgressHandlerBuilder : ITransferProgressHandlerBuilder
    {
        /// <summary>
        /// Shared no-op used as the default for the three item callbacks. Because it is static, it
        /// is allocated once for all builders.
        /// </summary>
        private static readonly Action<TransferItemState> _EMPTY_ACTION = _ =>
        {
        };
        
        private Action<TransferItemState> _failedPathAction = _EMPTY_ACTION;
        private Action<TransferItemState> _skippedPathAction = _EMPTY_ACTION;
        private Action<TransferJobStatistics> _statisticsAction = _ => { };
        private Action<IReadOnlyCollection<StepProgress>> _progressStepsAction = _ => { };
        private Action<TransferItemState> _succeededPathAction = _EMPTY_ACTION;

        private TransferProgressHandlerBuilder(){}

        /// <summary>
        /// Returns a new builder on each access, so separate chains never share configuration.
        /// </summary>
        public static ITransferProgressHandlerBuilder Instance => new TransferProgressHandlerBuilder();

        /// <summary>
        /// Each On method checks the action with RequireNonNull before it replaces the current
        /// callback. Calling the same method twice keeps only the last action.
        /// </summary>
        public ITransferProgressHandlerBuilder OnSucceededItem(Action<TransferItemState> action)
        {
            action.RequireNonNull(nameof(action));
            
            _succeededPathAction = action;
            return this;
        }

        public ITransferProgressHandlerBuilder OnFailedItem(Action<TransferItemState> action)
        {
            action.RequireNonNull(nameof(action));

            _failedPathAction = action;
            return this;
        }

        public ITransferProgressHandlerBuilder OnSkippedItem(Action<TransferItemState> action)
        {
            action.RequireNonNull(nameof(action));

            _skippedPathAction = action;
            return this;
        }
        
        public ITransferProgressHandlerBuilder OnStatistics(Action<TransferJobStatistics> action)
        {
            action.RequireNonNull(nameof(action));

            _statisticsAction = action;
            return this;
        }

        public ITransferProgressHandlerBuilder OnProgressSteps(Action<IReadOnlyCollection<StepProgress>> action)
        {
            action.RequireNonNull(nameof(action));

            _progressStepsAction = action;
            return this;
        }

        public ITransferProgressHandler Create()
        {
            // Create reads the callbacks as they are at this moment and wraps each in its own
            // SynchronousProgress. Later On calls on this builder therefore affect only handlers
            // created afterwards.
            return new TransferProgressHandler(
                new SynchronousProgress<TransferItemState>(_succeededPathAction),
                new SynchronousProgress<TransferItemState>(_failedPathAction),
                new SynchronousProgress<TransferItemState>(_skippedPathAction),
                new SynchronousProgress<TransferJobStatistics>(_statisticsAction),
                new SynchronousProgress<IReadOnlyCollection<StepProgress>>(_progressStepsAction));
        }
    }
}
