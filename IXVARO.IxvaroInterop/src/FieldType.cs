/*
 * Field data types, stored as short values numbered 0 to 11 consecutively.
 */
using System.Linq;

namespace IXVARO.IxvaroInterop
{
	public enum FieldType : short
	{
		Text = 0,
		AutoIncrement = 1,
		List = 2,
		Memo = 3,
		Date = 4,
		Numeric = 5,
		Tag = 6,
		TinyInt = 7,
		AnsiText = 8,
		AnsiMemo = 9,
		Lookup = 10,
		BigInt = 11
	}
}
