/*
 * Immutable totals for a transfer (bytes, files and empty directories) together with a State that
 * the constructors derive from them. Failed items of either kind give TransferFailed, and skipped
 * items without failures give TransferCompletedWithWarnings. In every other case the state is
 * TransferCompleted. AsCancelled and AsInternallyCancelled copy all the counts into a new result
 * and overwrite the derived state. State is virtual, so a subclass can compute it differently.
 */
namespace Relativity.TransferApi.Core.Transfers
{
    using Relativity.TransferApi.Interfaces.TransferStates;

    internal class RawTransferResult
    {
        /// <summary>
        /// Leaves every count at zero and State null.
        /// </summary>
        internal RawTransferResult()
        {
        }

        internal RawTransferResult(long totalBytesTransferred, long totalFilesTransferred, long totalFilesSkipped, long totalFilesFailed)
        {
            this.TotalBytesTransferred = totalBytesTransferred;
            this.TotalFilesTransferred = totalFilesTransferred;
            this.TotalFilesSkipped = totalFilesSkipped;
            this.TotalFilesFailed = totalFilesFailed;
            this.State = this.GetTransferState();
        }

        internal RawTransferResult(
            long totalBytesTransferred,
            long totalFilesTransferred,
            long totalFilesSkipped,
            long totalFilesFailed,
            long totalEmptyDirectoriesTransferred,
            long totalEmptyDirectoriesFailed,
            long totalEmptyDirectoriesSkipped)
            : this(totalBytesTransferred, totalFilesTransferred, totalFilesSkipped, totalFilesFailed)
        {
            this.TotalEmptyDirectoriesTransferred = totalEmptyDirectoriesTransferred;
            this.TotalEmptyDirectoriesFailed = totalEmptyDirectoriesFailed;
            this.TotalEmptyDirectoriesSkipped = totalEmptyDirectoriesSkipped;
            // State is recomputed because the chained constructor derived it before the directory
            // counts were set. Without this line, 2 failed directories and no failed files would
            // still read as TransferCompleted.
            this.State = this.GetTransferState();
        }

        public long TotalBytesTransferred { get; }

        public long TotalFilesTransferred { get; }

        public long TotalFilesSkipped { get; }

        public long TotalFilesFailed { get; }

        public long TotalEmptyDirectoriesTransferred { get; }

        public long TotalEmptyDirectoriesFailed { get; }

        public long TotalEmptyDirectoriesSkipped { get; }

        /// <summary>
        /// The private setter means only the constructors and the As... copies in this class assign
        /// it.
        /// </summary>
        public virtual ITransferState State { get; private set; }

        private ITransferState GetTransferState()
        {
            // Failures are checked before skips, so 1 failed file with 4 skipped directories gives
            // FailedDueToFailedItems, not warnings.
            return
                this.TotalFilesFailed > 0 || this.TotalEmptyDirectoriesFailed > 0 ? TransferFailed.FailedDueToFailedItems()
                    : this.TotalFilesSkipped > 0 || this.TotalEmptyDirectoriesSkipped > 0 ? new TransferCompletedWithWarnings() : new TransferCompleted();
        }

        public RawTransferResult AsCancelled()
        {
            // The object initializer runs after the constructor, so the cancelled state replaces
            // the one derived from the counts. The current instance is left unchanged.
            return new RawTransferResult(
                this.TotalBytesTransferred,
                this.TotalFilesTransferred,
                this.TotalFilesSkipped,
                this.TotalFilesFailed,
                this.TotalEmptyDirectoriesTransferred,
                this.TotalEmptyDirectoriesFailed,
                this.TotalEmptyDirectoriesSkipped)
                       {
                           State = new TransferCancelled()
                       };
        }

        public RawTransferResult AsInternallyCancelled()
        {
            return new RawTransferResult(
                this.TotalBytesTransferred,
                this.TotalFilesTransferred,
                this.TotalFilesSkipped,
                this.TotalFilesFailed,
                this.TotalEmptyDirectoriesTransferred,
                this.TotalEmptyDirectoriesFailed,
                this.TotalEmptyDirectoriesSkipped)
                       {
                           State = TransferFailed.FailedDueToInternalCancel()
                       };
        }
    }
}
