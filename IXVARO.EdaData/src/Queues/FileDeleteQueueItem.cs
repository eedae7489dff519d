#nullable enable
namespace IXVARO.EdaData.Queues;

/// <summary>
/// Object that behaves as a queue. Records held in the IXVAROInventory.dbo.EDA_File_Delete_Queue table.
/// </summary>
[DebuggerDisplay("Id: {Id}, DeleteType: {DeleteType}")]
public sealed class FileDeleteQueueItem
{
    /// <summary>Gets the agent UID.</summary>
    public string? AgentUid { get; init; }

    /// <summary>
    /// Gets the attempts.
    /// </summary>
    public int Attempts { get; init; }

    /// <summary>
    /// Gets the type of the delete.
    /// </summary>
    public FileDeleteType DeleteType { get; init; }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Gets a value indicating whether the locked.
    /// </summary>
    public bool Locked { get; init; }

    /// <summary>
    /// Gets the path.
    /// </summary>
    public string? Path { get; init; }

    /// <summary>
    /// Gets the proc sess ID.
    /// </summary>
    public int ProcSessId { get; init; }
}
