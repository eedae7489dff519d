namespace DiscoveryPortal.Domain.Fields;

/// <summary>
/// Unknown is the last member so the existing members keep their numeric values.
/// </summary>
public enum FieldType
{
    Simple,
    Identity,
    FamilyId,
    VirtualPath,
    Custom,
    Text,
    AutoIncrement,
    List,
    Memo,
    Date,
    Numeric,
    Tag,
    TinyInt,
    AnsiText,
    AnsiMemo,
    Lookup,
    BigInt,
    Unknown
}
