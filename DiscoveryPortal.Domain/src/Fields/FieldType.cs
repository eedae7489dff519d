namespace DiscoveryPortal.Domain.Fields;

/// <summary>
/// Unknown and the members after it follow the original members, so those keep their numeric values.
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
    Unknown,
    String,
    Int,
    Double,
    Decimal,
    Time,
    Coding,
    File,
    Image,
    Icon,
    Currency,
    Binary,
    HTMLText,
    LongText,
    MultiLineText,
    FullText,
    FileSize,
    YesNo,
    SingleChoice,
    CustomFieldLookup,
    System
}
