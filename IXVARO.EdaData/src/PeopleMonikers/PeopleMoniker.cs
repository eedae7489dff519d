namespace IXVARO.EdaData.PeopleMonikers;

/// <summary>
/// Object that maps to the IXVARO.EdaData.Inventory.dbo.PeopleMoniker table.
/// </summary>
public sealed class PeopleMoniker
{
    /// <summary>
    /// Gets the primary key of the PeopleMoniker table.
    /// </summary>
    public int ID { get; init; }

    /// <summary>
    /// Gets the text of the moniker.
    /// </summary>
    public string? Moniker { get; init; }
}
