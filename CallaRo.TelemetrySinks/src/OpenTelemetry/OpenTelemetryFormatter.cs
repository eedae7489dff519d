/*
 * Keeps numeric and boolean dimension values as they are and turns everything else into its string
 * form; a null value reaches ToString and throws.
 */
using System;

namespace CallaRo.TelemetrySinks.OpenTelemetry
{
	internal class OpenTelemetryFormatter : IOpenTelemetryFormatter
	{
		public object Format(object attribute)
		{
			return IsNumber(attribute) || IsBool(attribute) ? attribute : attribute.ToString();
		}

		private static bool IsBool(object attribute)
		{
			return attribute is bool;
		}

		private static bool IsNumber(object obj)
		{
			if (Equals(obj, null))
			{
				return false;
			}

			Type objType = obj.GetType();
			objType = Nullable.GetUnderlyingType(objType) ?? objType;
			if (objType.IsPrimitive)
			{
				// char and pointer-sized types are excluded, so 'a' is returned as the string "a".
				return objType != typeof(bool) && objType != typeof(char) && objType != typeof(IntPtr) &&
				       objType != typeof(UIntPtr);
			}

			return objType == typeof(decimal);
		}
	}
}
