/*
 * Holds parser options with defaults: LfpRecordTypes starts at zero, which is the ImageData flag,
 * and DatFileEncoding starts as Undefined.
 */
namespace VELMELIA.LoadFileParser.DataObjects;

public sealed class Settings
{
    public int DatFileRows { get; set; }

    public EncodingTypes DatFileEncoding { get; set; } = EncodingTypes.Undefined;

    public string DateFormat { get; set; } = "MM/dd/yyyy";

    public Delimiters Delimiters { get; set; } = new Delimiters();

    public string KeyDatFileField { get; set; } = "DocID";

    public string KeyLfpFileProperty { get; set; } = "BegBates";

    public LfpRecordTypes LfpRecordTypes { get; set; }

    public string TimeFormat { get; set; } = "HH:mm:ss";
}
