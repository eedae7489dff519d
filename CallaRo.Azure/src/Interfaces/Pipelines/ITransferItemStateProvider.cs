using CallaRo.Core.Backend.Responses;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Azure.Interfaces.Pipelines
{
    /// <summary>
    /// Provider of transfer item state based on transfer item information.
    /// </summary>
    internal interface ITransferItemStateProvider
    {
        /// <summary>
        /// Works out an item's reported state from the backend's item details.
        /// </summary>
        TransferItemState GetTransferItemState(TransferItem transferItem);
    }
}
