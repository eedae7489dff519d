/*
 * Describes a review field: its names, format, custom and mappable flags, and a numeric scope that
 * converts to and from a scope name.
 */
namespace DiscoveryPortal.Domain.Review;

public sealed record ReviewFieldType
{
    public string DisplayName { get; init; }

    public string FieldName { get; init; }

    public string FormatType { get; init; }

    public string Id { get; init; }

    public bool IsCustomField { get; init; }

    public bool IsMappable { get; init; }

    public string Name { get; init; }

    public int Scope { get; init; }

    /// <summary>
    /// Maps 0 to "System" and 1 to "Global"; any other value, including the default -1, gives
    /// "Undefined".
    /// </summary>
    public string ScopeName
    {
        get
        {
            return Scope switch
            {
                0 => "System",
                1 => "Global",
                _ => "Undefined"
            };
        }
    }

    /// <summary>
    /// Starts the strings empty and Scope at -1, so a new instance reads as "Undefined".
    /// </summary>
    public ReviewFieldType()
    {
        this.DisplayName = string.Empty;
        this.FieldName = string.Empty;
        this.FormatType = string.Empty;
        this.Id = string.Empty;
        this.Name = string.Empty;
        this.Scope = -1;
    }

    /// <summary>
    /// Case-insensitive inverse of ScopeName, e.g. "GLOBAL" lowers to "global" and gives 1; unknown
    /// names give -1, and a null name throws on ToLowerInvariant.
    /// </summary>
    public static int GetScopeValue(string scopeName)
    {
        return scopeName.ToLowerInvariant() switch
        {
            "system" => 0,
            "global" => 1,
            _ => -1
        };
    }
}
