/*
 * Checks RMS licenses in and out one unit at a time and keeps the resulting handles in
 * IHandleManager, keyed by feature name. CheckOut adds a handle on success. CheckIn returns a unit
 * on the first handle for a feature and removes that handle once the server reports no keys left
 * on it. AreLicensesValid refreshes every held handle and clears them all on any exception.
 * CheckInAll drains the store feature by feature and then clears it.
 */
using System;
using System.Linq;
using VELMELIA.Logging;
using IXVARO.Licensing.Services.Comment;
using IXVARO.Licensing.Services.Feature;
using IXVARO.Licensing.Sentinel.DataObjects.Info;

namespace IXVARO.Licensing.Sentinel.Rms.Licenses
{
    internal class RmsCheckInCheckOut : IRmsCheckInCheckOutService, IRmsCheckInLicense, IRmsCheckOutLicense, IRmsCheckOutValidator, IRmsCheckOutCounter, ICheckOutValidatorInterval
    {
        private readonly ICheckOutValidatorInterval CheckOutValidatorInterval;
        private readonly ICommentGenerator CommentGenerator;
        private readonly IHandleManager HandleManager;
        private readonly IRmsCore RmsCore;

        public RmsCheckInCheckOut(IRmsCore rmsCore, IHandleManager handleManager, ICommentGenerator commentGenerator, ICheckOutValidatorInterval checkOutValidatorInterval)
        {
            RmsCore = rmsCore;
            HandleManager = handleManager;
            CommentGenerator = commentGenerator;
            CheckOutValidatorInterval = checkOutValidatorInterval;
        }

        public void CheckIn(string licenseServer, string featureName)
        {
            Log.Trace("Calling RmsCheckInCheckOut.CheckIn() for featureName '{FeatureName}'.", featureName);

            Log.Trace("RmsCheckInCheckOut.CheckIn() calling LicenseHandleManager.GetFirst().");
            // Guid.Empty means no handle is held for this feature, which is reported as
            // NoLicensesCheckedOutException.
            var guid = HandleManager.GetFirst(featureName);

            Log.Trace("LicenseHandleManager.GetFirst() returned handle {LicHandle}.", guid);

            if (guid == Guid.Empty)
            {
                Log.Error("Handle has no value for feature '{FeatureName}'.", featureName);
                throw new NoLicensesCheckedOutException(featureName);
            }

            Log.Trace("RmsCheckInCheckOut.CheckIn() calling RmsCore.CheckIn().");
            // Returns one unit. remainingKeysInContext reports how many keys the handle still
            // holds afterwards.
            var status = RmsCore.CheckIn(
                licenseServer,
                CommentGenerator.GetComment(CommentType.CheckIn),
                guid,
                1,
                out int remainingKeysInContext);

            if (RmsStatusHelper.IsSuccessful(status))
            {
                // A handle that still holds keys stays registered, so a later CheckIn for the same
                // feature uses it again.
                if (remainingKeysInContext > 0)
                {
                    return;
                }

                Log.Trace("RmsCheckInCheckOut.CheckIn() calling LicenseHandleManager.Remove()");
                // The handle is dropped only at zero keys, so the manager tracks live handles
                // rather than units.
                HandleManager.Remove(featureName, guid);
            }
            else
            {
                // On failure the handle is kept and the raw status travels inside the exception.
                Log.Error("RmsCheckInCheckOut.CheckIn() calling RmsCore.CheckIn() returned error code {Status}.", status);
                throw new SentinelCoreLicensingException(status);
            }
        }

        public void CheckOut(string licenseServer, string featureName, string featureVersion)
        {
            Log.Trace("Calling RmsCheckInCheckOut.CheckOut() for featureName '{FeatureName}' and version {Version}.", featureName, featureVersion);

            // Only null is rejected before the core is called; an empty name is passed through.
            if (featureName == null)
            {
                Log.Trace("ArgumentNullException thrown because featureName was null");
                throw new ArgumentNullException(nameof(featureName));
            }

            Log.Trace("RmsCheckInCheckOut.CheckOut() calling RmsCore.CheckOut().");
            var checkOutStatus = RmsCore.CheckOut(
                licenseServer,
                featureName,
                featureVersion,
                CommentGenerator.GetComment(CommentType.CheckOut),
                1,
                out var handle);

            if (RmsStatusHelper.IsSuccessful(checkOutStatus))
            {
                Log.Trace("RmsCheckInCheckOut.CheckOut() calling LicenseHandleManager.Add().");
                // Each successful checkout adds one handle, so two checkouts of the same feature
                // give two entries under that name.
                HandleManager.Add(featureName, handle);
            }
            else
            {
                Log.Error("RmsCheckInCheckOut.CheckOut() calling RmsCore.CheckOut() returned error code {Status}.", checkOutStatus);
                // Two specific codes map to NoMoreLicensesException; every other failure becomes
                // LicenseCheckOutException.
                if (RmsStatusHelper.HasNoMoreLicenses(checkOutStatus))
                {
                    throw new NoMoreLicensesException(featureName);
                }

                throw new LicenseCheckOutException(featureName);
            }
        }

        /// <summary>
        /// Validates the licenses checked out with the server.
        /// </summary>
        /// <returns>True if all licenses are valid otherwise False.</returns>
        public bool AreLicensesValid(string licenseServer)
        {
            // Validity depends only on whether Refresh throws; the value it returns is discarded.
            try
            {
                var handles = HandleManager.GetHandles();
                foreach (var handle in handles)
                {
                    RmsCore.Refresh(licenseServer, handle, 1);
                }
                // An empty handle list also returns true.
                return true;
            }
            catch
            {
                // One failing handle clears every tracked handle, not just that one.
                HandleManager.Clear();

                return false;
            }
        }

        public void CheckInAll(string licenseServer)
        {
            // The pairs are copied with ToList because CheckIn removes handles from the manager
            // while the loop runs.
            var pairList = HandleManager.GetFeatureHandles().ToList();
            foreach (var kvp in pairList)
            {
                try
                {
                    // CheckIn runs once for each handle in the pair's array, and each call returns
                    // one unit on the feature's first handle.
                    for (int i = 0; i < kvp.Value.Length; ++i)
                    {
                        CheckIn(licenseServer, kvp.Key);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Clear runs after the loop, so handles whose check-in threw and was skipped are also
            // dropped from tracking.
            HandleManager.Clear();
        }

        public int GetCheckedOutCount()
        {
            // Counts tracked handles across all features, not units.
            return HandleManager.GetHandles().Count();
        }

        public TimeSpan GetValidationInterval()
        {
            // The class implements ICheckOutValidatorInterval itself but forwards this call to the
            // injected instance.
            return CheckOutValidatorInterval.GetValidationInterval();
        }
    }
}
