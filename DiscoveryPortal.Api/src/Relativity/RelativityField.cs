/*
 * Maps a domain Relativity field into an API record, copying Name and Type as they are.
 */
using DiscoveryPortal.Domain.Relativity;
using Fields = DiscoveryPortal.Domain.Fields;

namespace DiscoveryPortal.Api.Relativity;

public sealed record RelativityField
{
    public string Id { get; set; } = null!;

    public bool IsIdentifier { get; private set; }

    public string Name { get; set; } = null!;

    public Fields::FieldType Type { get; init; }

    /// <summary>
    /// Id is turned into text with ToString, so its format comes from the domain Id type.
    /// </summary>
    internal static RelativityField Create(Domain.Relativity.RelativityField field) =>
        new RelativityField
        {
            Id = field.Id.ToString(),
            Name = field.Name,
            Type = field.Type
        };
}
