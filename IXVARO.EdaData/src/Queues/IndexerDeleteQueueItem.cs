#nullable enable
namespace IXVARO.EdaData.Queues;

/// <summary>
/// Object that behaves as a queue. Records held in the IXVAROInventory.dbo.EDA_Inventory_Index_Delete_Queue table.
/// </summary>
[DebuggerDisplay("Id: {Id}, IndexId: {IndexId}")]
public sealed class IndexerDeleteQueueItem
{
    /// <summary>
    /// Gets the ID.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Gets the indexed file.
    /// </summary>
    public string? IndexedFile { get; init; }

    /// <summary>
    /// Gets the index identifier.
    /// </summary>
    public int IndexId { get; init; }

    /// <summary>
    /// Gets the index storage identifier.
    /// </summary>
    public int IndexStorageId { get; init; }

    /// <summary>
    /// Gets the proc sess ID.
    /// </summary>
    /// <value>The proc sess ID.</value>
    public int ProcSessId { get; init; }
}
