namespace IXVARO.EdaData.Queues;

/// <summary>
/// Object that behaves as a queue.  Records held in the IXVARO6_Enterprise_Inventory.dbo.EDA_Inventory_Queue table.
/// </summary>
[DebuggerDisplay("SourceId: {SourceId}, ProcessState: {ProcessState}")]
public sealed class InventoryQueueItem
{
    /// <summary>
    /// Gets the Inventory agent that is currently inventorying the data source.
    /// </summary>
    /// <value>The agent universal identifier.</value>
    public string? AgentUid { get; init; }

    /// <summary>
    /// Gets or sets the total number of attempts the process(es) have made to inventory the source (this value is just a debugging tool).
    /// </summary>
    /// <value>The attempts.</value>
    public int Attempts { get; set; }

    /// <summary>
    /// Gets the cfg ID.
    /// </summary>
    public int CfgId { get; init; }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    /// <value>The error message.</value>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets or sets the local path.
    /// (This is used to roll back cached copies of network or removable media source to the cache directory)
    /// </summary>
    public string? LocalTo { get; set; }

    /// <summary>
    /// Gets a value indicating whether the item has been locked by other EDA processes.
    /// </summary>
    public bool Locked { get; init; }

    /// <summary>
    /// Gets or sets the process state to revert too.
    /// </summary>
    public int PreviousProcessState { get; set; }

    /// <summary>
    /// Gets the process state.
    /// </summary>
    public int ProcessState { get; init; }

    /// <summary>
    /// Gets the identifier of the process session object the item queue object was initiated under.
    /// </summary>
    public int ProcSessId { get; set; }

    /// <summary>
    /// Gets the source ID.
    /// </summary>
    public int SourceId { get; init; }
}
