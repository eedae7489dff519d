#nullable enable
namespace IXVARO.EdaData.Queues;

/// <summary>
/// Object that behaves as a queue.  Records held in the IXVAROInventory.dbo.EDA_Export_Queue table.
/// </summary>
[DebuggerDisplay("Id: {Id}, InventoryID: {InventoryId}, ExportAction: {ExportAction}")]
public sealed class ExportQueueItem
{
    /// <summary>
    /// Gets the agent universal identifier.
    /// </summary>
    /// <value>The agent universal identifier.</value>
    public string? AgentUid { get; init; }

    /// <summary>
    /// Gets or sets the attempts.
    /// </summary>
    /// <value>The attempts.</value>
    public int Attempts { get; set; }

    /// <summary>
    /// Gets the cfg identifier.
    /// </summary>
    public int CfgId { get; init; }

    /// <summary>
    /// Gets the export action to be taken for the item specified.
    /// </summary>
    /// <value>The export action.</value>
    public ProcessType ExportAction { get; init; }

    /// <summary>
    /// Gets the export identifier.
    /// </summary>
    public int ExportId { get; init; }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Gets the inventory identifier.
    /// </summary>
    public int InventoryId { get; init; }

    /// <summary>
    /// Gets a value indicating whether the item is locked by another agent.
    /// </summary>
    public bool Locked { get; init; }

    /// <summary>
    /// Gets the identifier of the process session object the item queue object was initiated under.
    /// </summary>
    public int ProcSessId { get; init; }
}
