/*
 * Immutable per-item progress record holding the item's state, its status, the source that
 * reported it, and its size.
 */
using CallaRo.Core.Backend.DTO;
using CallaRo.Interfaces.ProgressReporting;

namespace CallaRo.Core.Transfer.ProgressReporting;

internal class JobItemDto
{
    public TransferItemState ItemState { get; init; }

    public JobItemsStatus Status { get; init; }

    public ProgressSource Sender { get; init; }

    public long ItemSize { get; init; }
}
