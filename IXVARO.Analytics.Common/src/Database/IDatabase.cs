/*
 * Abstracts SQL Server access: it hands out connections and runs text or stored-procedure commands
 * with parameters, returning a list of results, a single value or an int. Rows are converted by a
 * ResultParser where one is passed; overloads without a parser leave the conversion to the
 * implementation, and a Query<T> overload bundles the query for ExecuteCollection.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace IXVARO.Analytics.Common.Database
{
    public interface IDatabase
    {
        SqlConnection CreateConnection();
        IList<T> ExecuteCollection<T>(string query, ResultParser<T> transformer, CommandType commandType = CommandType.Text, params SqlParameter[] parameters);
        IList<T> ExecuteCollection<T>(string query, CommandType commandType = CommandType.Text, params SqlParameter[] parameters);
        IList<T> ExecuteCollection<T>(Query<T> query);
        T ExecuteScalar<T>(string query, ResultParser<T> transformer, CommandType commandType = CommandType.Text, params SqlParameter[] parameters);
        T ExecuteScalar<T>(string query, CommandType commandType = CommandType.Text, params SqlParameter[] parameters);
        int ExecuteNonQuery(string query, CommandType commandType = CommandType.Text, params SqlParameter[] parameters);
    }
}
