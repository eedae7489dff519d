namespace IXVARO.EdaData.Queues;

/// <summary>
/// Object that behaves as a queue.  Records held in the IXVARO6_Enterprise_Inventory.dbo.EDA_Process_Queue table.
/// </summary>
[DebuggerDisplay("Id: {Id}, Process: {Process}, InventoryId: {InventoryId}")]
public sealed class ProcessQueueItem
{
    /// <summary>
    /// Gets the agent.
    /// </summary>
    public string? AgentUid { get; init; }

    /// <summary>
    /// Gets the number of attempts to process the record.  If this number exceeds a specific amount,
    /// the agent will bring the issue up with the EDA application.  This is a debugging value.
    /// </summary>
    public int Attempts { get; init; }

    /// <summary>
    /// Gets the configuration identifier the process will use.
    /// </summary>
    public int CfgId { get; init; }

    /// <summary>
    /// Gets the error message.
    /// </summary>
    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Gets the inventory ID.
    /// </summary>
    public int InventoryId { get; init; }

    /// <summary>
    /// Gets a value indicating whether the item has been locked by other EDA processes.
    /// </summary>
    public bool Locked { get; init; }

    /// <summary>
    /// Gets the type of process that is operating on the process queue record.
    /// </summary>
    public Processes Process { get; init; }

    /// <summary>
    /// Gets or sets the process state.
    /// </summary>
    public short ProcessState { get; set; }

    /// <summary>
    /// Gets the identifier of the process session object the item queue object was initiated under.
    /// </summary>
    public int ProcSessId { get; init; }
}
