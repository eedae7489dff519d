/*
 * Adapts an ILicenseManager to the EDA license API by translating each EdaLicense to a feature
 * name through a fixed map, then calling the manager by that name. Create connects
 * LicensingFramework to the configured server and wires the client to the framework's active
 * manager and two verifiers. Connect then validates the configuration and, unless a maintenance
 * feature marks the license as perpetual, stores the nearest subscription expiration. CheckOut
 * first runs an authorization that happens at most once per local day and is guarded by a lock.
 * Connection-lost events from the manager are re-raised with this library's event args through a
 * WeakEventHandler wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Licensing.Util.File;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Core.Features;
using IXVARO.Licensing.Core.Managers;

// ReSharper disable InconsistentNaming

namespace IXVARO.Eda.Licensing.Clients.LitLicensing
{
    internal class LitLicensingClient : ILitLicensingClient
    {
        internal LitLicensingClient(LicenseConfiguration licenseConfiguration,
        ILicenseManager licenseManager,
        ISubscriptionLicenseVerifier subscriptionLicenseVerifier,
        IPerpetualLicenseVerifier perpetualLicenseVerifier)
        {
            LicenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            // Connection-lost notifications from the manager reach LicenseManagerOnConnectionLost
            // through this wrapper, which then re-raises them as LicenseConnectionLost.
            LicenseManager.ConnectionLost += new WeakEventHandler<IXVARO.Licensing.Core.Managers.ConnectionLostEventArgs>(LicenseManagerOnConnectionLost).Handler;
            SubscriptionLicenseVerifier = subscriptionLicenseVerifier ?? throw new ArgumentNullException(nameof(subscriptionLicenseVerifier));
            PerpetualLicenseVerifier = perpetualLicenseVerifier ?? throw new ArgumentNullException(nameof(perpetualLicenseVerifier));
            // The configuration is stored without a null check; Connect and EnsureAuthorization
            // read its properties later.
            LicenseConfiguration = licenseConfiguration;
        }

        /// <summary>
        /// Raised with a ConnectionLostEventArgs that wraps the manager's own args; with no
        /// subscribers the ?.Invoke in OnLicenseConnectionLost does nothing.
        /// </summary>
        public event EventHandler<ConnectionLostEventArgs> LicenseConnectionLost;

        // we need a lock object just for checking the lastAuthorizationDate to ensure it's only checked once every day
        private readonly object AuthorizationLock = new object();
        /// <summary>
        /// The same string as PerpetualLicenseVerifier's FeatureName; IsReadableFeature uses it to
        /// keep this feature out of the first pass of GetLicenses.
        /// </summary>
        internal const string MaintenanceFeatureName = "IXVARO_MAINTENANCE";
        internal const string SubscriptionFeatureName = "IXVARO_MAINTENANCE";
        /// <summary>
        /// Holds one entry for every EdaLicense member (32 in all), each with a distinct feature
        /// name. Distinctness matters because FeatureLicenseMap inverts this map with ToDictionary,
        /// which throws on a repeated value during type initialization. Names are matched
        /// case-sensitively, so "PriviDor_Clarity" must match exactly.
        /// </summary>
        private static readonly IDictionary<EdaLicense, string> FeatureNameMap = new Dictionary<EdaLicense, string>
        {
            {EdaLicense.IxvaroEdit, "IXVARO_EDIT"},
            {EdaLicense.IxvaroScan, "IXVARO_SCAN"},
            {EdaLicense.IxvaroPrint, "IXVARO_PRINT"},
            {EdaLicense.IxvaroEndorse, "IXVARO_ENDORSE"},
            {EdaLicense.OcrExpervision, "IXVARO_OCR" },
            {EdaLicense.IxvaroAdmin, "IXVARO_ADMIN"},
            {EdaLicense.IxvaroOcr2, "IXVARO_OCR2"},
            {EdaLicense.IxvaroCdpub, "IXVARO_CDPUB"},
            {EdaLicense.IxvaroTsi, "IXVARO_TSI"},
            {EdaLicense.IxvaroEdloader, "IXVARO_EDLOADER"},
            {EdaLicense.IxvaroEprint, "IXVARO_EPRINT"},
            {EdaLicense.IxvaroTiff, "IXVARO_TIFF"},
            {EdaLicense.IxvaroFulltext, "IXVARO_FULLTEXT"},
            {EdaLicense.OcrAbbyy, "IXVARO_OCR_ABBYY"},
            {EdaLicense.Primary, "IXVARO_EDA_USER" },
            {EdaLicense.Worker, "IXVARO_EDA_AGENT" },
            {EdaLicense.Web, "IXVARO_EDA_WEB_USER"},
            {EdaLicense.NearDup, "IXVARO_ANALYTICS"},
            {EdaLicense.AlCoder, "IXVARO_ALCODER" },
            {EdaLicense.Maintenance, MaintenanceFeatureName },
            {EdaLicense.IxvaroEnterprise, "IXVARO_ELA"},
            {EdaLicense.WebReview, "IQ_WEB_REVIEW" },
            {EdaLicense.IxvaroImportAgent, "IXVARO_AGENT_LOADER"},
            {EdaLicense.PriviDorCollect, "PRIVIDOR_COLLECT" },
            {EdaLicense.PriviDorDataWrangler, "PRIVIDOR_DATA_WRANGLER"},
            {EdaLicense.PriviDorClarity, "PriviDor_Clarity" },
            {EdaLicense.IxvaroImagingAgent, "IXVARO_AGENT_NEARNATIVE" },
            {EdaLicense.DiscoveryPortalConnectorRelativity, "PORTAL_CONNECT_R"},
            {EdaLicense.DalveVanSite, "C9_REVIEW_SITE" },
            {EdaLicense.DalveVanTaskWorkerImaging, "C9_REVIEW_TW_IMAGING" },
            {EdaLicense.DalveVanTaskWorkerProduction, "C9_REVIEW_TW_PRODUCTION" },
            {EdaLicense.DalveVanBulkRedaction, "C9_REVIEW_BULKREDACTION" },
        };

        /// <summary>
        /// Set only by Connect, and only for non-perpetual licenses, so it stays null before
        /// Connect and for perpetual ones.
        /// </summary>
        public DateTime? ExpirationDate { get; private set; }

        public LicensingClientTypes LicensingClientType => LicensingClientTypes.Software;

        /// <summary>
        /// Unlike CheckOut, this skips EnsureAuthorization. An unmapped license throws
        /// ArgumentOutOfRangeException from GetFeatureName.
        /// </summary>
        public void CheckIn(EdaLicense license)
        {
            var featureName = GetFeatureName(license);
            this.LicenseManager.CheckIn(featureName);
        }

        public void CheckOut(EdaLicense license)
        {
            // Authorization runs before the check-out. A failed perpetual check throws
            // InvalidSoftwareVersionException, and nothing is checked out.
            EnsureAuthorization();
            var featureName = GetFeatureName(license);
            this.LicenseManager.CheckOut(featureName);
        }

        public long GetLicenseCount(EdaLicense license)
        {
            // A missing feature yields 0; an unlimited feature yields whatever TotalLicenses
            // holds.
            return GetFeature(license)?.TotalLicenses ?? 0;
        }

        public bool HasLicenses(EdaLicense license)
        {
            var feature = GetFeature(license);
            // An unlimited feature counts as licensed even when TotalLicenses is 0.
            return feature != null && (feature.IsUnlimited || feature.TotalLicenses > 0);
        }

        public bool IsUnlimited(EdaLicense license)
        {
            var feature = GetFeature(license);
            // Unlike HasLicenses, there is no null check here, so if the manager returns no
            // feature this access throws NullReferenceException.
            return feature.IsUnlimited;
        }

        public bool AreCheckoutsValid()
        {
            return LicenseManager.AreLicensesValid();
        }

        public void Connect()
        {
            // Validation runs first and can throw NotConfiguredException or CannotConnectException
            // before either verifier is called.
            ValidateLicenseConfiguration(LicenseConfiguration);
            try
            {
                // When the maintenance feature exists, the license is perpetual and ExpirationDate
                // is left unchanged.
                if (!PerpetualLicenseVerifier.IsPerpetual(LicenseManager))
                {
                    ExpirationDate = SubscriptionLicenseVerifier.GetNearestExpirationDate(LicenseManager);
                }
            }
            catch (InvalidOperationException ex)
            {
                // For example, the "No licenses installed" error from SubscriptionLicenseVerifier
                // surfaces here as CannotConnectException. The message is kept but the inner
                // exception is not.
                throw new CannotConnectException(ex.Message);
            }
        }

        private static string GetFeatureName(EdaLicense licenseCode)
        {
            // An unmapped value such as (EdaLicense)0 or (EdaLicense)3 throws here.
            if (!FeatureNameMap.TryGetValue(licenseCode, out var featureName))
            {
                throw new ArgumentOutOfRangeException(nameof(licenseCode));
            }

            return featureName;
        }

        /// <summary>
        /// Static field initializers run in textual order, so FeatureNameMap, declared above, is
        /// already built when this runs. Moving this line above it would make the inversion fail.
        /// </summary>
        private static readonly IDictionary<string, EdaLicense> FeatureLicenseMap = FeatureNameMap.ToDictionary(f => f.Value, f => f.Key);
        /// <summary>
        /// A lazy iterator: the manager is queried only when enumeration starts, and again on each
        /// new enumeration. It yields the manager's mapped features first, in the manager's order
        /// with the first occurrence winning, then every remaining mapped license with zero counts.
        /// For example, if the manager reports only IXVARO_EDIT with 5 total and 2 in use, the
        /// result is IxvaroEdit 5/2 followed by the other 31 licenses at 0/0.
        /// </summary>
        public IEnumerable<LicenseInfo> GetLicenses()
        {
            var yieldedItems = new List<EdaLicense>();
            var features = LicenseManager.GetAllFeatures();
            foreach (var feature in features)
            {
                // Maintenance is filtered out here, so it never enters yieldedItems and always
                // appears in the tail with zero counts.
                if (!IsReadableFeature(feature.FeatureName))
                {
                    continue;
                }

                var license = GetEdaLicense(feature.FeatureName);
                // Feature names the map doesn't know come back as 0, which is no EdaLicense
                // member, and are skipped.
                if (license == default(EdaLicense))
                {
                    continue;
                }

                if (!yieldedItems.Contains(license))
                {
                    yield return new LicenseInfo
                    {
                        License = license,
                        TotalLicenses = feature.TotalLicenses,
                        InUse = feature.LicensesInUse
                    };

                    yieldedItems.Add(license);
                }
            }

            // Except is deferred, so it reads yieldedItems only after the first loop has finished
            // filling it.
            var uncheckedItems = FeatureNameMap.Keys.Except(yieldedItems);
            foreach (var license in uncheckedItems)
            {
                yield return new LicenseInfo
                {
                    License = license,
                    TotalLicenses = 0,
                    InUse = 0
                };
            }
        }

        private static bool IsReadableFeature(string featureName)
        {
            return !MaintenanceFeatureName.Equals(featureName);
        }

        private static void ValidateLicenseConfiguration(LicenseConfiguration licenseConfiguration)
        {
            // The checks run in order: server name, then the executable, then reachability, and
            // the first failure throws. File.Exists returns false for a null or empty path, so
            // such a path gives CannotConnectException.
            if (string.IsNullOrWhiteSpace(licenseConfiguration.SoftwareLicensingServer))
            {
                throw new NotConfiguredException("No license server specified");
            }
            if (!System.IO.File.Exists(licenseConfiguration.SoftwareLicensingValidationExecutable))
            {
                throw new CannotConnectException("Unable to locate licensing validation executable [" + licenseConfiguration.SoftwareLicensingValidationExecutable + "].");
            }
            if (!LicensingFramework.CanConnectToServer(licenseConfiguration.SoftwareLicensingServer))
            {
                throw new CannotConnectException("Unable to connect to license server");
            }
        }
        /// <summary>
        /// Null until the first successful authorization; read and written only under
        /// AuthorizationLock.
        /// </summary>
        private DateTime? lastAuthorizationDate;
        private void EnsureAuthorization()
        {
            // we don't really need a fully accurate date/time stamp, since we're just comparing against dates, so the
            // local date is suitable.
            var today = DateTime.Today;
            lock (AuthorizationLock)
            {
                // Both values are midnight-based, so the first CheckOut after midnight runs the
                // check again.
                if (lastAuthorizationDate.HasValue && today.Equals(lastAuthorizationDate.Value))
                {
                    // already validated today. skip.
                    return;
                }

                // Non-perpetual licenses pass without a check but still record today's date.
                if (PerpetualLicenseVerifier.IsPerpetual(LicenseManager))
                {
                    // we're only validating the perpetual license. subscriptions will have the date check as part of the license check-out
                    if (!PerpetualLicenseVerifier.IsValid(LicenseManager, LicenseConfiguration))
                    {
                        // The throw comes before lastAuthorizationDate is set, so the next
                        // CheckOut retries the check.
                        throw new InvalidSoftwareVersionException();
                    }
                }
                lastAuthorizationDate = today;
            }
        }

        private EdaLicense GetEdaLicense(string featureName)
        {
            // Unknown names return default(EdaLicense), which is 0 and not a member of the enum.
            return FeatureLicenseMap.ContainsKey(featureName) ? FeatureLicenseMap[featureName] : default(EdaLicense);
        }

        private FeatureInfo GetFeature(EdaLicense licenseCode)
        {
            var featureName = GetFeatureName(licenseCode);
            // An unmapped license throws; the manager's result can be null, which callers above
            // handle in different ways.
            return LicenseManager.GetFeature(featureName);
        }

        public LicenseConfiguration GetLicensingConfiguration()
        {
            return LicenseConfiguration;
        }

        private readonly LicenseConfiguration LicenseConfiguration;
        private readonly ILicenseManager LicenseManager;
        private readonly IPerpetualLicenseVerifier PerpetualLicenseVerifier;
        private readonly ISubscriptionLicenseVerifier SubscriptionLicenseVerifier;

        /// <summary>
        /// Checks the configuration passed in, not the stored one, and turns any exception,
        /// including one caused by a null argument, into false.
        /// </summary>
        public bool IsValidConfiguration(LicenseConfiguration licenseConfiguration)
        {
            try
            {
                ValidateLicenseConfiguration(licenseConfiguration);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // The client disposes the manager it was given, so that manager must not be used after
            // Dispose.
            LicenseManager?.Dispose();
        }

        public bool IsPerpetualMaintenanceValid()
        {
            // Unlike EnsureAuthorization, this calls IsValid directly, with no daily caching. It
            // returns false for a subscription license, because IsValid requires the license to be
            // perpetual.
            return PerpetualLicenseVerifier.IsValid(LicenseManager, LicenseConfiguration);
        }

        public static ILitLicensingClient Create(LicenseConfiguration configuration)
        {
            // Create does not validate the configuration; the caller still needs to call Connect
            // before relying on ExpirationDate.
            LicensingFramework.ConnectToServer(configuration.SoftwareLicensingServer);
            var licenseManager = LicensingFramework.ActiveLicenseManager;

            return new LitLicensingClient(
                configuration,
                licenseManager,
                new SubscriptionLicenseVerifier(),
                new PerpetualLicenseVerifier(new LinkerFileDateGet())
                );
        }

        /// <summary>
        /// Virtual so that a subclass can intercept the event; it wraps the manager's args in this
        /// library's type.
        /// </summary>
        protected virtual void OnLicenseConnectionLost(IXVARO.Licensing.Core.Managers.ConnectionLostEventArgs e)
        {
            LicenseConnectionLost?.Invoke(this, new ConnectionLostEventArgs(e));
        }

        private void LicenseManagerOnConnectionLost(object sender, IXVARO.Licensing.Core.Managers.ConnectionLostEventArgs connectionLostEventArgs)
        {
            OnLicenseConnectionLost(connectionLostEventArgs);
        }

    }
}
