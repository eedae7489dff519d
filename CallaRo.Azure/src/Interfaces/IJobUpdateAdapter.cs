using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Interfaces
{
    /// <summary>
    /// The job update adapter.
    /// </summary>
    internal interface IJobUpdateAdapter
    {
        /// <summary>
        /// Adapts the transfer item state.
        /// </summary>
        /// <param name="transferItemState">The transfer item state.</param>
        TransferItemState Adapt(TransferItemState transferItemState);
    }
}
