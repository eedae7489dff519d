/*
 * Runs license check-out, check-in, undock and redock against a license server through two RMS
 * services, and drives a background check-out validator alongside them. The monitor is started
 * when a check-out leaves exactly one license checked out and stopped when a check-in leaves none
 * or when everything is checked in. UnDock turns a target date into a whole number of days and
 * reports the outcome as an UndockResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Core.Managers;
using IXVARO.Licensing.Sentinel.Rms.Licenses;
using IXVARO.Licensing.Services.Feature;
using VELMELIA.Logging;

namespace IXVARO.Licensing.Models
{
    internal class LicenseModel : ILicenseModel
    {
        /// <summary>
        /// Lock mask and unit count are passed unchanged to every undock and redock call; the empty
        /// version is used for undock.
        /// </summary>
        private const int DefaultLockMask = 0x04;
        private const int DefaultUnitsRequested = 1;
        private const string DefaultVersion = "";
        private readonly ICheckOutValidatorMonitor CheckOutValidatorMonitor;
        private readonly IRmsCheckInCheckOutService RmsCheckInCheckOutService;
        private readonly IRmsUnDockReDockService RmsUnDockReDockService;

        public LicenseModel(IRmsCheckInCheckOutService rmsCheckInCheckOutService,
            ICheckOutValidatorMonitor checkOutValidatorMonitor, IRmsUnDockReDockService rmsUnDockReDockService)
        {
            RmsCheckInCheckOutService = rmsCheckInCheckOutService;
            CheckOutValidatorMonitor = checkOutValidatorMonitor;
            RmsUnDockReDockService = rmsUnDockReDockService;
        }

        public bool AreCheckedOutLicensesValid(string licenseServer)
        {
            return RmsCheckInCheckOutService.AreLicensesValid(licenseServer);
        }

        public void CheckIn(string licenseServer, string featureName)
        {
            RmsCheckInCheckOutService.CheckIn(licenseServer, featureName);
            // Stops the monitor only when this check-in leaves nothing checked out; the count is
            // read after the service call, so a check-in that throws never touches the monitor.
            if (RmsCheckInCheckOutService.GetCheckedOutCount() == 0)
            {
                CheckOutValidatorMonitor.Stop();
            }
        }

        public void CheckInAll(string licenseServer)
        {
            RmsCheckInCheckOutService.CheckInAll(licenseServer);
            // Stops without checking the count, since the service has just checked in every
            // license.
            CheckOutValidatorMonitor.Stop();
        }

        public void CheckOut(string licenseServer, string featureName, string version)
        {
            RmsCheckInCheckOutService.CheckOut(licenseServer, featureName, version);
            // A count of exactly 1 after check-out marks the first license, so the monitor starts
            // once and is handed the same service; further check-outs leave it running.
            if (RmsCheckInCheckOutService.GetCheckedOutCount() == 1)
            {
                CheckOutValidatorMonitor.Start(licenseServer, RmsCheckInCheckOutService);
            }
        }

        public Dictionary<string, int> ReDock(string licenseServer)
        {
            Log.Trace( "Calling LicenseModel.ReDock()." );

            return RmsUnDockReDockService.ReDock(licenseServer, DefaultUnitsRequested, DefaultLockMask);
        }

        public UndockResult UnDock(string licenseServer, string featureName, DateTime expiration)
        {
            try
            {
                Log.Info($"Attempting to undock feature '{featureName}' until {expiration.ToShortDateString()}." );
                var todayDate = DateTime.Today;
                // Days run from midnight today and are rounded up, e.g. an expiration of tomorrow
                // at 18:00 gives 1.75 and so 2 days; a date before today gives a negative count.
                var expirationDays = (int)Math.Ceiling((expiration - todayDate).TotalDays);
                var requestedDays = expirationDays;

                var returnCode = RmsUnDockReDockService.UnDock(licenseServer, featureName,
                    DefaultVersion, DefaultUnitsRequested, expirationDays, DefaultLockMask);

                var licenseExpiration = todayDate.AddDays(requestedDays);

                if(requestedDays < expirationDays)
                {
                    Log.Info($"Undocking of {featureName} was limited to {requestedDays} " +
                             $"days from the requested {expirationDays}");
                    return new UndockResult
                    {
                        FeatureName = featureName,
                        Result = UndockStatus.HasAdjustedExpiration,
                        ExpirationDate = todayDate.AddDays(requestedDays)
                    };
                }

                // A zero return code means success; the reported expiration is today plus the
                // whole days requested, not the exact time passed in.
                if(returnCode == 0)
                {
                    return new UndockResult
                    {
                        Result = UndockStatus.Successful, ExpirationDate = licenseExpiration,
                        FeatureName = featureName
                    };
                }

                // Any other code becomes an exception that the catch below turns into a Failed
                // result with no expiration, so callers read errors from UndockResult.Exception.
                throw new SentinelCoreLicensingException(returnCode);
            }
            catch (Exception e)
            {
                return new UndockResult
                {
                    Exception = e,
                    ExpirationDate = null,
                    FeatureName = featureName,
                    Result = UndockStatus.Failed
                };
            }
        }
    }
}
