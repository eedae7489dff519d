/*
 * Identifies a field by string; record equality makes FieldId(7) and FieldId("7") the same
 * dictionary key.
 */
namespace VELMELIA.Communicator
{
    public sealed record FieldId
    {
        public FieldId( int value ) : this(value.ToString()) { }
        public FieldId( string value )
        {
            this.Value = value;
        }

        public string Value { get; }

        public static implicit operator string( FieldId fieldId ) => fieldId.Value;

    }
}
