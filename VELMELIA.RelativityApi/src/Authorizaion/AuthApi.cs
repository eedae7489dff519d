namespace VELMELIA.RelativityApi.Authorizaion
{
    using System;
    using System.Threading.Tasks;

    using VELMELIA.Logging;
    using VELMELIA.RelativityApi.Common;

    using Relativity.Environment.V1.Workspace;

    /// <summary>
    /// Defines the <see cref="AuthApi" />.
    /// </summary>
    public class AuthApi : ServiceApiBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthApi"/> class.
        /// </summary>
        /// <param name="authInfo">The authInfo<see cref="RelAuthInfo"/>.</param>
        public AuthApi(RelAuthInfo authInfo)
            : base(authInfo)
        {
        }

        /// <summary>
        /// The CheckAuthInfo.
        /// </summary>
        /// <param name="errorMessage">The errorMessage<see cref="string"/>.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool CheckAuthInfo(out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                // Blocks on the async check by reading Result, so this method stays synchronous
                // for its callers.
                return this.ValidateUser().Result;
            }
            catch (Exception e)
            {
                Log.Error($"Relativity authorization check failed with message: {e.ToLogMessage(10)}");
                // Only the message two levels down is kept, because the outer exceptions wrap the
                // real cause: Result wraps a fault in an AggregateException. If either inner level
                // is missing, the caller gets an empty string while the full chain still goes to
                // the log.
                errorMessage = e.InnerException?.InnerException?.Message ?? string.Empty;
                return false;
            }
        }

        /// <summary>
        /// The ValidateUser.
        /// </summary>
        /// <returns>The <see cref="Task{bool}"/>.</returns>
        private async Task<bool> ValidateUser()
        {
            try
            {
                using (IWorkspaceManager workspaceManager = this.ServiceFactory.CreateProxy<IWorkspaceManager>())
                {
                    // The result is thrown away. The call only proves that the credentials can
                    // reach the service. Any failure here, bad credentials or an unreachable host,
                    // turns into false instead of an exception.
                    await workspaceManager.GetDefaultDownloadHandlerURLAsync();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
