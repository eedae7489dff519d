using System;
using Relativity.Environment.V1.Workspace;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;
using VELMELIA.RelativityOneApi.Import;

namespace VELMELIA.RelativityOneApi.Authorization
{
    /// <summary>
    /// The RelativityOne form of AuthApi: the credentials are good when a token is issued and a
    /// service call made with it is answered.
    /// </summary>
    public class RelOneAuthApi : RelOneApiBase
    {
        public RelOneAuthApi(RelOneAuthInfo authInfo) : base(authInfo)
        {
        }

        public bool CheckAuthInfo(out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                using var workspaceManager = ServiceFactory.CreateProxy<IWorkspaceManager>();
                workspaceManager.GetDefaultDownloadHandlerURLAsync().RunSync();
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"RelativityOne authorization check failed with message: {e.ToLogMessage(10)}");
                errorMessage = e.Message;
                return false;
            }
        }
    }
}
