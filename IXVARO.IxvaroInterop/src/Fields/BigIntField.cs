// ReSharper disable once CheckNamespace
namespace IXVARO.IxvaroInterop.Fields
{
	internal class BigIntField : Field<long?>
	{
		public BigIntField( FieldDefinition definition )
			: base( definition, FieldType.BigInt )
		{
		}

		/// <summary>
		/// Validate is empty, so every long value, including null, is accepted.
		/// </summary>
		protected override void Validate( long? value )
		{
		}
	}
}
