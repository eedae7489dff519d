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
            CommandTimeout = connectionConfig.CommandTimeout;
            LongCommandTimeout = connectionConfig.LongCommandTimeout;
        }

        protected ConnectionConfig ConnectionConfig { get; }

        public string ConnectionString => ConnectionConfig.ConnectionString;

        /// <summary>
        /// Seconds a command may run; starts at the case's setting and may be changed per manager.
        /// </summary>
        public int CommandTimeout { get; set; }

        public int LongCommandTimeout { get; set; }

        protected int MaxRetries => ConnectionConfig.MaxRetries;

        /// <summary>
        /// A new, unopened connection; Dapper opens and closes it around each call.
        /// </summary>
        protected SqlConnection GetConnection()
        {
            return new SqlConnection(ConnectionConfig.ConnectionString);
        }
    }
}
