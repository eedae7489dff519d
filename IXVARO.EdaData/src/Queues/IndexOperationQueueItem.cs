#nullable enable
namespace IXVARO.EdaData.Queues;

/// <summary>
/// Object that behaves as a queue. Records held in the IXVAROInventory.dbo.EDA_Indexer_Operation_Queue table.
/// </summary>
[DebuggerDisplay("Id: {Id}, IndexStorageId: {IndexStorageId}, Operation: {Operation}")]
public sealed class IndexOperationQueueItem
{
    /// <summary>
    /// Gets the agent universal identifier.
    /// </summary>
    /// <value>The agent universal identifier.</value>
    public string? AgentUid { get; set; }

    /// <summary>
    /// Gets the attempts.
    /// </summary>
    public int Attempts { get; set; }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Gets the index storage identifier.
    /// </summary>
    public int IndexStorageId { get; set; }

    /// <summary>
    /// Gets the operation.
    /// </summary>
    public IndexOperation Operation { get; init; }

    /// <summary>Gets or sets the proc sess ID.</summary>
    /// <value>The proc sess ID.</value>
    public int ProcSessId { get; set; }
}
