using System;
using System.Diagnostics;

namespace VELMELIA.GenUtils.Sql
{
    /// <summary>
    /// Outcome of a connection test: whether the server could be reached, whether the database
    /// exists, and the exception if one was caught.
    /// </summary>
    [DebuggerDisplay("CanConnect: {CanConnect}, DB Exists: {DatabaseExists}")]
    public sealed class DbConnectionTestResult
    {
        /// <summary>
        /// connectionEx is optional and stays null when no exception is passed in.
        /// </summary>
        public DbConnectionTestResult(bool canConnect, bool databaseExists, Exception connectionEx = null)
        {
            CanConnect = canConnect;
            ConnectionException = connectionEx;
            DatabaseExists = databaseExists;
        }

        /// <summary>
        /// Denotes whether the DB Connector instance can successfully connect to the Server.
        /// </summary>
        public bool CanConnect { get; }

        /// <summary>
        /// If the DB Connector instance cannot connect to the Server, then this Exception instance will indicate the Exception that was thrown.
        /// </summary>
        public Exception ConnectionException { get; }

        /// <summary>
        /// Denotes whether the DB instance could be successfully connected to (if applicable).
        /// </summary>
        public bool DatabaseExists { get; }
    }
}
