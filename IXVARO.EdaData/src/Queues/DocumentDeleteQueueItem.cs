#nullable enable
namespace IXVARO.EdaData.Queues;

/// <summary>
/// Object that behaves as a queue. Records held in the IXVAROInventory.dbo.EDA_Document_Delete_Queue table.
/// </summary>
[DebuggerDisplay("Id: {Id}, InvId: {InventoryId}, SrcID: {SourceId}, CustId: {CustodianId}")]
public sealed class DocumentDeleteQueueItem
{
    /// <summary>
    /// Gets the agent UID.
    /// </summary>
    public string? AgentUid { get; init; }

    /// <summary>
    /// Gets the attempts.
    /// </summary>
    public int Attempts { get; init; }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Gets the inventory ID.
    /// </summary>
    public int InventoryId { get; init; }

    /// <summary>
    /// Gets the IXVARO document ID.
    /// </summary>
    public int IxvaroId { get; init; }

    /// <summary>
    /// Gets the source ID.
    /// </summary>
    public int SourceId { get; init; }

    /// <summary>
    /// Gets or sets the custodian ID.
    /// </summary>
    /// <value>The custodian ID.</value>
    public int CustodianId { get; set; }

    /// <summary>Gets a value indicating whether the locked.</summary>
    /// <value>The locked.</value>
    public bool Locked { get; init; }

    /// <summary>
    /// Gets the proc sess ID.
    /// </summary>
    /// <value>The proc sess ID.</value>
    public int ProcSessId { get; init; }

    /// <summary>
    /// Gets the name of the user.
    /// </summary>
    public string? UserName { get; init; }
}
