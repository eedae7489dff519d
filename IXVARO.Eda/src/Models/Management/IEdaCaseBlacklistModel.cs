using System.Collections.Generic;
using IXVARO.EdaData.Management;

namespace IXVARO.Eda.Models.Management
{
    /// <summary>
    /// The model interface for the blacklist/failure controller.
    /// All methods contain database interactions.
    /// </summary>
    public interface IEdaCaseBlacklistModel
    {
        /// <summary>
        /// Returns every blacklist entry recorded for the case. A case can hold one entry per
        /// service, which is why the single-service unblacklist overload exists beside the one that
        /// clears the whole case.
        /// </summary>
        ICollection<EdaCaseBlackListing> AllBlacklistsForCase(string caseUuid);

        /// <summary>
        /// Blacklists a case for the given service.
        /// </summary>
        void BlacklistCase(string caseUuid, string serviceUid, int attemptCount, string reason, string detail);

        /// <summary>
        /// Checks the blacklist/failure list based on the specified case uuid for any blacklist/failure exists.
        /// </summary>
        /// <param name="caseUuid">Uuid of the case.</param>
        /// <returns>True if blacklist/failure exists; otherwise false.</returns>
        bool BlackListed(string caseUuid);

        /// <summary>
        /// UnBlacklists a case.
        /// </summary>
        /// <param name="caseUuid">The case uuid.</param>
        void UnBlacklistCase(string caseUuid);

        /// <summary>
        /// UnBlacklists a case
        /// </summary>
        /// <param name="caseUuid">case uuid</param>
        /// <param name="serviceUid">service uid</param>
        void UnBlacklistCase(string caseUuid, string serviceUid);
    }
}
