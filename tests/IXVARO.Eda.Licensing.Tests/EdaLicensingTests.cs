using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Licensing;
using IXVARO.Eda.Licensing.Clients.LitLicensing;
using IXVARO.Eda.Licensing.Util.File;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Core.Managers;
using Xunit;

namespace IXVAROEdaLicensing.Tests
{
    public class EdaLicensingTests
    {
        /// <summary>
        /// The licence server is the local machine, where nothing is expected to answer. Every
        /// connect in these tests relies on that refusal.
        /// </summary>
        private static LicenseConfiguration Configuration(string serial = "TEMP-1") => new LicenseConfiguration
        {
            SoftwareLicensingServer = "127.0.0.1",
            // Any existing file does as the validation executable; this test assembly is one.
            SoftwareLicensingValidationExecutable = typeof(EdaLicensingTests).Assembly.Location,
            TemporarySerial = serial
        };

        [Fact]
        public void Connect_BothClientsAreRefused_AndTheManagerStaysUnconnected()
        {
            // Both client types are requested together, so Connect tries each one. Its exception
            // gathers every failure, each prefixed with its client's name.
            var manager = LicenseManagerFactory.CreateLicenseManager(LicensingClientTypes.Software | LicensingClientTypes.Temporary, Configuration());

            var ex = Assert.Throws<CannotConnectException>(() => manager.Connect());
            Assert.StartsWith("Cannot connect to license client(s):", ex.Message);
            Assert.Contains("Software Licensing - Unable to connect to license server", ex.Message);
            Assert.Contains("Temporary Licensing - The temporary serial could not be validated.", ex.Message);
            // The temporary client's own exception is kept on the aggregate, beside the combined
            // message.
            Assert.IsType<TemporaryLicenseException>(ex.TemporaryLicensingException);

            // Asking whether a process may run, or authorizing it, needs a connected client.
            Assert.Throws<NotConnectedException>(() => manager.HasLicense(EdaLicense.Worker));
            Assert.Throws<NotConnectedException>(() => manager.CheckOut(EdaLicense.Worker));
            // Dispose is still called on a manager that never connected and must not throw.
            manager.Dispose();
        }

        [Fact]
        public void Configuration_IsNeverValid_WithoutALicenseServer()
        {
            // A temporary serial is set, yet the combination is not valid while the server cannot
            // be reached.
            Assert.False(LicenseManagerFactory.IsValidConfiguration(LicensingClientTypes.Software | LicensingClientTypes.Temporary, Configuration()));

            // An empty serial fails before any validation is tried, with a message of its own.
            var noSerial = LicenseManagerFactory.CreateLicenseManager(LicensingClientTypes.Temporary, Configuration(serial: ""));
            var ex = Assert.Throws<CannotConnectException>(() => noSerial.Connect());
            Assert.Contains("Temporary Licensing - No temporary serial specified", ex.Message);
        }

        [Fact]
        public void SoftwareClient_MapsServerFeatures_AndFillsTheRestWithZero()
        {
            // There are two entries for the agent feature; the first one (4 total, 1 in use) is
            // the one reported. The maintenance feature is not counted as a licence and reads 0.
            // The unknown name is dropped.
            var server = new FakeManager(
                new FeatureInfo { FeatureName = "IXVARO_EDA_AGENT", TotalLicenses = 4, LicensesInUse = 1 },
                new FeatureInfo { FeatureName = "IXVARO_EDA_AGENT", TotalLicenses = 9 },
                new FeatureInfo { FeatureName = "IXVARO_MAINTENANCE", TotalLicenses = 1 },
                new FeatureInfo { FeatureName = "UNKNOWN", TotalLicenses = 1 },
                new FeatureInfo { FeatureName = "IXVARO_OCR", IsUnlimited = true });
            var client = new LitLicensingClient(Configuration(), server, new SubscriptionLicenseVerifier(), new PerpetualLicenseVerifier(new LinkerFileDateGet()));

            var licenses = client.GetLicenses().ToList();
            var worker = licenses.Single(l => l.License == EdaLicense.Worker);
            Assert.Equal(4, worker.TotalLicenses);
            Assert.Equal(1, worker.InUse);
            Assert.Equal(0, licenses.Single(l => l.License == EdaLicense.Maintenance).TotalLicenses);
            // Each licence appears exactly once, whether the server listed it twice or not at all.
            Assert.Equal(licenses.Count, licenses.Select(l => l.License).Distinct().Count());

            // The unlimited feature has no total set and still counts as licensed.
            Assert.True(client.HasLicenses(EdaLicense.OcrExpervision));
            Assert.False(client.HasLicenses(EdaLicense.Primary));
            // A licence the server lacks gives a count of 0, not an error.
            Assert.Equal(0, client.GetLicenseCount(EdaLicense.Primary));
        }

