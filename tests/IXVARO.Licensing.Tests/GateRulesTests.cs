using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Core.Features;
using IXVARO.Licensing.Core.Managers;
using IXVARO.Licensing.Models;
using IXVARO.Licensing.Sentinel.Rms;
using IXVARO.Licensing.Sentinel.Rms.Activations;
using IXVARO.Licensing.Sentinel.Rms.Licenses;
using IXVARO.Licensing.Services.Feature;
using Xunit;

namespace IXVAROLicensing.Tests
{
    /// <summary>
    /// Rules that take no licence: splitting license codes, the revalidation interval, undock day
    /// counting, handle bookkeeping and feature counts.
    /// </summary>
    public class GateRulesTests
    {
        [Fact]
        public void LicenseCodes_AreSplitOnStar_AndTrimmed()
        {
            // Each code keeps its leading star; trailing spaces and line breaks are trimmed.
            var codes = new LicenseCodeLocator().GetLicenseCodes("*AAA\r\n*BBB \r\n").ToList();

            Assert.Equal(new[] { "*AAA", "*BBB" }, codes);
            // Empty input yields no codes.
            Assert.Empty(new LicenseCodeLocator().GetLicenseCodes(""));
        }

        [Fact]
        public void ValidationInterval_Is80PercentOfShortestLifetime_Or15sWithoutFeatures()
        {
            var features = new FakeFeatures(
                new FeatureInfo { LifetimeMinutes = TimeSpan.FromMinutes(10) },
                new FeatureInfo { LifetimeMinutes = TimeSpan.FromMinutes(30) });

            // 80% of the shortest lifetime, 10 minutes, is 8 minutes; the 30-minute feature plays
            // no part.
            Assert.Equal(TimeSpan.FromMinutes(8), new CheckOutValidatorInterval(features).GetValidationInterval());
            // With no features the interval falls back to 15 seconds.
            Assert.Equal(TimeSpan.FromSeconds(15), new CheckOutValidatorInterval(new FakeFeatures()).GetValidationInterval());
        }

        [Fact]
        public void Undock_RoundsPartDaysUp_AndAFailedStatusIsReturnedAsFailed()
        {
            var service = new FakeUndock { Status = 0 };
            // UnDock needs only the service passed third; the other two are null.
            var model = new LicenseModel(null, null, service);

            // 2.25 days rounds up to 3 whole days, and the reported expiry is today plus those 3
            // days.
            var ok = model.UnDock("srv", "IXVARO_EDIT", DateTime.Today.AddDays(2.25));
            Assert.Equal(UndockStatus.Successful, ok.Result);
            Assert.Equal(3, service.Days);
            Assert.Equal(DateTime.Today.AddDays(3), ok.ExpirationDate);

            // A nonzero status is returned as a Failed result carrying the status as its error
            // code, not thrown.
            service.Status = 210076;
            var failed = model.UnDock("srv", "IXVARO_EDIT", DateTime.Today.AddDays(1));
            Assert.Equal(UndockStatus.Failed, failed.Result);
            Assert.Equal(210076, ((IXVARO.Licensing.SentinelCoreLicensingException)failed.Exception).ErrorCode);
        }

        [Fact]
        public void HandleManager_KeepsEachHandleOnce_AndCountsUnlimitedFeaturesAsCapped()
        {
            var handles = new LicenseHandleManager();
            var first = Guid.NewGuid();
            handles.Add("F", first);
            // Adding the same handle twice keeps one entry.
            handles.Add("F", first);
            handles.Add("F", Guid.NewGuid());
            Assert.Equal(2, handles.GetHandles().Count());
            // GetFirst gives the first handle added for a feature and Guid.Empty for a feature
            // with none.
            Assert.Equal(first, handles.GetFirst("F"));
            handles.Remove("F", first);
            Assert.False(handles.Contains("F", first));
            Assert.Equal(Guid.Empty, handles.GetFirst("G"));

            // An unlimited feature reports UnlimitedLicenseValue as both total and free, whatever
            // TotalLicenses and LicensesInUse hold.
            var unlimited = new FeatureInfo { IsUnlimited = true, TotalLicenses = long.MaxValue, LicensesInUse = 3 };
            Assert.Equal((int)FeatureInfo.UnlimitedLicenseValue, unlimited.TotalLicences);
            Assert.Equal(FeatureInfo.UnlimitedLicenseValue, unlimited.FreeLicenses);
            // Free is total minus in use: 5 - 3 = 2.
            Assert.Equal(2, new FeatureInfo { TotalLicenses = 5, LicensesInUse = 3 }.FreeLicenses);
        }

        private sealed class FakeFeatures : IFeatureList
        {
            private readonly FeatureInfo[] features;

            public FakeFeatures(params FeatureInfo[] features)
            {
                this.features = features;
            }

            public IEnumerable<FeatureInfo> GetAllFeatures() => features;

            public FeatureInfo GetFeature(string featureName) => null;

            public FeatureInfo GetFeature(string featureName, string featureVersion) => null;
        }

        private sealed class FakeUndock : IRmsUnDockReDockService
        {
            public int Status;
            public int Days;

            public int UnDock(string licenseServer, string featureName, string featureVersion, int unitsRequired, int expirationDays, int lockMask)
            {
                Days = expirationDays;
                return Status;
            }

            public Dictionary<string, int> ReDock(string licenseServer, int unitsRequired, int lockMask) => new Dictionary<string, int>();
        }
    }
}
