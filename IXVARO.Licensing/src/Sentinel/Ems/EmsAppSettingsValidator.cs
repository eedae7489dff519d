/*
 * Checks that the settings collection has a non-blank value for the sentinelRootPath key, and
 * throws ConfigurationErrorsException if it does not.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace IXVARO.Licensing.Sentinel.Ems
{
    internal static class EmsAppSettingsValidator
    {
        #region Public Methods

        /// <summary>
        /// Validate
        /// </summary>
        /// <exception cref="ConfigurationErrorsException"></exception>
        public static void Validate(NameValueCollection appSettings)
        {
            // A key that is present but holds an empty or whitespace value fails the same way as a
            // missing key.
            if (!appSettings.AllKeys.Contains("sentinelRootPath")
                || string.IsNullOrWhiteSpace(appSettings.Get("sentinelRootPath")))
            {
                var exception = "The app.config file must contain "
                                + " a appSetting key for 'sentinelRootPath'.";

                throw new ConfigurationErrorsException(exception);
            }
        }

        #endregion Public Methods
    }
}
