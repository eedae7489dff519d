/*
 * Memo field holding strings whose validation accepts every value, null included.
 */
namespace IXVARO.IxvaroInterop.Fields
{
	public class MemoField : Field<string>
	{
		public MemoField(FieldDefinition definition)
			: base(definition, FieldType.Memo)
		{
		}

		protected override void Validate(string value)
		{
		}
	}
}
