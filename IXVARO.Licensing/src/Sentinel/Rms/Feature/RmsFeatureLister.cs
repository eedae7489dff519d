/*
 * Wraps IRmsCore feature queries and turns the raw RMS feature records into FeatureInfo objects
 * for the server in LicenseServer. GetAllFeatures asks the core for every feature and maps each
 * one through the static converter. Both GetFeature overloads go through one private lookup, which
 * returns null when the core reports a non-zero status. The converter subtracts commuted keys to
 * get the in-use count, and it works out trial expiry from today's date.
 */
using VELMELIA.Logging;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Core.Features;
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms.Feature
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class RmsFeatureLister : IRmsFeatureLister, IFeatureList
    {
        private readonly IRmsCore RmsCore;

        public RmsFeatureLister(IRmsCore rmsCore)
        {
            RmsCore = rmsCore;
        }

        /// <summary>
        /// Every IRmsCore call reads this property at call time, so it must be set before any
        /// lookup and can be changed between calls.
        /// </summary>
        public string LicenseServer { get; set; }

        /// <summary>
        /// GetAllFeatures
        /// Gets all the features available on the license server.
        /// </summary>
        public IEnumerable<FeatureInfo> GetAllFeatures()
        {
            Log.Trace("RmsFeatureLister.GetAllFeatures() Called.");

            Log.Trace("RmsFeatureLister.GetAllFeatures() Called RmsCore.GetAllFeatureInfos().");
            // Fills rmsFeatures, which is logged and then mapped below.
            RmsCore.GetAllFeatureInfos(LicenseServer, out var rmsFeatures);

            Log.Trace("RmsCore.GetAllFeatureInfos() returned information for {Count} features.", rmsFeatures.Count);

            // Select is lazy, so the mapping to FeatureInfo runs only when the caller enumerates
            // the result, and again on each enumeration.
            return rmsFeatures.Select(GetFeatureInfo);
        }

        public FeatureInfo GetFeature(string featureName)
        {
            Log.Trace("RmsFeatureLister.GetFeature() Called for feature '{FeatureName}'.", featureName);
            // The name-only overload passes an empty version rather than null.
            return GetFeatureInfo(featureName, string.Empty);
        }

        public FeatureInfo GetFeature(string featureName, string featureVersion)
        {
            Log.Trace("RmsFeatureLister.GetFeature() Called for feature '{FeatureName}', version '{FeatureVersion}'.", featureName, featureVersion);
            return GetFeatureInfo(featureName, featureVersion);
        }

        private static DateTime GetExpiration(RmsFeatureInfo featureInfo)
        {
            if (!featureInfo.IsTrialLicense)
            {
                return featureInfo.DeathTime;
            }

            // A trial's expiry counts from midnight today, not from now. For example, 3 days and
            // 7200 seconds left gives today 00:00 plus 3 days plus 2 hours.
            var now = DateTime.Today;
            now = now.AddDays(featureInfo.TrialDaysLeft);
            return now.AddSeconds(featureInfo.TrialSecondsLeft);
        }

        private static FeatureInfo GetFeatureInfo(RmsFeatureInfo featureInfo)
        {
            // Commuted keys are removed from the in-use count and reported on their own as
            // LicensesUnDock. For example, 5 from the free pool, 2 reserved and 1 commuted gives 6
            // in use and 1 undocked. KeyLifetime is taken as a count of seconds, and Selected
            // always starts false.
            return new FeatureInfo
            {
                IsTrial = featureInfo.IsTrialLicense,
                FeatureName = featureInfo.FeatureName,
                LicensesInUse = featureInfo.LicensesFromFreePool + featureInfo.LicensesFromReserved - featureInfo.CommutedKeys,
                LicensesUnDock = featureInfo.CommutedKeys,
                TotalLicenses = featureInfo.NumLicenses,
                IsUnlimited = featureInfo.IsUnlimited,
                ExpirationDate = GetExpiration(featureInfo),
                Version = featureInfo.Version,
                LifetimeMinutes = TimeSpan.FromSeconds(featureInfo.KeyLifetime),
                Selected = false,
                IsCommuter = featureInfo.IsCommuter,
            };
        }

        private FeatureInfo GetFeatureInfo(string featureName, string featureVersion)
        {
            var rmsStatus = RmsCore.GetFeatureInfo(LicenseServer, featureName, featureVersion,
                out var rmsFeatureInfo);
            // Any non-zero status gives null rather than an exception, so callers of GetFeature
            // must handle null.
            return RmsStatusHelper.IsSuccessful(rmsStatus) ? GetFeatureInfo(rmsFeatureInfo) : null;
        }
    }
}
