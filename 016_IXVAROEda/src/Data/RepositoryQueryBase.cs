using Microsoft.Data.SqlClient;

namespace IXVARO.Eda.Data
{
    /// <summary>
    /// Base of the case repositories: hands out connections to the case database and the command
    /// timeouts of its <see cref="ConnectionConfig"/>.
    /// </summary>
    public abstract class RepositoryQueryBase
    {
        protected RepositoryQueryBase(ConnectionConfig connectionConfig)
        {
            ConnectionConfig = connectionConfig;
        }

        protected ConnectionConfig ConnectionConfig { get; }

        protected int CommandTimeout => ConnectionConfig.CommandTimeout;

        protected int LongCommandTimeout => ConnectionConfig.LongCommandTimeout;

        /// <summary>
        /// A new, unopened connection; Dapper opens and closes it around each call.
        /// </summary>
        protected SqlConnection GetConnection()
        {
            return new SqlConnection(ConnectionConfig.ConnectionString);
        }
    }
}
