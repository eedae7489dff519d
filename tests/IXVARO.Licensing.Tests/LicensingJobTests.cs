using System;
using System.IO;
using System.Linq;
using IXVARO.Licensing;
using IXVARO.Licensing.Bootstrap;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Core.Managers;
using IXVARO.Licensing.Models;
using IXVARO.Licensing.Sentinel.Rms;
using IXVARO.Licensing.Services.Deactivation;
using TinyIoC;
using Xunit;

namespace IXVAROLicensing.Tests
{
    /// <summary>
    /// The licensing jobs, joined as the framework's container joins them, run up to the licence
    /// server, which (a stand-in here) refuses every request.
    /// </summary>
    public class LicensingJobTests
    {
        /// <summary>
        /// Each test builds its own container so no resolved model is shared between tests.
        /// </summary>
        private static TinyIoCContainer NewContainer()
        {
            var container = new TinyIoCContainer();
            TinyIocBootstrapper.Setup(container);
            return container;
        }

        [Fact]
        public void ConnectAndManager_TheServerRefuses_NoFeatureNoCheckOut()
        {
            // The check returns false instead of throwing when the server refuses.
            Assert.False(LicensingFramework.CanConnectToServer("127.0.0.1"));

            // Connecting does not throw; the refusal surfaces on the manager's first call.
            LicensingFramework.ConnectToServer("127.0.0.1");
            var manager = LicensingFramework.ActiveLicenseManager;

            // A single feature lookup gives null, while listing all features throws with the
            // server's code.
            Assert.Null(manager.GetFeature("PORTAL_CONNECT_R"));
            var listing = Assert.Throws<SentinelCoreLicensingException>(() => manager.GetAllFeatures().ToList());
            Assert.Equal(210005, listing.ErrorCode);
            Assert.Contains("no license server is running", listing.Message);

            // The refusal at check-out reads as no licences left, and checking in a feature never
            // checked out throws.
            var checkOut = Assert.Throws<LicenseCheckOutException>(() => manager.CheckOut("PORTAL_CONNECT_R"));
            Assert.Equal("No more 'PORTAL_CONNECT_R' licenses are available.", checkOut.Message);
            var checkIn = Assert.Throws<NoLicensesCheckedOutException>(() => manager.CheckIn("PORTAL_CONNECT_R"));
            Assert.Equal("Feature: PORTAL_CONNECT_R", checkIn.Message);
            // Nothing is held, so there is nothing to find invalid.
            Assert.True(manager.AreLicensesValid());
            manager.Dispose();
        }

        [Fact]
        public void EmptyServerName_IsRejectedBeforeAnyServerCall()
        {
            // An empty name counts as null.
            Assert.Throws<ArgumentNullException>(() => LicensingFramework.CanConnectToServer(""));
        }

        [Fact]
        public void UndockAndRedock_AreRefused()
        {
            var container = NewContainer();
            var model = container.Resolve<ILicenseModelFactory>().Create(new NoCallback());

            // A failed undock comes back in the result with no expiry date; ReDock throws instead.
            var undock = model.UnDock("127.0.0.1", "IXVARO_EDIT", DateTime.Today.AddDays(3));
            Assert.Equal(UndockStatus.Failed, undock.Result);
            Assert.Null(undock.ExpirationDate);
            Assert.IsType<SentinelCoreLicensingException>(undock.Exception);
            Assert.Equal(210005, ((SentinelCoreLicensingException)undock.Exception).ErrorCode);

            Assert.Throws<SentinelCoreLicensingException>(() => model.ReDock("127.0.0.1"));
        }

        [Fact]
        public void FeatureListAndClientUsage_AreRefused()
        {
            var container = NewContainer();

            Assert.Throws<SentinelCoreLicensingException>(() => container.Resolve<IFeatureListModel>().GetAllFeatures().ToList());
            // The single lookup gives null even though the full listing throws.
            Assert.Null(container.Resolve<IFeatureListModel>().GetFeature("IXVARO_EDIT", "1.0"));
            Assert.Throws<SentinelCoreLicensingException>(() => container.Resolve<IClientInfoModel>().GetAllClientInfo("127.0.0.1").ToList());
        }

        [Fact]
        public void OnlineActivation_ReachesNoActivationServer_AndReportsTheKey()
        {
            var model = NewContainer().Resolve<IOnlineActivationModel>();

            // The key is echoed in brackets; a null key throws before any server call.
            var ex = Assert.Throws<InvalidProductKeyException>(() => model.Activate("127.0.0.1", "KEY-1"));
            Assert.Equal("Invalid product key specified [KEY-1]", ex.Message);
            Assert.Throws<ArgumentNullException>(() => model.Activate("127.0.0.1", null));
        }

        [Fact]
        public void OnlineDeactivation_IsRefusedWhileFeaturesCantBeListed()
        {
            var model = NewContainer().Resolve<IOnlineDeactivationModel>();

            // Deactivation lists the features first, so the listing refusal stops it.
            Assert.Throws<SentinelCoreLicensingException>(() => model.DeactivateLicenseKey("127.0.0.1", "KEY-1", new[] { "AID-1" }));
        }

        [Fact]
        public void FileActivation_InstallIsRefused_AndAFileWithoutCodesIsRejected()
        {
            var model = NewContainer().Resolve<IManualActivationModel>();
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "*1ABCDEFGH\r\n");
                // The server's refusal is wrapped, with the server exception kept as the inner
                // one.
                var refused = Assert.Throws<InvalidLicenseCodeException>(() => model.ActivateFile("127.0.0.1", path));
                Assert.Equal("Invalid license code.", refused.Message);
                Assert.Equal(210005, Assert.IsType<SentinelCoreLicensingException>(refused.InnerException).ErrorCode);

                File.WriteAllText(path, "");
                // A file with no codes is rejected before any server call.
                var empty = Assert.Throws<InvalidLicenseCodeException>(() => model.ActivateFile("127.0.0.1", path));
                Assert.Equal("No valid license codes were found.", empty.InnerException.Message);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void LockCode_IsRefused()
        {
            var model = NewContainer().Resolve<ILockCodeGeneratorModel>();

            Assert.Throws<SentinelCoreLicensingException>(() => model.Generate(LockCodeSelector.Default));
        }

        [Fact]
        public void DecodeLicenseString_TheParserRefuses_AndNothingIsDecoded()
        {
            var decoder = NewContainer().Resolve<ILicenseStringInformationRetriever>();

            // The parser gives null instead of throwing, and blank strings yield no entries.
            Assert.Null(new RmsDecode().ParseLicenseString("*1ABCDEFGH ##AID=abc"));
            Assert.Empty(decoder.RetrieveLicenseStringInformation(new[] { " ", "" }));
        }

        [Fact]
        public void SetPersistence_TheRefusalForMissingAdministratorRightsIsIgnored()
        {
            // This must not throw: the refusal is ignored.
            RmsPersistence.SetPersistence();
        }

        /// <summary>
        /// The model factory needs a callback; no test here loses its connection.
        /// </summary>
        private sealed class NoCallback : IXVARO.Licensing.Services.Feature.IConnectionLostCallback
        {
            public void OnConnectionLost()
            {
            }
        }
    }
}
