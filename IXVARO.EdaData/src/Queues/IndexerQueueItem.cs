namespace IXVARO.EdaData.Queues;

/// <summary>
/// IndexerQueueItem class. Object that behaves as a queue. Records held in the dbo.EDA_Indexer_Queue table.
/// </summary>
[DebuggerDisplay("InventoryId: {InventoryId}, IndexStorageId: {IndexStorageId}")]
public sealed class IndexerQueueItem
{
    /// <summary>
    /// Gets the attempts.
    /// </summary>
    public int Attempts { get; set; }

    /// <summary>
    /// Gets the error messages.
    /// </summary>
    /// <value>The error messages.</value>
    public string? ErrorMessages { get; set; }

    /// <summary>
    /// Gets the index storage identifier.
    /// </summary>
    public int IndexStorageId { get; set; }

    /// <summary>
    /// Gets the inventory identifier.
    /// </summary>
    public int InventoryId { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is pending.
    /// </summary>
    public bool Pending { get; set; }

    /// <summary>
    /// Gets the proc sess ID.
    /// </summary>
    /// <value>The proc sess ID.</value>
    public int ProcSessId { get; set; }
}
