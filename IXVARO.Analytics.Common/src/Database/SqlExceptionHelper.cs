namespace IXVARO.Analytics.Common.Database
{
    using System.Data.SqlClient;

    public static class SqlExceptionHelper
    {
        public static SqlError Interpret(SqlException sqlException)
        {
            // Looks up the exception's SQL error Number among the SqlError values; numbers not
            // defined there map to Unknown.
            if (System.Enum.IsDefined(typeof(SqlError), sqlException.Number))
            {
                return (SqlError)sqlException.Number;
            }

            return SqlError.Unknown;
        }
    }
}
