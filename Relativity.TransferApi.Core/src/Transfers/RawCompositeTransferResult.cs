/*
 * Combines two RawTransferResults into one. Every count is the sum of both inputs and is computed
 * before the base constructor runs. State ignores those sums and is worked out from the two inner
 * states on first read, then cached. An unfinished transfer is accepted only when the other one
 * was cancelled or failed. Otherwise cancellation outranks failure, failure outranks warnings, and
 * warnings outrank success. Combinations the rules cannot resolve make the State getter throw
 * ArgumentException.
 */
namespace Relativity.TransferApi.Core.Transfers
{
    using System;

    using Relativity.TransferApi.Interfaces.TransferStates;

    internal class RawCompositeTransferResult : RawTransferResult
    {
        private readonly RawTransferResult _firstTransferResult;

        private readonly RawTransferResult _secondTransferResult;

        private ITransferState _state;

        /// <summary>
        /// The Aggregate helpers are static because they run in the base-constructor call, before
        /// this instance's fields are assigned. For example, 10 and 5 files transferred give a
        /// TotalFilesTransferred of 15.
        /// </summary>
        internal RawCompositeTransferResult(
            RawTransferResult firstTransferResult,
            RawTransferResult secondTransferResult)
            : base(
                AggregateBytesTransferred(firstTransferResult, secondTransferResult),
                AggregateFilesTransferred(firstTransferResult, secondTransferResult),
                AggregateFilesSkipped(firstTransferResult, secondTransferResult),
                AggregateFilesFailed(firstTransferResult, secondTransferResult),
                AggregateEmptyDirectoriesTransferred(firstTransferResult, secondTransferResult),
                AggregateEmptyDirectoriesFailed(firstTransferResult, secondTransferResult),
                AggregateEmptyDirectoriesSkipped(firstTransferResult, secondTransferResult))
        {
            this._firstTransferResult = firstTransferResult;
            this._secondTransferResult = secondTransferResult;
        }

        private static long AggregateEmptyDirectoriesSkipped(RawTransferResult firstTransferResult, RawTransferResult secondTransferResult)
        {
            return firstTransferResult.TotalEmptyDirectoriesSkipped + secondTransferResult.TotalEmptyDirectoriesSkipped;
        }

        private static long AggregateEmptyDirectoriesFailed(RawTransferResult firstTransferResult, RawTransferResult secondTransferResult)
        {
            return firstTransferResult.TotalEmptyDirectoriesFailed + secondTransferResult.TotalEmptyDirectoriesFailed;
        }

        private static long AggregateEmptyDirectoriesTransferred(RawTransferResult firstTransferResult, RawTransferResult secondTransferResult)
        {
            return firstTransferResult.TotalEmptyDirectoriesTransferred + secondTransferResult.TotalEmptyDirectoriesTransferred;
        }

        private static long AggregateFilesFailed(RawTransferResult firstTransferResult, RawTransferResult secondTransferResult)
        {
            return firstTransferResult.TotalFilesFailed + secondTransferResult.TotalFilesFailed;
        }

        private static long AggregateFilesSkipped(RawTransferResult firstTransferResult, RawTransferResult secondTransferResult)
        {
            return firstTransferResult.TotalFilesSkipped + secondTransferResult.TotalFilesSkipped;
        }

        private static long AggregateFilesTransferred(RawTransferResult firstTransferResult, RawTransferResult secondTransferResult)
        {
            return firstTransferResult.TotalFilesTransferred + secondTransferResult.TotalFilesTransferred;
        }

        private static long AggregateBytesTransferred(RawTransferResult firstTransferResult, RawTransferResult secondTransferResult)
        {
            return firstTransferResult.TotalBytesTransferred + secondTransferResult.TotalBytesTransferred;
        }

        /// <summary>
        /// The ??= caches a state only when GetCommonState returns. A throw leaves _state null, so
        /// the next read evaluates the inner states again.
        /// </summary>
        public override ITransferState State => this._state ??= this.GetCommonState();

        private ITransferState GetCommonState()
        {
            // Created once up front and thrown from every branch that cannot resolve a state.
            ArgumentException e = new ArgumentException("Not able to determine the state of RawCompositeTransferResult. Both transfers should be in the final state.");

            // An in-progress first transfer is accepted only when the second one ended cancelled
            // or failed, and that second state object is returned as it is. Any other partner,
            // including a second in-progress transfer, throws.
            if (this._firstTransferResult.State is TransferInProgress)
            {
                if (this._secondTransferResult.State is TransferCancelled ||
                    this._secondTransferResult.State is TransferFailed)
                {
                    return this._secondTransferResult.State;
                }

                throw e;
            }

            if (this._secondTransferResult.State is TransferInProgress)
            {
                if (this._firstTransferResult.State is TransferCancelled ||
                    this._firstTransferResult.State is TransferFailed)
                {
                    return this._firstTransferResult.State;
                }

                throw e;
            }

            // Reached only when neither side is in progress. A single cancellation wins over
            // everything else, so Cancelled combined with Failed gives a new TransferCancelled.
            if (this._firstTransferResult.State is TransferCancelled ||
                this._secondTransferResult.State is TransferCancelled)
            {
                return new TransferCancelled();
            }

            if (this._firstTransferResult.State is TransferFailed &&
                this._secondTransferResult.State is TransferFailed)
            {
                // When both sides failed, the two states are merged by GetFailedTransferState
                // rather than one being picked.
                return GetFailedTransferState(this._firstTransferResult.State, this._secondTransferResult.State);
            }

            if (this._firstTransferResult.State is TransferFailed ||
                this._secondTransferResult.State is TransferFailed)
            {
                // Exactly one side failed at this point. Its own state object is returned, so its
                // details are kept.
                return this._firstTransferResult.State is TransferFailed
                           ? this._firstTransferResult.State
                           : this._secondTransferResult.State;
            }

            // Neither side failed or was cancelled here. One warning state is enough to make the
            // whole combination a completion with warnings.
            if (this._firstTransferResult.State is TransferCompletedWithWarnings ||
                this._secondTransferResult.State is TransferCompletedWithWarnings)
            {
                return new TransferCompletedWithWarnings();
            }

            if (this._firstTransferResult.State is TransferCompleted &&
                this._secondTransferResult.State is TransferCompleted)
            {
                return new TransferCompleted();
            }

            // Reached when the states match none of the rules above, such as a state type these
            // checks do not cover.
            throw e;
        }

        private static ITransferState GetFailedTransferState(
            ITransferState firstState,
            ITransferState secondState)
        {
            // An Interrupted status code on either side makes the merged failure an internal
            // cancel. Otherwise it is a failure due to failed items, so Interrupted combined with
            // any other code gives FailedDueToInternalCancel.
            var firstStateStatusCode = firstState.StatusCode;
            var secondStateStatusCode = secondState.StatusCode;
            if (firstStateStatusCode == TransferStatusCode.Interrupted ||
                secondStateStatusCode == TransferStatusCode.Interrupted)
            {
                return TransferFailed.FailedDueToInternalCancel();
            }

            return TransferFailed.FailedDueToFailedItems();
        }
    }
}
