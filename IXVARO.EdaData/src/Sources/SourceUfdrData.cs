namespace IXVARO.EdaData.Sources;

/// <summary>
/// Data object class that represents the Source (ufdr) extension record data in the Source_Ufdr datatable.
/// </summary>
public sealed class SourceUfdrData
{
    /// <summary>Gets the custodian name of UFDR the source file.</summary>
    /// <value>The custodian name of the source file.</value>
    public string? CustodianName { get; init; }

    /// <summary>Gets the id.</summary>
    /// <value>The id.</value>
    public int SourceId { get; init; }

    /// <summary>Gets the UFDR phone numbers.</summary>
    /// <value>The UFDR phone numbers.</value>
    public ICollection<string>? UfdrPhoneNumbers { get; init; }
}
