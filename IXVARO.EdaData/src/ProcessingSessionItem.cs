/*
 * Row linking a processing session to an import session, a source and an inventory item by their
 * integer ids.
 */
using System.Diagnostics;

namespace IXVARO.EdaData;

[DebuggerDisplay("Id: {Id}, ProcSessId: {ProcSessId}, ImportSessionId: {ImportSessionId}, SourceId: {SourceId}, InventoryItemId: {InventoryItemId}")]
public sealed class ProcessingSessionItem
{
    public int Id { get; init; }
    public int ProcSessId { get; init; }
    public int ImportSessionId { get; init; }
    public int SourceId { get; init; }
    public int InventoryItemId { get; init; }
}
