/*
 * Describes one client's use of a licensed feature (user, host, units held, commuted flags and
 * expiration) as plain settable properties.
 */
using System;

namespace IXVARO.Licensing.Core
{
    public class ClientInfo
    {
        public ClientInfo()
        {
        }

        /// <summary>
        /// Copies every other property from the source but replaces the feature name, so one
        /// client's details can be repeated per feature; clientInfo must not be null.
        /// </summary>
        internal ClientInfo(ClientInfo clientInfo, string featureName)
            : this()
        {
            FeatureName = featureName;
            UserName = clientInfo.UserName;
            IsCommutedInt = clientInfo.IsCommutedInt;
            IsCommutedBool = clientInfo.IsCommutedBool;
            NumUnits = clientInfo.NumUnits;
            HostName = clientInfo.HostName;
            ExpirationDate = clientInfo.ExpirationDate;
        }

        public DateTime ExpirationDate { get; set; }

        public string FeatureName { get; set; }

        public string HostName { get; set; }

        public bool IsCommutedBool { get; set; }

        public int IsCommutedInt { get; set; }

        public int NumUnits { get; set; }

        public string UserName { get; set; }
    }
}
