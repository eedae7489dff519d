using System;
using System.ComponentModel;

namespace VELMELIA.LoadFileParser;

/// <summary>Enum for search result data types</summary>
public enum DataTypes
{
    /// <summary>
    /// Default
    /// </summary>
    [Description(nameof(Unknown))]
    Unknown = 0,

    /// <summary>
    /// String type
    /// </summary>
    [Description(nameof(String))]
    String = 1,

    /// <summary>
    /// Date/time type
    /// </summary>
    [Description("Date/Time")]
    DateTime = 2,

    /// <summary>
    /// Date type
    /// </summary>
    [Description(nameof(Date))]
    Date = 3,

    /// <summary>
    /// Time type
    /// </summary>
    [Description(nameof(Time))]
    Time = 4,

    /// <summary>
    /// Integer type
    /// </summary>
    [Description(nameof(Integer))]
    Integer = 5,

    /// <summary>
    /// Double type
    /// </summary>
    [Description(nameof(Double))]
    Double = 6,

    /// <summary>
    /// Boolean type
    /// </summary>
    [Description(nameof(Boolean))]
    Boolean = 7
}

/// <summary>
/// Enum for the supported encoding types
/// </summary>
public enum EncodingTypes
{
    /// <summary>
    /// Default. Until specified, this indicates nothing.
    /// </summary>
    [Description(nameof(Undefined))]
    Undefined = -1,

    /// <summary>
    /// ANSI or eight-bit (256 unique characters total) encoding.
    /// </summary>
    [Description("ANSI (CP-1252)")]
    Ansi = 0,

    /// <summary>
    /// 8-bit per character Unicode or Unicode Transformation Format 8-bit.
    /// </summary>
    [Description("UTF-8 With BOM")]
    Utf8WithBom = 1,

    /// <summary>
    /// The standard 8-bit per character Unicode format.
    /// </summary>
    [Description("UTF-8")]
    Utf8 = 2,

    /// <summary>
    /// Unicode Format or 16-bit per character Unicode.
    /// </summary>
    [Description("UTF-16 / Unicode")]
    Utf16 = 3
}

/// <summary>
/// Enum for the garsaVik fields types
/// </summary>
public enum GarsaVikFieldTypes
{
    /// <summary>
    /// garsaVik attached tags or issues
    /// </summary>
    [Description("Tag/Issue")]
    Tag = 0,
    /// <summary>
    /// garsaVik document infomration fields
    /// </summary>
    [Description("Information")]
    Info = 1,
    /// <summary>
    /// The unknown or undefined type
    /// </summary>
    [Description("Unknown")]
    Unknown = 2
}

/// <summary>
/// Type of GARSAVIK Image
/// </summary>
public enum ImageTypes
{
    /// <summary>
    /// Unknown Type
    /// </summary>
    Unknown = -1,
    /// <summary>
    /// Tiff or other type
    /// </summary>
    Tiff = 2,
    /// <summary>
    /// JPeg with TLS header
    /// </summary>
    JPeg = 4
}

/// <summary>
/// Enum to specify various Relativity LFP Record types to parse
/// </summary>
[Flags]
public enum LfpRecordTypes
{
    /// <summary>
    /// Image class of data found within the LFP file.
    /// </summary>
    ImageData = 0b000,
    /// <summary>
    /// Document annotation class of data found within the LFP file.
    /// </summary>
    AnnotationData = 0b001,
    /// <summary>
    /// Document data fields found within the LFP file.
    /// </summary>
    FieldData = 0b010,
    /// <summary>
    /// OCR text found within the LFP file.
    /// </summary>
    OcrData = 0b100,
}
