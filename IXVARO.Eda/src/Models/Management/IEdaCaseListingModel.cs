using System;
using System.Collections.Generic;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the case listing controller.
    /// All methods contain database interactions.
    /// </summary>
    public interface IEdaCaseListingModel
    {
        /// <summary>
        /// Gets the case listings for the given user and clients.
        /// </summary>
        /// <returns>List of case listings for the given user and clients</returns>
        ICollection<EdaCaseListing> GetCaseListingsForUserAndClients(Guid userId, IEnumerable<int> userClientIds);

		/// <summary>
        /// Gets case information for specific client
        /// </summary>
        /// <returns>List of case listings for the given user and clients</returns>
        ICollection<CaseClientIdentificationInfo> GetCaseClientInfoByClientId(int clientId);

        /// <summary>
        /// Gets case information for specific clientName
        /// </summary>
        /// <returns>List of case listings for the given user and clients</returns>
        ICollection<CaseIdentificationInfo> GetCaseInfoByClientId(int clientId);

        /// <summary>
        /// Gets the name of the client.
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <returns>the client name</returns>
        string GetClientName(string caseUuid);

        /// <summary>
        /// Checks a case exists based on the specified case uuid.
        /// </summary>
        /// <param name="uuid">Uuid of the case.</param>
        /// <returns>True if the case exists; otherwise false.</returns>
        /// <see cref="EdaCaseListing"/>
        bool CaseExists(string uuid);

        /// <summary>
        /// Check if the case name exists
        /// </summary>
        /// <param name="name">name of the case</param>
        /// <returns>true if exists</returns>
        bool CaseExistsByName(string name);

        /// <summary>
        /// Gets agent counts for the given case
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <returns>dictionary of agent counts, uids mapped to agent counts</returns>
        IDictionary<Activities, int> GetAgentActivityCounts(string caseUuid);

        /// <summary>
        /// Gets the cases.
        /// </summary>
        /// <returns>List of cases.</returns>
        /// <remarks>Will return only active cases that aren't NIST cases.</remarks>
        ICollection<EdaCaseListing> GetActiveCaseListings(bool includeNonTiCases = false);

        /// <summary>
        /// Gets all of the cases.
        /// This includes active and inactive cases.
        /// </summary>
        /// <returns></returns>
        ICollection<EdaCaseListing> GetAllCaseListings();

        /// <summary>
        /// Gets case Analyzer Service records
        /// </summary>
        /// <param name="serviceUid">service uid</param>
        /// <returns>list of cases for the Analyzer Service as indicated by service uid</returns>
        ICollection<EdaCaseListing> GetAnalyzerServiceListings(string serviceUid);

        /// <summary>
        /// Gets a case by case name.
        /// </summary>
        /// <param name="name">Name of the case listing.</param>
        /// <returns>Case listing.</returns>
        /// <see cref="EdaCaseListing"/>
        EdaCaseListing GetCaseListingByName(string name);

        /// <summary>
        /// Gets a case by case uuid.
        /// </summary>
        /// <param name="uuid">Uuid of the case listing.</param>
        /// <returns>Case information.</returns>
        EdaCaseListing GetCaseListingByUuid(string uuid);

        /// <summary>
        /// Gets the case listing.
        /// </summary>
        /// <param name="uuids">NIST reference data uuids (not case uuids!).</param>
        /// <returns>the matching case listings</returns>
        ICollection<EdaCaseListing> GetCaseListingsByUuids(IEnumerable<string> uuids);

        /// <summary>
        /// Get the case listing by name where the caseListing is not a NIST case
        /// </summary>
        /// <param name="name">name of the case listing</param>
        /// <returns>the case listing with the name given</returns>
        EdaCaseListing GetCaseListingWithoutNonTICasesByName(string name);

        /// <summary>
        /// Gets the case listing by uuid where the case listing is not a NIST case
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <returns>the case listing with the uuid given</returns>
        EdaCaseListing GetCaseListingWithoutNonTICasesByUuid(string caseUuid);

        /// <summary>
        /// Get the case listing by name where the caseListing is a NIST case only
        /// </summary>
        /// <param name="name">name of the case listing</param>
        /// <returns>the case listing with the name of the case indicated</returns>
        EdaCaseListing GetCaseListingNonTICasesOnlyByName(string name);

        /// <summary>
        /// Gets the case listing by uuid where the case listing is a NIST case only
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <returns>the case listing that was a Type I NIST case with the uuid indicated</returns>
        EdaCaseListing GetCaseListingNonTICasesOnlyByUuid(string caseUuid);

        /// <summary>
        /// Gets the "case list status" information.
        /// 
        /// Since this pulls information from a case database, see GetCaseStatistics().
        /// </summary>
        /// <param name="caseId">database name</param>
        /// <returns>The statistics.</returns>
        ICollection<EdaCaseListStatusInfo> GetCaseListStatusInfo(string caseId);

        /// <summary>
        /// Gets cases for client
        /// </summary>
        /// <param name="clientId">id of client</param>
        /// <returns>list of cases for client</returns>
        ICollection<EdaCaseListing> GetCasesForClient(int clientId);

        /// <summary>
        /// Gets all cases which are blacklisted and have work that is still pending
        /// </summary>
        /// <returns>list of cases that are blacklisted and have work pending</returns>
        IEnumerable<EdaCaseListing> GetCasesBlacklistedOrWithWorkPending();

        /// <summary>
        /// Gets index statistics information for a case
        /// </summary>
        /// <param name="uuid">case uuid</param>
        /// <returns> statistics information for a case</returns>
        Statistics GetCaseStatistics(string uuid);

        /// <summary>
        /// Gets a list of all active cases that have work pending
        /// </summary>
        /// <returns>list of cases that have work pending</returns>
        ICollection<EdaCaseListing> GetCasesWithWorkPending();

        /// <summary>
        /// Extracts case identification information from a Case's connection-string
        /// </summary>
        /// <param name="caseDbConnectionString"></param>
        /// <returns>case identification information</returns>
        CaseListingIdentificationInfo GetInfoOfAttachingCase(string caseDbConnectionString);

        /// <summary>
        /// Gets the name of the case.
        /// </summary>
        /// <param name="uuid">Uuid of the case.</param>
        /// <returns>The name of the case, or an empty string if the uuid is invalid.</returns>
        string GetNameOfCase(string uuid);

        /// <summary>
        /// Checks whether the specified case is suspended
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <returns>true if the case is suspended</returns>
        bool IsCaseSuspended(string caseUuid);

        /// <summary>
        /// Checks if work is pending for the specified case; which is true if new activity (thread) records were added
        /// (work added to queue) after the last analysis had ended
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <returns>true if work is pending</returns>
        bool IsWorkPendingForCase(string caseUuid);

        /// <summary>
        /// Refreshes the case's new work pending state
        /// </summary>
        /// <param name="edaCase">the case object</param>
        void RefreshWorkPendingState(IEdaCase edaCase);

        /// <summary>
        /// Removes the cases and any related properties like wild_file_finder entries, agents, etc.
        /// Does not remove the database as they may still want to use it.
        /// </summary>
        /// <param name="caseUuids">caseUuids.</param>
        void RemoveCases(IEnumerable<string> caseUuids);

        /// <summary>
        /// Remove given cases and associated users
        /// </summary>
        /// <param name="uuids">list of case uuids to remove</param>
        void RemoveCasesAndUserRelationships(IEnumerable<string> uuids);

        /// <summary>
        /// Converts the the cases (which are stored in np/management) priority to decending order.
        /// </summary>
        void ReOrderWorkPriorities();

        /// <summary>
        /// Sets the new work pending state for the specified case manually
        /// </summary>
        /// <param name="uuid">the case uuid</param>
        /// <param name="newState">new flag value</param>
        void SetWorkPendingState(string uuid, bool newState);

        /// <summary>
        /// Sets the new work pending state for the specified case manually
        /// </summary>
        /// <param name="edaCase">the case object</param>
        /// <param name="newState">new flag value</param>
        void SetWorkPendingState(IEdaCase edaCase, bool isWorkPending = true);

        /// <summary>
        /// Sets the "suspended" state of the case
        /// </summary>
        /// <param name="caseUuid"></param>
        void SuspendCase(string caseUuid);

        /// <summary>
        /// Sets the "suspended" state of the case Off
        /// </summary>
        /// <param name="caseUuid"></param>
        void UnSuspendCase(string caseUuid);

        /// <summary>
        /// Updates the "last_schema_version" property of the case in the management store with the specified
        /// value (if different to what is already in the management store).
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <param name="schemaVersion">schema version</param>
        void UpdateSchemaVersion(string caseUuid, int schemaVersion);

        /// <summary>
        /// Updates the work priorities of the cases so that their order becomes as specified
        /// </summary>
        /// <param name="newPriorities">dictionary of cases and their new priority values</param>
        void UpdateWorkPriorities(IDictionary<string, int> newPriorities);

        /// <summary>
        /// Attaches a case (new or existing).
        /// </summary>
        /// <param name="edaCase">Instance of an EdaCase.</param>
        /// <param name="description">The description.</param>
        /// <param name="client">The client.</param>
        /// <param name="matter">The matter.</param>
        void AttachCase(IEdaCase edaCase, string description = "", string client = "", string matter = "", bool active = true);

        /// <summary>
        /// Updates the "last_opened" property of the case entry in the management database
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        void UpdateLastOpened(string caseUuid);

        /// <summary>
        /// Updates given case listing's properties
        /// </summary>
        /// <param name="updatedCaseListing">case listing with updated properties</param>
        void UpdateCaseListingSettings(EdaCaseListing updatedCaseListing);

        /// <summary>
        /// Updates the given case listing's properties
        /// </summary>
        /// <param name="uuid">case uuid</param>
        /// <param name="description">case description</param>
        /// <param name="client">client name</param>
        /// <param name="clientId">client id</param>
        /// <param name="isActive">flag to indicate if case is active in LightSpeed; used to mark the case deleted</param>
        void UpdateCaseListingSettings(string uuid, string description, string client, int? clientId, bool isActive);

        /// <summary>
        /// Assigns the client with the given name to the given case
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <param name="newClientName">name of the new client</param>
        /// <returns>the client id</returns>
        int? AssignNewClientToCase(string caseUuid, string newClientName);

        /// <summary>
        /// Adds a new case listing
        /// </summary>
        /// <param name="newCase">the new case listing</param>
        void AddNewCase(EdaCaseListing newCase);
    }
}