        [Fact]
        public void PerpetualInstall_WithMaintenanceOlderThanTheBuild_MayNotCheckOut()
        {
            // The build date is read from this assembly's link stamp.
            var buildDate = new LinkerFileDateGet().GetDate(typeof(EdaLicensingTests).Assembly.Location);
            // A deterministic build stores a hash, not a time, in the link stamp; any value will do here.

            var server = new FakeManager(
                new FeatureInfo { FeatureName = "IXVARO_MAINTENANCE", ExpirationDate = buildDate.AddDays(-1) },
                new FeatureInfo { FeatureName = "IXVARO_EDA_AGENT", TotalLicenses = 1 });
            var client = new LitLicensingClient(Configuration(), server, new SubscriptionLicenseVerifier(), new PerpetualLicenseVerifier(new LinkerFileDateGet()));

            Assert.False(client.IsPerpetualMaintenanceValid());
            // The refusal comes before the server is asked: nothing is recorded as checked out.
            Assert.Throws<InvalidSoftwareVersionException>(() => client.CheckOut(EdaLicense.Worker));
            Assert.Empty(server.CheckedOut);
        }

        [Fact]
        public void Subscription_NearestExpiry_SkipsFeaturesWithoutDate_AndNoFeaturesIsAnError()
        {
            var verifier = new SubscriptionLicenseVerifier();
            var soon = new DateTime(2030, 1, 1);

            // DateTime.MinValue marks a feature with no date. It is skipped, although it would
            // otherwise be the nearest.
            Assert.Equal(soon, verifier.GetNearestExpirationDate(new FakeManager(
                new FeatureInfo { FeatureName = "A", ExpirationDate = DateTime.MinValue },
                new FeatureInfo { FeatureName = "B", ExpirationDate = soon },
                new FeatureInfo { FeatureName = "C", ExpirationDate = soon.AddYears(1) })));
            // An empty feature list throws rather than returning a default date.
            Assert.Equal("No licenses installed",
                Assert.Throws<InvalidOperationException>(() => verifier.GetNearestExpirationDate(new FakeManager())).Message);
        }

        /// <summary>
        /// In-memory license manager. It always connects and reports valid, and it records
        /// checked-out names so tests can see whether anything was taken. ConnectionLost is never
        /// raised.
        /// </summary>
        private sealed class FakeManager : ILicenseManager
        {
            private readonly FeatureInfo[] features;

            public FakeManager(params FeatureInfo[] features)
            {
                this.features = features;
            }

            public List<string> CheckedOut { get; } = new List<string>();

            public event EventHandler<IXVARO.Licensing.Core.Managers.ConnectionLostEventArgs> ConnectionLost;

            public bool CanConnect() => true;

            public IEnumerable<FeatureInfo> GetAllFeatures() => features;

            /// <summary>
            /// Returns null for an unknown name, and the first entry when a name is listed twice.
            /// </summary>
            public FeatureInfo GetFeature(string featureName) => features.FirstOrDefault(f => f.FeatureName == featureName);

            public void CheckOut(string featureName) => CheckedOut.Add(featureName);

            public void CheckIn(string featureName) => CheckedOut.Remove(featureName);

            public bool AreLicensesValid() => true;

            public void Dispose()
            {
            }
        }
    }
}
