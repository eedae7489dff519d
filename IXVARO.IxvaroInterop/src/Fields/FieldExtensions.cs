/*
 * Reports whether a field is backed by a fields-table definition marked extended; any other field
 * gives false.
 */
namespace IXVARO.IxvaroInterop.Fields
{
	internal static class FieldExtensions
	{
		internal static bool IsExtended(this IField field)
		{
			return field is IFieldsTableField iFieldsTableField && iFieldsTableField.Definition.IsExtended;
		}
	}
}
