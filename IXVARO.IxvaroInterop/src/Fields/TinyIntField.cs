/*
 * Nullable byte field whose validation accepts every value, since the byte type already limits the
 * range to 0–255.
 */
namespace IXVARO.IxvaroInterop.Fields
{
	internal class TinyIntField : Field<byte?>
	{
		public TinyIntField(FieldDefinition definition)
			: base(definition, FieldType.TinyInt)
		{
		}

		protected override void Validate(byte? value)
		{
		}
	}
}
