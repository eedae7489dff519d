namespace IXVARO.Analytics.Common.Database
{
    using System.Data.SqlClient;

    public static class SqlExceptionHelper
    {
        public static SqlError Interpret(SqlException sqlException)
        {
            // Looks up the exception's ErrorCode, not its SQL error Number, among the SqlError
            // values; codes not defined there map to Unknown.
            if (System.Enum.IsDefined(typeof(SqlError), sqlException.ErrorCode))
            {
                return (SqlError)sqlException.ErrorCode;
            }

            return SqlError.Unknown;
        }
    }
}
