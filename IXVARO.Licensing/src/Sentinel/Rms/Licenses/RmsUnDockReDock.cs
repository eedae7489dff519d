/*
 * Undocks and redocks RMS features through IRmsCore, attaching a generated comment of the matching
 * CommentType. ReDock walks every feature in IFeatureList that reports undocked licenses, asks the
 * core to redock each one and gathers a status per feature name. UnDock passes a single request to
 * the core and returns its raw status without throwing on failure.
 */
using System.Collections.Generic;
using System.Linq;
using VELMELIA.Logging;
using IXVARO.Licensing.Core.Features;
using IXVARO.Licensing.Services.Comment;
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    using System;

    internal class RmsUnDockReDock : IRmsUnDockReDockService, IRmsUnDockLicense, IRmsReDockLicense
    {
        private readonly ICommentGenerator CommentGenerator;
        private readonly IFeatureList FeatureList;
        private readonly IRmsCore RmsCore;

        public RmsUnDockReDock(IRmsCore rmsCore, ICommentGenerator commentGenerator, IFeatureList featureList)
        {
            RmsCore = rmsCore;
            CommentGenerator = commentGenerator;
            FeatureList = featureList;
        }

        public Dictionary<string, int> ReDock(string licenseServer, int unitsRequired, int lockMask)
        {
            Log.Trace("RmsUnDockReDock.ReDock() called");
            Dictionary<string, int> reDockStatus = new Dictionary<string, int>();
            // Only features with LicensesUnDock above zero are tried. The feature list is fetched
            // fresh from the server on every call.
            foreach (var feature in FeatureList.GetAllFeatures().Where(f => f.LicensesUnDock > 0))
            {
                Log.Trace("RmsUnDockReDock.ReDock() calling RmsCore.ReDock() for feature '{FeatureName}'.", feature.FeatureName);

                var status = RmsCore.ReDock(
                    licenseServer,
                    feature.FeatureName,
                    feature.Version,
                    CommentGenerator.GetComment(CommentType.ReDock),
                    unitsRequired,
                    lockMask);

                // A no-such-feature status is stored as 0, so the result map shows success for
                // that feature.
                if (RmsStatusHelper.NoSuchFeature(status))
                {
                    status = 0;
                }

                // Failures are only logged; the loop continues and nothing is thrown.
                if (!RmsStatusHelper.IsSuccessful(status))
                {
                    Log.Trace("RmsCore.ReDock() not successful with errorCode {Status} for FeatureName '{FeatureName}'.", status, feature.FeatureName);
                }

                // Results are keyed by feature name alone, and Dictionary.Add throws
                // ArgumentException if the same name appears twice.
                reDockStatus.Add(feature.FeatureName, status);
            }

            return reDockStatus;
        }

        public int UnDock(string licenseServer, string featureName, string featureVersion, int unitsRequired,
            int expirationDays, int lockMask)
        {

            Log.Trace("Undock started");
            Log.Trace("UnDock() calling RmsCore.UnDock() with licenseServer {LicenseServer} featureName '{FeatureName}', featureVersion {FeatureVersion}," +
                     " unitsRequired {UnitsRequired}, expirationDays {ExpirationDays}, lockMask 0x{XlockMask:X}.", licenseServer, featureName, featureVersion, unitsRequired, expirationDays, lockMask);

            // Null is rejected after the trace above has been logged; an empty name is passed on.
            if (featureName == null)
            {
                Log.Trace("UnDock() called with no featureName.");
                throw new ArgumentNullException(nameof(featureName));
            }

            // The comment is the generated undock text, a space, then the feature name, for
            // example "<text> FEATURE_A".
            var comment = $"{CommentGenerator.GetComment(CommentType.UnDock)} {featureName}";
            var sentinelStatus = RmsCore.UnDock(licenseServer, featureName, featureVersion, comment,
                unitsRequired, expirationDays, lockMask);

            Log.Trace("UnDock() called to RmsCore.UnDock() returned status {RmsStatus}.", sentinelStatus);

            // The status comes back as-is, so callers must test it themselves, for example with
            // RmsStatusHelper.
            return sentinelStatus;
        }
    }
}
