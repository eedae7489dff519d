/*
 * Treats an exception as a SQL error when its runtime type's simple name is exactly
 * "SqlException", whatever its namespace.
 */
using System;

namespace VELMELIA.GenUtils.Extensions
{
    public static class ExceptionExtensions
    {
        public static bool IsSqlExceptionByName(this Exception ex)
        {
            var typeName = ex.GetType().Name;
            return string.Equals(typeName, "SqlException");
        }
    }
}
