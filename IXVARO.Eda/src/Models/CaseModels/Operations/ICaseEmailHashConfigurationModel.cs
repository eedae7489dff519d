/*
 * Declares creating, saving, validating and comparing a case's email hash configuration against
 * the global one, and listing the available members, the configured members and their values.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Emails;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface ICaseEmailHashConfigurationModel
    {
        string GetGlobalConfigurationName();

        void CreateHashConfiguration(IEnumerable<HashMemberDisplayInfo> hashConfigurationMembers, string memberHash, int templateId);

        /// <summary>
        /// Saving takes the current version where creating takes a template id. Both take the
        /// member list and its hash string.
        /// </summary>
        void SaveHashConfiguration(IEnumerable<HashMemberDisplayInfo> hashConfigurationMembers, int currentVersion, string memberHash);

        bool CaseConfigurationSameAsGlobal(string caseConfigHash);

        void ValidateEmailHashConfiguration();

        SortedSet<HashMemberDisplayInfo> GetAllAvailableMembers();
        SortedSet<HashMemberDisplayInfo> GetAllMembersInConfiguration();

        IList<EmailHashMemberValue> GetEmailHashMemberValuesInSortOrder();
    }
}
