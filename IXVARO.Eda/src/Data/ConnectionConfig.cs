/*
 * Builds the connection settings a repository uses. It starts from fixed defaults for retries and
 * command timeouts, then takes the connection string and both timeouts from the case when one is
 * given. Values are set only inside the class, so MaxRetries always keeps its default.
 */
#region

using IXVARO.Eda.Models;

#endregion

namespace IXVARO.Eda.Data
{
    /// <summary>
    ///     Configuration container passed to repositories for building connections.
    /// </summary>
    public class ConnectionConfig
    {
        /// <summary>
        ///     Constructs a connection configuration container.
        /// </summary>
        /// <param name="edaCase">Case for which the connection configuration will be built./</param>
        /// <returns>Connection configuration container.</returns>
        public static ConnectionConfig FromCase(IEdaCase edaCase)
        {
            var connectionConfig = Create();

            // With no case, the defaults are returned and ConnectionString stays null.
            if (edaCase == null)
            {
                return connectionConfig;
            }

            connectionConfig.ConnectionString = edaCase.Connector.GenerateConnectionString(false, 5);
            // Both timeouts end up as SqlCommand.CommandTimeout values (seconds) in
            // DataManagerBase.
            connectionConfig.CommandTimeout = edaCase.Properties.CommandTimeout;
            connectionConfig.LongCommandTimeout = edaCase.Properties.LongCommandTimeout;

            return connectionConfig;
        }

        public int CommandTimeout { get; private set; }
        public string ConnectionString { get; private set; }

        public int LongCommandTimeout { get; private set; }

        public int MaxRetries { get; private set; }

        private static ConnectionConfig Create()
            => new()
            {
                LongCommandTimeout = DefaultLongCommandTimeout,
                MaxRetries = DefaultMaxRetries,
                CommandTimeout = DefaultCommandTimeout
            };

        /// <summary>
        /// No case value replaces this, so every instance reports 5 retries.
        /// </summary>
        public const int DefaultMaxRetries = 5;
        public const int DefaultCommandTimeout = 1500;
        public const int DefaultLongCommandTimeout = 7200;
    }
}
