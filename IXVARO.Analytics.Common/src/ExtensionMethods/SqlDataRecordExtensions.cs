/*
 * Writes nullable int and string values into a SqlDataRecord column and stores DBNull when the
 * value is null; DebuggerStepThrough makes the debugger step over these methods.
 */
using System.Diagnostics;
using Microsoft.SqlServer.Server;

namespace IXVARO.Analytics.Common.ExtensionMethods
{
	public static class SqlDataRecordExtensions
	{
		[DebuggerStepThrough]
		public static void SetInt32Nullable(this SqlDataRecord self, int ordinal, int? value)
		{
			if (value.HasValue)
			{
				self.SetInt32(ordinal, value.Value);
			}
			else
			{
				self.SetDBNull(ordinal);
			}
		}

		[DebuggerStepThrough]
		public static void SetStringNullable(this SqlDataRecord self, int ordinal, string value)
		{
			if (value != null)
			{
				self.SetString(ordinal, value);
			}
			else
			{
				self.SetDBNull(ordinal);
			}
		}
	}
}
