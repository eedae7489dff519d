/*
 * Removes the Outlook mail stores recorded for one EDL compatibility processing session from the
 * mail profile on this machine. Execute closes Outlook, reads the session's Outlook-store
 * container ids, turns them into store path and entry id pairs, and hands these to RemoveStores.
 * RemoveStores opens a Redemption session, matches the profile's store entry ids against those
 * pairs and removes each match, retrying up to three attempts while removals fail. COM objects
 * taken along the way are released in finally blocks or right after use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Redemption;
using VELMELIA.Logging;
using IXVARO.EdaRepository.CaseRepos.Metadata;
using IXVARO.Eda.Models;
using IXVARO.Eda.Util;

namespace IXVARO.Eda.Processes.EDLCompatibility
{
    /// <summary>
    /// Processor for job to process EDLCompatility containers that are Email Stores.
    /// </summary>
    public class FinalizeEDLCompatibilityProcessor : AgentProcessorBase
    {
        private EDLCompatibilityRepository edlCompatRepo;

        public override void Execute()
        {
            try
            {
                Log.Info("Processing Session Id: {0}", ProcessingSessionId);
                OutlookInspector.CloseOutlook();

                edlCompatRepo = new EDLCompatibilityRepository(EdaCase.Connector, false);
                // Only containers of this session whose file category is an Outlook store are
                // returned; an empty result ends Execute with nothing removed.
                var containerIds = edlCompatRepo.GetContainersIds(ProcessingSessionId, (int)IXVARO.FileIdentification.FileCategory.OutlookStore);

                if (!containerIds.Any())
                {
                    Log.Info("No mail store containers found to process.");
                    return;
                }

                var storesInfo = GetMailStoresInfo(containerIds);
                
                // Empty when every container lacked store data or an entry id, since
                // GetMailStoresInfo drops those.
                if (!storesInfo.Any())
                {
                    Log.Info("No mail store info found to process.");
                    return;
                }

                Log.Info($"Found {storesInfo.Count} mail stores with entry Ids");

                RemoveStores(storesInfo);
            }
            catch (Exception ex)
            {
                Log.Error($"Error finalizing EDLCompatibility: {ex.ToLogMessage()}");
                // Rethrown so the calling process marks the job aborted instead of completed.
                throw;
            }
        }

        /// <summary>
        /// Creates a list of email store copied file locations and entry id strings for the EDLCompatibility session.
        /// This list of stores that can later be used to lookup stores using Redemption and remove them.
        /// </summary>
        private ICollection<(string StorePath, string StoreEntryId)> GetMailStoresInfo(ICollection<int> containerIds)
        {
            // The entry id is the key used to find the store in the profile; the path is carried
            // only for log and failure messages.
            var storesInfo = new List<(string StorePath, string StoreEntryId)>();

            foreach (var containerId in containerIds)
            {
                var storeData = EdaCase.MailStoreModel.GetMailStoreData(containerId);

                // Containers with no store data or an empty entry id are skipped, as they cannot
                // be matched to a profile store.
                if (!string.IsNullOrEmpty(storeData?.EntryId))
                {
                    var storePath = EDLCompatibilityProcessor.GetMailStorePath(storeData, EdaCase.HomeDir);
                    storesInfo.Add((storePath, storeData.EntryId));
                }
            }

            return storesInfo;
        }

        /// <summary>
        /// Logs on to the mail profile, enumerates any stores found and releases any that match the given stores info.
        /// </summary>
        private void RemoveStores(ICollection<(string StorePath, string StoreEntryId)> storesInfo)
        {
            int maxStoreRemovalAttempts = 3;

            int attempt = 1;
            // Seeded with a placeholder so the loop condition passes on the first attempt; it is
            // cleared before any removal, so the placeholder never reaches the final error log.
            var failedItems = new List<string> { "none" };
            // Each attempt opens a fresh session and re-lists the profile, so stores removed
            // earlier no longer match and only those still present are tried again.
            for (; failedItems.Any() && attempt <= maxStoreRemovalAttempts; attempt++)
            {
                if (attempt > 1)
                {
                    Log.Warning($"Retrying {failedItems.Count} failed store removals (Attempt {attempt} of {maxStoreRemovalAttempts})...");
                    ComHelper.CleanupGarbage();
                    // Back-off grows with the attempt number: 2000 ms before attempt 2 and 3000 ms
                    // before attempt 3.
                    Thread.Sleep(attempt * 1000);
                }

                failedItems.Clear();

                RDOSession rdoSession = null;
                RDOStores rdoStores = null;
                try
                {
                    rdoSession = RedemptionLoader.new_RDOSession();
                    rdoSession.Logon(string.Empty, string.Empty, false, true, 0, true);
                    rdoStores = rdoSession.Stores;

                    var storeEntryIds = GetStoreEntryIds(rdoStores);
                    // Where is lazy: Count and the foreach below each re-run the match against the
                    // id list taken once for this attempt.
                    var foundStoresInfo = storesInfo.Where(s => storeEntryIds.Contains(s.StoreEntryId));
                    var foundCount = foundStoresInfo.Count();

                    if (foundCount == 0)
                    {
                        Log.Info($"No stores to remove from the mail profile on this machine.");
                        // Leaves the loop with failedItems already cleared, so no error is logged;
                        // on a retry this means the earlier failures are no longer in the profile.
                        break;
                    }

                    Log.Info($"Found {foundCount} stores to remove from the mail profile on this machine.");
                    foreach (var storeInfo in foundStoresInfo)
                    {
                        // RemoveStore catches its own errors, so one failed store is recorded by
                        // path and the rest are still attempted.
                        if (!RemoveStore(rdoStores, storeInfo)) 
                        {
                            failedItems.Add(storeInfo.StorePath);
                        }
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to remove stores: {ex.ToLogMessage()}");
                    // Errors in logon or enumeration are rethrown, not retried. Execute logs them
                    // and rethrows, so the job is marked aborted.
                    throw;
                }
                finally
                {
                    // The stores collection is released before the session is logged off and
                    // released.
                    ComHelper.ReleaseComObject(ref rdoStores);
                    ReleaseSession(rdoSession);
                }
            }

            // Non-empty only when the last attempt still had failures; nothing is thrown here, so
            // the job is not aborted for these.
            if (failedItems.Any())
            {
                Log.Error($"Failed to remove {failedItems.Count} store(s): {string.Join(", ", failedItems)}");
            }
        }

        /// <summary>
        /// Locates and removes a store from Outlook based on the given store info entry id.
        /// </summary>
        private bool RemoveStore(RDOStores rdoStores, (string StorePath, string StoreEntryId) storeInfo)
        {
            RDOStore rdoStore = null;
            var name = string.Empty;
            try
            {
                rdoStore = rdoStores.GetStoreFromID(storeInfo.StoreEntryId);
                // If GetStoreFromID throws, name stays empty and the error message shows ''.
                name = rdoStore.Name;

                Log.Info($"Removing store name: '{name}', path: '{storeInfo.StorePath}'");
                rdoStore.Remove();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to remove store name: '{name}', path: '{storeInfo.StorePath}', entryId: {storeInfo.StoreEntryId}. " +
                    $"{Environment.NewLine}{ex.ToLogMessage()}");
                return false;
            }
            finally
            {
                ComHelper.ReleaseComObject(ref rdoStore);
            }
        }

        /// <summary>
        /// Iterates stores and retrieves a list of entry Ids as strings.
        /// </summary>
        private List<string> GetStoreEntryIds(RDOStores rdoStores)
        {
            var entryIds = new List<string>();
            foreach (RDOStore store in rdoStores)
            {
                entryIds.Add(store.EntryID);
                // Each enumerated store is released right after its entry id is read, so
                // enumeration holds no store objects afterwards.
                Marshal.ReleaseComObject(store);
            }
            return entryIds;
        }

        /// <summary>
        /// Logs off the session and releases the RedemptionSession object.
        /// </summary>
        private static void ReleaseSession(RDOSession rdoSession)
        {
            if (rdoSession != null)
            {
                // Logoff runs only for a session that logged on, so a session whose Logon failed
                // is still released below.
                if (rdoSession.LoggedOn)
                {
                    rdoSession.Logoff();
                }
                ComHelper.ReleaseComObject(ref rdoSession);
            }
        }
    }
}
