namespace IXVARO.EdaData.Sources;

/// <summary>
/// Data object class to hold source information used to verify the path is for the entry on the source. Used for mobile data migration verification.
/// </summary>
[DebuggerDisplay("Id: {Id}")]
public sealed class SourceMigrationValidationData
{
    /// <summary>Gets the Id.</summary>
    public int Id { get; init; }

    /// <summary>Gets the input path to the source.</summary>
    public string? Input { get; init; }

    /// <summary>Gets the label of the source given to it at inventory.</summary>
    public string? Label { get; init; }
}
