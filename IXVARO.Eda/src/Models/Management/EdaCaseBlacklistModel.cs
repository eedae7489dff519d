/*
 * Passes blacklist reads and writes for cases straight to the blacklist repository supplied at
 * construction, keeping no state beyond that reference. Cases are blacklisted per service with an
 * attempt count, reason and detail, and the two UnBlacklistCase overloads lift either every
 * listing for a case or only one service's listing.
 */
using System;
using System.Collections.Generic;
using IXVARO.EdaData.Management;
using IXVARO.EdaRepository.Management;

namespace IXVARO.Eda.Models.Management
{
    internal sealed class EdaCaseBlacklistModel : IEdaCaseBlacklistModel
    {
        private readonly IEdaCaseBlacklistRepository BlacklistRepo;

        internal EdaCaseBlacklistModel(IEdaCaseBlacklistRepository edaCaseBlacklistRepository)
        {
            BlacklistRepo = edaCaseBlacklistRepository;
        }

        public ICollection<EdaCaseBlackListing> AllBlacklistsForCase(String caseUuid)
        {
            return BlacklistRepo.AllBlacklistsForCase(caseUuid);
        }

        public void BlacklistCase(String caseUuid, String serviceUid, Int32 attemptCount, String reason, String detail)
        {
            BlacklistRepo.BlacklistCase(caseUuid, serviceUid, attemptCount, reason, detail);
        }

        public Boolean BlackListed(String caseUuid)
        {
            return BlacklistRepo.BlackListed(caseUuid);
        }

        /// <summary>
        /// Takes only the case uuid; the overload below also takes a service uid and so narrows the
        /// removal to that service.
        /// </summary>
        public void UnBlacklistCase(String caseUuid)
        {
            BlacklistRepo.UnBlacklistCase(caseUuid);
        }

        public void UnBlacklistCase(String caseUuid, String serviceUid)
        {
            BlacklistRepo.UnBlacklistCase(caseUuid, serviceUid);
        }
    }
}
