/*
 * Immutable result of a repository availability check: one flag for connection, one for existence,
 * and an optional error message and caught exception, all fixed in the constructor.
 */
using System;

namespace VELMELIA.WorkflowEngine.Repository
{
    public sealed class RepositoryConnectionTestResult
    {
        /// <summary>
        /// Callers can pass just the two flags, and the exception then stays null.
        /// </summary>
        public RepositoryConnectionTestResult(bool canConnect, bool repositoryExists, string errorMessage = "", Exception connectionEx = null)
        {
            this.CanConnect = canConnect;
            this.RepositoryExists = repositoryExists;
            this.ErrorMessage = errorMessage;
            this.ConnectionException = connectionEx;
        }
        public bool CanConnect { get; }
        public Exception ConnectionException { get; }
        public string ErrorMessage { get; }
        public bool RepositoryExists { get; }
    }
}
