using DiscoveryPortal.Domain.Fields;

namespace DiscoveryPortal.Ixvaro.Fields;

/// <summary>
/// A field definition for the export. The base record supplies Name.
/// </summary>
public record IxvaroField : FieldDefinition<IxvaroFieldId>
{
    #region Fields/Consts

    private readonly bool _isExtended;

    #endregion

    public bool IsExtended

    {
        get => _isExtended;
        init => _isExtended = value;
    }

    /// <summary>
    /// This is an exact, case-sensitive match on the bare name "DocID". A prefixed value such as
    /// IxvaroFieldIds.DocId does not match.
    /// </summary>
    public bool IsIdentifier
    {
        get => Name == "DocID";
    }
}
