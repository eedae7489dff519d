/*
 * Low-level contract for calls to the license server: checking units out and in, refreshing,
 * undocking and redocking, installing, uninstalling and revoking licenses, and reading server,
 * fingerprint, feature, license, client and lock code information. Most calls take the server name
 * first. CheckOut hands back a Guid handle through an out parameter, and CheckIn and Refresh take
 * a handle back, so that handle must come from CheckOut first.
 */
using IXVARO.Licensing.Sentinel.DataObjects.Info;
using System;
using System.Collections.Generic;

namespace IXVARO.Licensing.Sentinel.Rms
{
    internal interface IRmsCore
    {
        //Local methods
        int CheckOut(string serverName, string featureName, string featureVersion, string comment, int unitsRequired, out Guid handle);

        /// <summary>
        /// Besides its int result, reports a second count through the unitsRemaining out parameter.
        /// </summary>
        int CheckIn(string serverName, string comment, Guid handle, int unitsRequired, out int unitsRemaining);

        void Refresh(string serverName, Guid handle, int unitsRequired);

        /// <summary>
        /// Takes the expiration as a day count plus a lock mask, whereas ILicenseModel.UnDock takes
        /// a DateTime.
        /// </summary>
        int UnDock(string serverName, string featureName, string featureVersion, string comment, int unitsRequired, int expirationDays, int lockMask);

        /// <summary>
        /// Same parameters as UnDock except for the day count.
        /// </summary>
        int ReDock(string serverName, string featureName, string featureVersion, string comment, int unitsRequired, int lockMask);

        void SetLicenseServer(string serverName);

        //License Methods
        void InstallLicenses(string serverName, string licenseString);

        void UninstallLicense(string serverName, string licenseHash);

        /// <summary>
        /// Returns the server's acknowledgement for the revoked ticket as an out string.
        /// </summary>
        void RevokeByPermissionTicket(string serverName, Services.Deactivation.PermissionTicket permissionTicket, out string acknowledgement);

        //Info methods
        void GetServerInfo(string serverName, out RmsServerInfo serverInfo);

        void GetFingerprintInfo(string serverName, int lockSelector, out RmsFingerprintInfo fingerprintInfo);

        /// <summary>
        /// Unlike the other info getters, which return void, this one also returns an int.
        /// </summary>
        int GetFeatureInfo(string serverName, string featureName, string featureVersion, out RmsFeatureInfo featureInfo);

        void GetAllFeatureInfos(string serverName, out IReadOnlyCollection<RmsFeatureInfo> featureInfos);

        void GetLicenseInfo(string serverName, string featureName, string featureVersion, out RmsLicenseInfo licenseInfo);

        void GetAllClientInfos(string serverName, string featureName, string featureVersion, out IReadOnlyCollection<RmsClientInfo> clientInfos);

        void GetLockCodeInfo(string serverName, int lockSelector, out RmsLockCodeInfo lockCodeInfo);

        /// <summary>
        /// The only call here that takes no server name.
        /// </summary>
        void GetContactServer(out string contactServer);

        string GetLicenseFilePath(string serverName);
    }
}
