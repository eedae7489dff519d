/*
 * Describes one field of a DAT record; when DataType is DateTime, LfpFileParser casts Value to
 * DateTime, otherwise it compares ValueString as text.
 */
namespace VELMELIA.LoadFileParser.DataObjects
{
    public sealed class DatFileFieldData
    {
        public DataTypes DataType { get; set; }

        public string DataTypeString => DataType.GetDescription();

        public int Length { get; set; }

        public string Name { get; set; } = string.Empty;

        public object Value { get; set; } = string.Empty;

        public string ValueString { get; set; } = string.Empty;
    }
}
