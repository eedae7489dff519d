using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.Models.CaseModels.Operations;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// Manages the case list. It reads and writes listings and also touches client, case-user and
    /// agent state.
    /// </summary>
    internal sealed class EdaCaseListingModel : IEdaCaseListingModel
    {
        private readonly IEdaCaseListingRepository CaseListingRepo;
        private readonly IEdaEnvironment EdAnalyzer;

        internal EdaCaseListingModel(
            IEdaEnvironment earlyDataAnalyzer,
            IEdaCaseListingRepository edaCaseListingRepository)
        {
            EdAnalyzer = earlyDataAnalyzer;
            CaseListingRepo = edaCaseListingRepository;
        }

        /// <summary>
        /// Add a new case to  be monitored by EDA.
        /// </summary>
        public void AddNewCase(EdaCaseListing newCase)
        {
            CaseListingRepo.AddNewCase(newCase);
        }

        /// <summary>
        /// Assign the new client to a case.
        /// </summary>
        public Int32? AssignNewClientToCase(String caseUuid, String newClientName)
        {
            // A blank or whitespace client name leaves the id null, which removes the case's links
            // to every user.
            Int32? newClientId = null;
            if (!String.IsNullOrWhiteSpace(newClientName))
            {
                // The second argument to GetClientByName is always true.
                newClientId = EdAnalyzer.EdaClients.GetClientByName(newClientName, true).Id;
            }

            // With a client, only the case-user links belonging to other clients are removed.
            if (!newClientId.HasValue)
            {
                //remove case:user relationships
                EdAnalyzer.EdaClients.DeleteCaseUsersForCase(caseUuid);
            }
            else
            {
                //remove case:user relationships for only other clients
                EdAnalyzer.EdaClients.DeleteCaseUsersForCaseAndClient(caseUuid, newClientId.Value);
            }

            return newClientId;
        }

        /// <summary>
        /// Attach a case to EDA
        /// </summary>
        public void AttachCase(IEdaCase edaCase, String description = "", String client = "", String matter = "", Boolean active = true)
        {
            // A blank client name gives a null ClientId while the client text itself is stored.
            var clientId = GetClientId(client);   
            var caseListingInfo = new EdaCaseListing()
            {
                Name = edaCase.Properties.Name,
                Uuid = edaCase.Properties.Uuid,
                HomeDir = edaCase.HomeDir,
                SchemaVersion = edaCase.Properties?.SchemaVersion ?? 0, 
                Description = description ?? String.Empty,
                Client = client ?? String.Empty,
                ClientId = clientId,
                Matter = matter ?? String.Empty,
                Active = active
            };
            // The case's connector is attached to the listing before it is saved.
            caseListingInfo.SetDbConnector(edaCase.Connector);
            CaseListingRepo.AttachCase(caseListingInfo);
        }

        /// <summary>
        ///     Check to see if case exists by uuid.
        /// </summary>
        public Boolean CaseExists(String uuid)
        {
            return CaseListingRepo.CaseExists(uuid);
        }

        /// <summary>
        ///     Check to see if case exists by name.
        /// </summary>
        public Boolean CaseExistsByName(String name)
        {
            return CaseListingRepo.CaseExistsByName(name);
        }

        /// <summary>
        /// Get a listing of cases in EDA
        /// </summary>
        /// <param name="includeNonTiCases">
        /// When false, Summation cases will be returned. When true Summation and non-summation cases will be merged into the full list
        /// </param>
        public ICollection<EdaCaseListing> GetActiveCaseListings(Boolean includeNonTiCases = false)
        {
            // When non-TI cases are included the exclusion set is left empty, so no case is
            // filtered by name.
            HashSet<String> nonTicases = new HashSet<String>(includeNonTiCases
                ? new List<String>()
                : CaseListingRepo.GetNonTiIxvaroCases());

            ICollection<EdaCaseListing> allCases = CaseListingRepo.GetActiveCaseListings();

            Dictionary<String, EdaCaseListing> cleanedCases = new Dictionary<String, EdaCaseListing>();

            // Non-TI cases are matched by name, not uuid.
            foreach (var ecl in allCases)
            {
                //case is summation based
                if (!nonTicases.Contains(ecl.Name))
                {
                    // When a uuid occurs more than once, the first listing returned is kept.
                    if (!cleanedCases.ContainsKey(ecl.Uuid))
                    {
                        cleanedCases.Add(ecl.Uuid, ecl);
                    }
                }
            }

            // The order matches the repository's, minus filtered and duplicate entries; Dictionary
            // keeps insertion order only while no item is removed.
            return cleanedCases.Values;
        }

        /// <summary>
        /// Gets running agents for the case and aggregates them by category into a dictionary
        /// </summary>
        /// <param name="caseUuid">The UUID of the case</param>
        /// <returns>A dictionary of agent activities mapped to agent counts</returns>
        public IDictionary<Activities, Int32> GetAgentActivityCounts(String caseUuid)
        {
            // The repository may return the same activity several times, once per running agent.
            ICollection<Activities> runningActivities = EdAnalyzer.EdaAgents.GetRunningActivitiesForCase(caseUuid);

            Dictionary<Activities, Int32> runningAgentCounts = new Dictionary<Activities, Int32>();
            // Example: Process, Process, Index gives Process mapped to 2 and Index to 1. An empty
            // input gives an empty dictionary.
            foreach (Activities ra in runningActivities)
            {
                if (runningAgentCounts.ContainsKey(ra))
                {
                    runningAgentCounts[ra]++;
                }
                else
                {
                    runningAgentCounts.Add(ra, 1);
                }
            }
            return runningAgentCounts;
        }

        /// <summary>
        /// Get a listing of all cases belonging to the environment (includes suspended cases)
        /// </summary>
        public ICollection<EdaCaseListing> GetAllCaseListings()
        {
            return CaseListingRepo.GetAllCaseListings();
        }

        public ICollection<EdaCaseListing> GetAnalyzerServiceListings(String serviceUid)
        {
            return CaseListingRepo.GetAnalyzerServiceListings(serviceUid);
        }

        /// <summary>
        ///     Get info from all the cases with given client id.
        /// </summary>
        public ICollection<CaseClientIdentificationInfo> GetCaseClientInfoByClientId(Int32 clientId)
        {
            return CaseListingRepo.GetCaseClientInfoByClientId(clientId);
        }

        /// <summary>
        ///     Get info from all the cases with given client id.
        /// </summary>
        public ICollection<CaseIdentificationInfo> GetCaseInfoByClientId(Int32 clientId)
        {
            return CaseListingRepo.GetCaseInfoByClientId(clientId);
        }

        /// <summary>
        /// Retrieve listing by name.
        /// </summary>
        public EdaCaseListing GetCaseListingByName(String name)
        {
            return CaseListingRepo.GetCaseListingByName(name);
        }

        /// <summary>
        /// Retrieve listing by uuid.
        /// </summary>
        public EdaCaseListing GetCaseListingByUuid(String uuid)
        {
            return CaseListingRepo.GetCaseListingByUuid(uuid);
        }

        /// <summary>
        ///     Retrieve multiple listings by uuids.
        /// </summary>
        public ICollection<EdaCaseListing> GetCaseListingsByUuids(IEnumerable<String> uuids)
        {
            return CaseListingRepo.GetCaseListingsByUuids(uuids);
        }

        /// <summary>
        ///     Get cases for given user and userClientIds (use getAll if all cases for user/clients desired instead).
        /// </summary>
        public ICollection<EdaCaseListing> GetCaseListingsForUserAndClients(Guid userId, IEnumerable<Int32> userClientIds)
        {
            return CaseListingRepo.GetCaseListingsForUserAndClients(userId, userClientIds);
        }

        /// <summary>
        /// Retrieve listing by name (only summation cases).
        /// </summary>
        public EdaCaseListing GetCaseListingWithoutNonTICasesByName(string name)
        {
            HashSet<String> nonTicases = new HashSet<String>(CaseListingRepo.GetNonTiIxvaroCases());

            EdaCaseListing listing = CaseListingRepo.GetCaseListingWithoutNonTICasesByName(name);

            // A null listing from the repository gives null.
            return listing == null || nonTicases.Contains(listing.Name) ? null : listing;
        }

        /// <summary>
        /// Retrieve listing by uuid (only summation cases).
        /// </summary>
        public EdaCaseListing GetCaseListingWithoutNonTICasesByUuid(String caseUuid)
        {
            HashSet<String> nonTicases = new HashSet<String>(CaseListingRepo.GetNonTiIxvaroCases());

            EdaCaseListing listing = CaseListingRepo.GetCaseListingWithoutNonTICasesByUuid(caseUuid);

            return listing == null || nonTicases.Contains(listing.Name) ? null : listing;
        }

        /// <summary>
        /// Retrieve listing by name ONLY non-TI cases.
        /// </summary>
        public EdaCaseListing GetCaseListingNonTICasesOnlyByName(string name)
        {
            HashSet<String> nonTicases = new HashSet<String>(CaseListingRepo.GetNonTiIxvaroCases());

            // This calls the repository method that excludes non-TI cases, so the name check below
            // decides the result.
            EdaCaseListing listing = CaseListingRepo.GetCaseListingWithoutNonTICasesByName(name);

            // The filter is reversed: a listing is returned only when its name is in the non-TI
            // set.
            return listing != null && nonTicases.Contains(listing.Name) ? listing : null;
        }

        /// <summary>
        /// Retrieve listing by uuid ONLY non-TI cases.
        /// </summary>
        public EdaCaseListing GetCaseListingNonTICasesOnlyByUuid(String caseUuid)
        {
            HashSet<String> nonTicases = new HashSet<String>(CaseListingRepo.GetNonTiIxvaroCases());

            EdaCaseListing listing = CaseListingRepo.GetCaseListingWithoutNonTICasesByUuid(caseUuid);

            return listing != null && nonTicases.Contains(listing.Name) ? listing : null;
        }

        public ICollection<EdaCaseListStatusInfo> GetCaseListStatusInfo(string caseId)
        {
            return CaseListingRepo.GetCaseListStatusInfo(caseId);
        }

        /// <summary>
        ///     Fetches a list of cases that are blacklisted or marked as having work pending.
        /// </summary>
        /// <returns>IEnumerable</returns>
        public IEnumerable<EdaCaseListing> GetCasesBlacklistedOrWithWorkPending()
        {
            return CaseListingRepo.GetCasesBlacklistedOrWithWorkPending();
        }

        /// <summary>
        /// Retrieve all cases given a client id.
        /// </summary>
        public ICollection<EdaCaseListing> GetCasesForClient(Int32 clientId)
        {
            return CaseListingRepo.GetCasesForClient(clientId);
        }

        public Statistics GetCaseStatistics(String uuid)
        {
            // A null, empty or whitespace uuid returns null before any lookup.
            if (String.IsNullOrWhiteSpace(uuid)) return null;

            EdaCaseListing currentCase = GetCaseListingByUuid(uuid);
            if (currentCase == null) return null;

            try
            {
                // Opening the case and checking its directories can hit the database; only
                // database errors are caught, and they give null.
                var eda = EdAnalyzer.Management.OpenCase(currentCase.GetDbConnector(), currentCase.HomeDir);
                eda.Admin.ValidateDirectories();
                return eda.Statistics;
            }
            catch (System.Data.Common.DbException)
            {
            }
            return null;
        }

        /// <summary>
        /// Get cases with work pending.
        /// </summary>
        public ICollection<EdaCaseListing> GetCasesWithWorkPending()
        {
            return CaseListingRepo.GetCasesWithWorkPending();
        }

        public String GetClientName(String caseUuid)
        {
            return CaseListingRepo.GetClientName(caseUuid);
        }

        /// <summary>
        /// Grabs the name of the case and  the uuid of the case.
        /// If the case name already exists in EDA, this will throw an exception.
        /// </summary>
        public CaseListingIdentificationInfo GetInfoOfAttachingCase(String caseDbConnectionString)
        {
            return CaseListingRepo.GetInfoOfAttachingCase(caseDbConnectionString);
        }

        public String GetNameOfCase(String uuid)
        {
            return CaseListingRepo.GetNameOfCase(uuid);
        }

        public Boolean IsCaseSuspended(String caseUuid)
        {
            return CaseListingRepo.IsCaseSuspended(caseUuid);
        }

        /// <summary>
        /// Specified if work is pending for given case Uuid.
        /// </summary>
        public Boolean IsWorkPendingForCase(String caseUuid)
        {
            return CaseListingRepo.IsWorkPendingForCase(caseUuid);
        }

        /// <summary>
        /// This method should be run any time a JobExport, ProcessAssignment, PreviewAssignment,
        /// InventoryReader or InventoryAnalyzer is created or a Work is Done.  The workPending is set
        /// to false only when no work can be found in the databases.
        /// </summary>
        public void RefreshWorkPendingState(IEdaCase edaCase)
        {
            // Cases with no listing are ignored.
            EdaCaseListing caseListingInfo = GetCaseListingByUuid(edaCase.Properties.Uuid);
            if (caseListingInfo == null)
                return;
            // SchemaVersion is copied onto the listing, but only the work-pending flag is written.
            caseListingInfo.SchemaVersion = edaCase.Properties.SchemaVersion;
            // Each queue is checked in order and the checks stop at the first one with work, so
            // cheaper checks should stay first.
            var moreWork = edaCase.InventoryQueueModel.AnyInQueue();
            if (!moreWork) moreWork = edaCase.AnalyzerQueue.AnyInQueue(ProcessType.Process);
            if (!moreWork) moreWork = edaCase.AnalyzerQueue.AnyInQueue(ProcessType.Preview);
            if (!moreWork) moreWork = edaCase.ProcessQueueModel.AnyInQueue();
            if (!moreWork) moreWork = edaCase.DocumentDeleteQueueModel.AnyInQueue();
            if (!moreWork) moreWork = edaCase.FileDeleteQueueModel.AnyInQueue();
            if (!moreWork) moreWork = edaCase.IndexerQueueModel.AnyInQueue();
            if (!moreWork) moreWork = edaCase.JobsModel.AnyInQueue();
            if (!moreWork) moreWork = edaCase.ExportQueue.AnyPendingExports();
            if (!moreWork) moreWork = edaCase.NearNative.AnyImagingWorkToDo();
            if (!moreWork) moreWork = edaCase.NearNative.AnyResizingWorkToDo();
            // Writes only when the state changed, so the flag is set true if any queue has work
            // and false only when all are empty.
            if (moreWork != caseListingInfo.WorkPending) SetWorkPendingState(caseListingInfo.Uuid, moreWork);
        }

        /// <summary>
        /// Update database to remove the specified cases
        /// </summary>
        /// <param name="caseUuids">A collection of UUIDs of the cases to remove from the database</param>
        public void RemoveCases(IEnumerable<String> caseUuids)
        {
            CaseListingRepo.DeleteCaseListings(caseUuids);
        }

        /// <summary>
        /// Updates database to remove the specified cases and their associated case to user relationships
        /// </summary>
        public void RemoveCasesAndUserRelationships(IEnumerable<string> uuids)
        {
            // Listings are removed before the user links. If the second call fails, the listings
            // are already gone.
            CaseListingRepo.DeleteCaseListings(uuids);
            EdAnalyzer.EdaClients.DeleteCaseUsersForCases(uuids);
        }

        public void ReOrderWorkPriorities()
        {
            CaseListingRepo.ReOrderWorkPriorities();
        }

        /// <summary>
        /// Set the 'work state' for a given case. If false, workers will halt trying to do anything
        /// for that case (until it is enabled again). This method is used when work is ready.
        /// </summary>
        public void SetWorkPendingState(String uuid, Boolean newState)
        {
            CaseListingRepo.SetWorkPendingState(uuid, newState);
        }

        /// <summary>
        /// This method is used to set 'work state' for a given case. It is meant to
        /// be called by any routine which can create work for a case (such as a new
        /// exporter needing to start, a new process batch added, etc...)
        /// </summary>
        public void SetWorkPendingState(IEdaCase edaCase, Boolean isWorkPending = true)
        {
            SetWorkPendingState(edaCase.Properties.Uuid, isWorkPending);
        }

        /// <summary>
        /// Marks the case so that no agents will pick work for the case
        /// </summary>
        public void SuspendCase(String caseUuid)
        {
            CaseListingRepo.SuspendCase(caseUuid);
        }

        /// <summary>
        /// Removes the suspension for the specified case
        /// </summary>
        public void UnSuspendCase(String caseUuid)
        {
            // Agents are reprioritized after lifting the suspension so the case can get work
            // again.
            CaseListingRepo.UnSuspendCase(caseUuid);
            EdAnalyzer.EdaAgents.RePrioritizeRunningAgents();
        }

        /// <summary>
        /// Updates the listing with the given information (uuid cannot be changed and will be ignored)
        /// </summary>
        public void UpdateCaseListingSettings(EdaCaseListing updatedCaseListing)
        {
            //NOTE: passing the updated case inside of this command because
            //      no checking is done with this method in the repository code.
            CaseListingRepo.UpdateCaseListingSettings(updatedCaseListing);
        }

        /// <summary>
        /// Updates the listing for the specified case
        /// </summary>
        public void UpdateCaseListingSettings(String uuid, String description, String client, Int32? clientId, Boolean isActive)
        {
            CaseListingRepo.UpdateCaseListingSettings(uuid, description, client, clientId, isActive);
        }

        /// <summary>
        /// Updates the userLastOpened column to now for the Case to allow you to use GetOpenedCaseListings
        /// </summary>
        /// <param name="caseUuid">The UUID of the case.</param>
        public void UpdateLastOpened(String caseUuid)
        {
            CaseListingRepo.UpdateLastOpened(caseUuid);
        }

        /// <summary>
        /// Updates the schema version for the specified case
        /// </summary>
        public void UpdateSchemaVersion(String caseUuid, Int32 schemaVersion)
        {
            CaseListingRepo.UpdateSchemaVersion(caseUuid, schemaVersion);
        }

        /// <summary>
        /// This method allows managers to specify the order of 'work priorities' so that analyzers can do their thing.
        /// The lowest priority number indicates the highest work priority.
        /// </summary>
        /// <param name="newPriorities">A dictionary of case unique ids and their priorities</param>
        public void UpdateWorkPriorities(IDictionary<String, Int32> newPriorities)
        {
            // Agents are reprioritized only when the repository reports that the priorities were
            // updated.
            if (CaseListingRepo.UpdateWorkPriorities(newPriorities))
                EdAnalyzer.EdaAgents.RePrioritizeRunningAgents();
        }

        /// <summary>
        /// Null or whitespace gives null; otherwise the client is fetched by name with the same
        /// true flag as in AssignNewClientToCase.
        /// </summary>
        private Int32? GetClientId(String client)
        {
            Int32? clientId = null;
            if (!string.IsNullOrWhiteSpace(client))
            {                    
                clientId = EdAnalyzer.EdaClients.GetClientByName(client, true).Id;
            }
            return clientId;
        }
    }
}
