/*
 * Counts license checkouts per license type against the licensing framework's active manager. The
 * first checkout of a type checks the feature out on the server, and later ones only add a local
 * entry. The framework check-in happens when the last entry of that type is returned. Checkout and
 * check-in both run under one static lock. Checkout connects on demand, and a lost connection
 * clears IsConnected so the next checkout reconnects.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using DiscoveryPortal.Domain;
using VELMELIA.Logging;
using DiscoveryPortal.Domain.Licensing;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Core.Managers;

namespace DiscoveryPortal.Infrastructure.Licensing;

internal sealed class RunTimeLicenseManager : IDisposable, ILicensingService
{
    public const string DataWranglerFeatureName = "PRIVIDOR_DATA_WRANGLER";

    // Current license name
    public const string LicenseFeatureName = "PORTAL_CONNECT_R";
    // Old License name
    public const string LicenseFeatureName_Old = "DISCOVERY_PORTAL_E2R";

    /// <summary>
    /// Static, so every instance in the process shares this lock and their checkouts and check-ins
    /// run one at a time.
    /// </summary>
    private static readonly object checkoutLock = new();

    /// <summary>
    /// Keyed by checkout Id; how many values share a type decides when the framework checkout or
    /// check-in happens.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, LicenseCheckout> checkouts = new();
    private readonly ILicensingRepository licenseRepository;
    private bool disposedValue;

    public RunTimeLicenseManager(ILicensingRepository licenseRepository)
    {
        this.licenseRepository = licenseRepository;
    }

    public bool IsConnected { get; private set; }

    public void CheckIn(LicenseCheckout license)
    {
        lock (checkoutLock)
        {
            // An Id that is unknown or already returned only logs, so checking in twice cannot
            // release the server license early.
            if (!checkouts.TryRemove(license.Id, out _))
            {
                Log.Warning("Attempted to check in a license that is no longer checked out");
                return;
            }

            // The entry is removed first, so the count excludes it: with two Wrangler checkouts,
            // the first check-in leaves 1 and keeps the license, and the second leaves 0 and
            // releases it.
            if (GetCheckedOutCount(license.Type) == 0)
            {
                var featureName = GetFeatureName(license.Type);
                LicensingFramework.ActiveLicenseManager.CheckIn(featureName);
                Log.Info($"Released license checkout, type: {license.Type} id: {license.Id}");
            }
        }
    }

    public LicenseCheckout? Checkout(LicenseType license)
    {
        lock (checkoutLock)
        {
            // Reconnects here after ConnectionLost has cleared the flag.
            if (!IsConnected)
                Connect();

            var checkout = new LicenseCheckout
            {
                Type = license
            };

            // Counted before this checkout is added, so only the first of its type reaches the
            // server; if that call throws, nothing is recorded.
            if (GetCheckedOutCount(license) == 0)
            {
                var featureName = GetFeatureName(license);
                LicensingFramework.ActiveLicenseManager.CheckOut(featureName);
            }

            checkouts.TryAdd(checkout.Id, checkout);

            return checkout;
        }
    }


    public void Connect()
    {
        LicensingFramework.ConnectToServer(licenseRepository.GetConfiguration().LicenseServer);
        LicensingFramework.ActiveLicenseManager.ConnectionLost += ActiveLicenseManager_ConnectionLost;
        IsConnected = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public bool HasLicensesForFeature(LicenseType license)
    {
        var featureName = GetFeatureName(license);
        var feature = LicensingFramework.ActiveLicenseManager.GetFeature(featureName);
        // True when the server reports a nonzero licence total for the feature's name.
        return feature.TotalLicences > 0;
    }

    private void ActiveLicenseManager_ConnectionLost(object? sender, ConnectionLostEventArgs e)
    {
        // Only clears the flag; the next Checkout reconnects.
        IsConnected = false;
        Log.Warning($"License server connection lost, error: {e.Exception.ToLogMessage()}");
    }

    private void Dispose(bool disposing)
    {
        if (disposedValue)
            return;

        // Already recorded checkouts are not checked in here.
        IsConnected = false;

        // Unsubscribes only on an explicit Dispose and when a manager exists.
        if (disposing &&
            LicensingFramework.ActiveLicenseManager != null)
            LicensingFramework.ActiveLicenseManager.ConnectionLost -= ActiveLicenseManager_ConnectionLost;

        disposedValue = true;
    }

    private int GetCheckedOutCount(LicenseType license)
    {
        // Scans every recorded checkout; callers hold checkoutLock.
        return checkouts.Values.Count(l => l.Type == license);
    }

    private string? GetFeature()
    {
        var feature = LicensingFramework.ActiveLicenseManager.GetFeature(LicenseFeatureName);
        // Uses the current feature's name if the framework knows it, else the old one's name, else
        // null.
        return feature is not null ? feature.FeatureName : LicensingFramework.ActiveLicenseManager.GetFeature(LicenseFeatureName_Old)?.FeatureName;
    }
    /// <summary>
    /// The IXVARO/Relativity(One) job types all share the portal feature; only Wrangler has its own
    /// name.
    /// </summary>
    private string? GetFeatureName(LicenseType license)
    {
        string featureName = null;

        switch (license)
        {
            case LicenseType.IxvaroToRelativity:
                featureName = GetFeature();
                break;
            case LicenseType.RelativityToIxvaro:
                featureName = GetFeature();
                break;
            case LicenseType.IxvaroToRelativityOne:
                featureName = GetFeature();
                break;
            case LicenseType.RelativityOneToIxvaro:
                featureName = GetFeature();
                break;
            case LicenseType.Wrangler:
                featureName = DataWranglerFeatureName;
                break;
            default:
                // License types not listed above are rejected.
                throw new ArgumentOutOfRangeException(nameof(license));
        }

        return featureName;
    }
}
