/*
 * Looks up a document's family within one stored result set, chosen by the number given to the
 * constructor. An empty lookup gives null; otherwise the family lists fingerprint IDs with master
 * members first, since descending order on a bool puts true before false, and the stable sort
 * keeps the repository's order within each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRen.Analytics.NearDuplicate.Controller.Grouping;
using ZalsaRen.Analytics.NearDuplicate.MinHash.Repositories;

namespace ZalsaRen.Analytics.NearDuplicate.MinHash.Processing
{
    class MinHashResultSet : IResultSet
    {
        private readonly IMinHashGroupRepository _groupRepository;
        private readonly int _resultSet;

        public MinHashResultSet(IMinHashGroupRepository groupRepository, int resultSet)
        {
            if (groupRepository == null)
                throw new ArgumentNullException("groupRepository");

            _groupRepository = groupRepository;
            _resultSet = resultSet;
        }

        public IFamily GetFamily(int fingerprintId)
        {
            IList<FamilyMember> members = _groupRepository.GetFamilyForDocument(_resultSet, fingerprintId);

            if (!members.Any())
                return null;

            return new Family(members
                .OrderByDescending(f => f.IsMaster)
                .Select(f => f.FingerprintId)
            );
        }
    }
}
