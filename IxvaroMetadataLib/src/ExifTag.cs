namespace IxvaroMetadataLib
{
    /// <summary>
    /// An EXIF tag known to the reader: its numeric id, the field name it is reported under and a
    /// readable description.
    /// </summary>
    internal class ExifTag
    {
        public ExifTag(int id, string fieldName, string description)
        {
            Id = id;
            FieldName = fieldName;
            Description = description;
        }

        public int Id { get; }

        public string FieldName { get; }

        public string Description { get; }

        public override string ToString()
        {
            return FieldName + " (" + Id + ")";
        }
    }
}
