/*
 * Base for API wrappers that hold one authentication object and expose its password, username and
 * web API address as read-only shortcuts.
 */
using VELMELIA.RelativityApi.Authorizaion;

namespace VELMELIA.RelativityApi.Common
{
    public abstract class ApiBase
    {
        public ApiBase(RelAuthInfo authInfo)
        {
            AuthInfo = authInfo;
        }

        public RelAuthInfo AuthInfo { get; }

        public string Password => AuthInfo.Password;

        public string Username => AuthInfo.Username;

        public string WebApiUri => AuthInfo.WebApiUri;
    }
}
