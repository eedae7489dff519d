/*
 * Maps provider exceptions onto the SqlErrorCode enum and groups the codes that mean a
 * duplicate-key failure. Values the enum does not define become Unknown.
 */
using System.Data.Common;
using Microsoft.Data.SqlClient;

namespace VELMELIA.GenUtils.Sql
{
    public static class SqlExceptionHelper
    {
        public static SqlErrorCode Interpret(DbException dbException) 
        {
            var errorValue = dbException.ErrorCode;
            // For SqlException, the server's error Number is used instead of the generic
            // ErrorCode, so enum values match the server's error numbers.
            if (dbException is SqlException sqlException)
            {
                errorValue = sqlException.Number;
            }

            if (System.Enum.IsDefined(typeof(SqlErrorCode), errorValue))
            {
                return (SqlErrorCode) errorValue;
            }
            else
            {
                return SqlErrorCode.Unknown;
            }
        }

        public static bool IsDuplicateError(this SqlErrorCode errorCode)
        {
            return errorCode == SqlErrorCode.PrimaryKeyViolation ||
                   errorCode == SqlErrorCode.UniqueKeyViolation ||
                   errorCode == SqlErrorCode.UniqueIdentifierViolation ||
                   errorCode == SqlErrorCode.UniqueKeyError;
        }
    }
}
