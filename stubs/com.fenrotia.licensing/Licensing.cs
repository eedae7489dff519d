// Stand-in for the vendor's .NET wrapper over the native licence-server client SDK
// (com.fenrotia.licensing). The native library and a licence server can't be had, so this
// stand-in refuses every request that would reach them: no connection, no licence, no install.
// Attributes are only collected; nothing is ever granted.
using System;
using System.Collections.Generic;

namespace com.fenrotia.licensing
{
    /// <summary>
    /// Error raised by the licensing client, carrying the native status code.
    /// </summary>
    public class LicensingException : Exception
    {
        private readonly int statusCode;

        public LicensingException(int statusCode, string message) : base(message)
        {
            this.statusCode = statusCode;
        }

        public int getStatusCode()
        {
            return statusCode;
        }

        public string getMessage()
        {
            return Message;
        }
    }

    /// <summary>
    /// Query documents passed to <see cref="ApplicationContext.getInfo"/>.
    /// </summary>
    public static class LicensingConstants
    {
        public const string FENROTIA_QUERY_APPCONTEXT_INFO_LATEST = "<sentinelQuery query=\"appContextInfo\"/>";
        public const string FENROTIA_QUERY_CLIENT_INFO_LATEST = "<sentinelQuery query=\"clientInfo\"/>";
        public const string FENROTIA_QUERY_FEATURE_INFO_LATEST = "<sentinelQuery query=\"featureInfo\"/>";
        public const string FENROTIA_QUERY_LICENSE_INFO_LATEST = "<sentinelQuery query=\"licenseInfo\"/>";
        public const string FENROTIA_QUERY_LOCK_CODE_INFO_LATEST = "<sentinelQuery query=\"lockCodeInfo\"/>";
        public const string FENROTIA_QUERY_SERVER_INFO_LATEST = "<sentinelQuery query=\"serverInfo\"/>";
    }

    /// <summary>
    /// Library-wide calls.
    /// </summary>
    public static class LicensingAPI
    {
        /// <summary>
        /// Nothing is held by the stand-in, so there is nothing to release.
        /// </summary>
        public static void cleanup()
        {
        }

        /// <summary>
        /// The refusal every server request gets: status 210005, no licence server running.
        /// </summary>
        internal static LicensingException Refusal(string call)
        {
            return new LicensingException(210005,
                $"{call} refused: no license server is running (the native licensing library is not available here).");
        }
    }

    /// <summary>
    /// Key/value settings handed to a context, session or transfer.
    /// </summary>
    public class Attribute : IDisposable
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public void set(string key, string value)
        {
            values[key] = value;
        }

        public void Dispose()
        {
            values.Clear();
        }
    }

    /// <summary>
    /// A client context bound to the contact server named in its attributes.
    /// </summary>
    public class ApplicationContext : IDisposable
    {
        public ApplicationContext(Attribute attribute)
        {
        }

        public string getInfo(string scope, string query)
        {
            throw LicensingAPI.Refusal("getInfo");
        }

        public string install(string licenseString)
        {
            throw LicensingAPI.Refusal("install");
        }

        public string transfer(string action, string clientIdentity, Attribute attribute, string lockCode)
        {
            throw LicensingAPI.Refusal("transfer");
        }

        public string uninstall(string uninstallData)
        {
            throw LicensingAPI.Refusal("uninstall");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One licence request on a context. Login is always refused, so a session never holds units
    /// and logging out has nothing to release.
    /// </summary>
    public class LoginSession
    {
        public void login(ApplicationContext context, string featureName, Attribute attribute)
        {
            throw LicensingAPI.Refusal("login");
        }

        public void logout()
        {
        }

        public void logout(Attribute attribute)
        {
        }

        public void refresh(Attribute attribute)
        {
            throw LicensingAPI.Refusal("refresh");
        }
    }
}
