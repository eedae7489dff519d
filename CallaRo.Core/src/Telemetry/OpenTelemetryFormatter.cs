namespace CallaRo.Core.Telemetry
{
    using System;

    /// <summary>
    /// Formats objects to send to OpenTelemetry.
    ///
    /// OpenTelemetry turns any property whose value is not a number or a boolean into a string.
    /// </summary>
    internal static class OpenTelemetryFormatter
    {
        /// <summary>
        /// Formats objects to send to OpenTelemetry.
        ///
        /// OpenTelemetry turns any property whose value is not a number or a boolean into a string.
        /// </summary>
        /// <param name="attribute">The value of the attribute.</param>
        /// <returns>Formatted value of the attribute.</returns>
        public static object Format(object attribute)
        {
            // Numbers and booleans go through unchanged so they keep their type, and everything
            // else becomes a string.
            if (IsNumber(attribute) || IsBool(attribute))
            {
                return attribute;
            }

            // A null attribute stays null because of the null-conditional call.
            return attribute?.ToString();
        }

        private static bool IsBool(object attribute)
        {
            return attribute is bool;
        }

        private static bool IsNumber(object obj)
        {
            // A null value is not a number, so Format falls through and returns null.
            if (Equals(obj, null))
            {
                return false;
            }

            Type objType = obj.GetType();

            // A boxed Nullable value never reports a Nullable type, so this unwrap is only a
            // guard.
            Type underlyingType = Nullable.GetUnderlyingType(objType);
            if (underlyingType != null)
            {
                objType = underlyingType;
            }

            if (objType.IsPrimitive)
            {
                // Here bool, char and the native pointer types count as primitives but not as
                // numbers, so char 'a' is sent as the string "a".
                return objType != typeof(bool)
                       && objType != typeof(char)
                       && objType != typeof(IntPtr)
                       && objType != typeof(UIntPtr);
            }

            // Decimal is not a primitive type, so it has to be checked on its own.
            return objType == typeof(decimal);
        }
    }
}
