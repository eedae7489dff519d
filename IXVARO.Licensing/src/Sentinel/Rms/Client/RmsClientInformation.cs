/*
 * Builds per-client license usage reports for a license server from a cached feature list plus
 * per-feature client queries to the RMS core. Each public query first reloads the feature list
 * through the lister if it is over ten seconds old or ResetLastUpdate has cleared the timestamp;
 * otherwise it reuses the cached list. GetAllClientInfo lists clients of in-use or undocked
 * features, HasOneOrMoreClients reads only the cached counts, and HasOneOrMoreUndockFeature looks
 * for a commuted client on this machine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELMELIA.Logging;
using IXVARO.Licensing.Core;
using IXVARO.Licensing.Models;
using IXVARO.Licensing.Sentinel.DataObjects.Info;
using IXVARO.Licensing.Sentinel.Rms.Feature;

namespace IXVARO.Licensing.Sentinel.Rms.Client;
#pragma warning disable CA1416 // Validate platform compatibility

internal class RmsClientInformation : IRmsClientInformation, IClientInfoModel
{
    private List<ClientInfo> allClientInfo = new();
    private readonly IRmsFeatureLister FeatureLister;

    /// <summary>
    /// Null until the first reload, which any query triggers because lastUpdate starts null.
    /// </summary>
    private IEnumerable<FeatureInfo> featureInfos;

    private readonly IRmsCore RmsCore;
    private DateTime? lastUpdate;

    public RmsClientInformation(IRmsCore rmsCore, IRmsFeatureLister featureLister)
    {
        RmsCore = rmsCore;
        FeatureLister = featureLister;
    }

    public IEnumerable<ClientInfo> GetAllClientInfo(string licenseServer)
    {
        Log.Trace("Calling RmsClientInfo.GetAllClientInfo().");
        DateTime now = DateTime.Now;
        // Ten-second cache: if the list was loaded at time t, a call at t+10 s reuses it and a
        // call at t+11 s reloads it.
        if (!lastUpdate.HasValue || now > lastUpdate.Value.AddSeconds(10.0))
        {
            Log.Trace("RmsClientInfo.GetAllClientInfo() calling LoadFeatureInfo().");
            // The lister's server is updated only when a reload happens here; the other queries
            // reload with whatever server the lister last held.
            FeatureLister.LicenseServer = licenseServer;
            LoadFeatureInfo();
        }

        // The server's own host name is used below to skip one entry per feature.
        RmsCore.GetServerInfo(licenseServer, out var si);
        Log.Trace("RmsClientInfo.GetAllClientInfo clearing AllClientInfo");
        allClientInfo = new List<ClientInfo>();
        foreach (var featureInfo in featureInfos.Where((FeatureInfo l) => l.LicensesUnDock > 0 || l.LicensesInUse > 0))
        {
            if (featureInfo.FeatureName != null)
            {
                Log.Trace("RmsClientInfo.LoadClientInfo calling RmsCore.GetAllClientInfos().");
                RmsCore.GetAllClientInfos(licenseServer, featureInfo.FeatureName, "", out var allClientInfos);
                var source = new List<RmsClientInfo>();
                var hasFoundActiveClient = false;

                foreach (var client in allClientInfos)
                {
                    // Only the first entry from the server's host is skipped; later entries from
                    // that host still go through the other filters.
                    if (!hasFoundActiveClient && client.HostName == si.HostName)
                    {
                        hasFoundActiveClient = true;
                        continue;
                    }

                    // Features with undocked licenses list only commuted clients.
                    if (featureInfo.LicensesUnDock > 0 && !client.IsCommuted)
                        continue;

                    // A repeated host and user pair is dropped, so each feature lists each pair
                    // once.
                    if (source.Any((RmsClientInfo c) => c.HostName == client.HostName && c.UserName == client.UserName))
                        continue;

                    source.Add(client);
                    // Uses the feature's expiration date, whereas HasOneOrMoreUndockFeature uses
                    // the client's end time.
                    var item = GetClientInfo(client, featureInfo.FeatureName, featureInfo.ExpirationDate);
                    Log.Trace($"RmsClientInfo.GetAllClientInfos() added client {client} and feature {featureInfo.FeatureName} to AllClientInfo.");
                    allClientInfo.Add(item);
                }
            }
        }

        Log.Trace($"RmsClientInfo.GetAllClientInfo returned _allClientInfo with count {allClientInfo.Count}");
        if (allClientInfo.Count > 0)
        {
            return allClientInfo.AsEnumerable();
        }

        return Enumerable.Empty<ClientInfo>();
    }

    public bool HasOneOrMoreClients()
    {
        Log.Trace("Calling RmsClientInfo.HasOneOrMoreClients().");
        var now = DateTime.Now;
        if (!lastUpdate.HasValue || now > lastUpdate.Value.AddSeconds(10.0))
        {
            Log.Trace("RmsClientInfo.HasOneOrMoreClients Calling LoadFeatureInfo().");
            LoadFeatureInfo();
        }

        // Only the cached counts are checked, so this can return true while GetAllClientInfo
        // filters every client out.
        var flag = featureInfos.Any((FeatureInfo l) => l.LicensesUnDock > 0 || l.LicensesInUse > 0);
        Log.Trace($"RmsClientInfo.HasOneOrMoreClients returned {flag}.");
        return flag;
    }

    public bool HasOneOrMoreUndockFeature(string licenseServer)
    {
        var list = new List<ClientInfo>();
        Log.Trace("Calling RmsClientInfo.HasOneOrMoreUndockFeatures().");
        // Matched below with ordinal, case-sensitive equality against the host names RMS reports.
        string hostName = System.Net.Dns.GetHostName();
        if (!lastUpdate.HasValue || DateTime.Now > lastUpdate.Value.AddSeconds(10.0))
        {
            Log.Trace("RmsClientInfo.HasOneOrMoreUndockFeatures() Calling LoadFeatureInfo().");
            LoadFeatureInfo();
        }

        if (featureInfos.Any((FeatureInfo ud) => ud.LicensesUnDock > 0))
        {
            // No host skipping or duplicate filtering is done here: every commuted client of each
            // undocked feature is collected.
            foreach (var featureInfo in featureInfos.Where((FeatureInfo ud) => ud.LicensesUnDock > 0))
            {
                if (featureInfo.FeatureName != null)
                {
                    Log.Trace("RmsClientInfo.HasOneOrMoreUndockFeatures() Calling RmsCore.getAllClientInfos().");
                    RmsCore.GetAllClientInfos(licenseServer, featureInfo.FeatureName, "", out var allClientInfos);
                    list.AddRange(allClientInfos.Where((RmsClientInfo c) => c.IsCommuted).Select((RmsClientInfo client) => GetClientInfo(client, featureInfo.FeatureName, client.EndTime)));
                }
            }

            var flag = list.Any((ClientInfo hn) => hn.HostName == hostName);
            Log.Trace($"RmsClientInfo.HasOneOrMoreClients() returned {flag}.");
            return flag;
        }

        Log.Trace("RmsClientInfo.HasOneOrMoreClients() returned false.");
        return false;
    }

    private static ClientInfo GetClientInfo(RmsClientInfo clientInfo, string featureName, DateTime expirationDate)
    {
        return new ClientInfo
        {
            FeatureName = featureName,
            UserName = clientInfo.UserName,
            IsCommutedInt = clientInfo.IsCommutedInt,
            IsCommutedBool = clientInfo.IsCommuted,
            NumUnits = clientInfo.NumUnits,
            HostName = clientInfo.HostName,
            ExpirationDate = expirationDate
        };
    }

    private void LoadFeatureInfo()
    {
        Log.Trace("RmsClientInfo.LoadFeatureInfo Called");
        Log.Trace("RmsClientInfo.LoadFeatureInfo Called _featureList.GetAllFeatures");
        featureInfos = FeatureLister.GetAllFeatures();
        var now = DateTime.Now;
        lastUpdate = now;
    }

    /// <summary>
    /// The next query then reloads the feature list, whatever its age.
    /// </summary>
    public void ResetLastUpdate()
    {
        lastUpdate = null;
    }
}
