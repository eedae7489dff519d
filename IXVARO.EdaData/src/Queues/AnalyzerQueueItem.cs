namespace IXVARO.EdaData.Queues;

/// <summary>
/// Object that behaves as a queue.  Records held in the IXVARO6_Analyzer_Queue table.
/// </summary>
[DebuggerDisplay("Id: {Id}, InventoryID: {InventoryId}, ProcessState: {ProcessState}")]
public sealed class AnalyzerQueueItem
{
    /// <summary>
    /// Gets or sets data passed to the analysis configuration execution.
    /// </summary>
    /// <value>The additional data.</value>
    public string? AdditionalData { get; set; }

    /// <summary>
    /// Gets the agent universal identifier.
    /// </summary>
    /// <value>The agent universal identifier.</value>
    public string? AgentUid { get; init; }

    /// <summary>
    /// Gets or sets the action the analyzer is to take on the item specified.
    /// </summary>
    /// <value>The analysis action.</value>
    public AnalysisActionType AnalysisAction { get; set; }

    /// <summary>
    /// Gets the total number of attempts made to process the item (this is just a debug value)..
    /// </summary>
    /// <value>The attempts.</value>
    public int Attempts { get; set; }

    /// <summary>
    /// Gets the configuration ID to be executed.
    /// </summary>
    /// <value>The cfg id.</value>
    public int CfgId { get; init; }

    /// <summary>
    /// Gets or sets the error message.
    /// </summary>
    /// <value>The error message.</value>
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Gets the ID.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// Gets the inventory ID the item is to act on.
    /// </summary>
    public int InventoryId { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether the item is locked by another agent.
    /// </summary>
    public bool Locked { get; set; }

    /// <summary>
    /// Gets or sets the process state.
    /// </summary>
    public AnalysisProcessState ProcessState { get; set; }

    /// <summary>
    /// Gets the proc sess ID.
    /// </summary>
    public int ProcSessId { get; init; }

    /// <summary>
    /// Gets or sets the size of the source item.
    /// </summary>
    public long Size { get; set; }

    /// <summary>Gets the source ID</summary>
    /// <value>The source ID.</value>
    public int SourceId { get; init; }
}
