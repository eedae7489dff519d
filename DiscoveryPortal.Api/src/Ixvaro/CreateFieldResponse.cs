namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// Returned after a field is created, wrapping the new definition.
/// </summary>
internal sealed record CreateFieldResponse
{
    /// <summary>
    /// Gets the newly created field.
    /// </summary>
    public IxvaroCustomFieldDefinition CreatedField { get; init; }
}
