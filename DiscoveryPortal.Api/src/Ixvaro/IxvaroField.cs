using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DiscoveryPortal.Domain.Fields;
using DiscoveryPortal.Ixvaro.Fields;

namespace DiscoveryPortal.Api.Ixvaro;

/// <summary>
/// API-facing copy of a domain field. Create returns a IxvaroCustomFieldDefinition for custom fields,
/// so callers may receive that type through this one.
/// </summary>
public record IxvaroField
{
    public string Id { get; init; }

    public bool IsExtended { get; init; }

    public bool IsIdentifier { get; init; }

    public string Name { get; init; }

    public FieldType Type { get; init; }

    [SuppressMessage(
        "Performance",
        "CA1859 : Use concrete types when possible for improved performance",
        Justification = "Using interfaces where possible is part of the broader design.")]
    internal static IxvaroField Create(global::DiscoveryPortal.Ixvaro.Fields.IxvaroField ixvaroField)
    {
        // Custom fields are routed to the overload below so their extra properties survive. A null
        // ixvaroField is not handled here and throws on property access.
        return ixvaroField is IxvaroCustomField ixvaroCustomField ? Create(ixvaroCustomField) : new IxvaroField
        {
            Id = (string)ixvaroField.Id,
            IsExtended = ixvaroField.IsExtended,
            IsIdentifier = ixvaroField.IsIdentifier,
            Name = ixvaroField.Name,
            Type = ixvaroField.Type
        };
    }

    [SuppressMessage(
        "Performance",
        "CA1859 : Use concrete types when possible for improved performance",
        Justification = "Using interfaces where possible is part of the broader design.")]
    internal static IxvaroCustomFieldDefinition Create(IxvaroCustomField definition)
    {
        // A null definition yields null. Each related field id is converted to a string, keeping
        // the order of Fields.
        return definition == null ? null : new IxvaroCustomFieldDefinition
        {
            FieldIds = definition.Fields.Select(f => f.ToString()).ToList(),
            Id = definition.Id.ToString(),
            IsExtended = definition.IsExtended,
            IsIdentifier = definition.IsIdentifier,
            Name = definition.Name,
            Type = definition.Type,
            CustomFieldType = definition.CustomFieldType,
            UseParentValue = definition.UseParentValue
        };
    }
}
