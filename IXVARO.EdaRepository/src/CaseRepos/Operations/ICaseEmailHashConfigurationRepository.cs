using IXVARO.EdaData.Emails;
using System.Collections.Generic;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    /// <summary>
    /// Stores which email metadata members make up the case's email hash, in what order, and with
    /// what values.
    /// </summary>
    public interface ICaseEmailHashConfigurationRepository
    {
        /// <summary>
        /// Creates the email hash configuration from the member list and its values, which are
        /// passed together in one call.
        /// </summary>
        void CreateHashConfiguration(IEnumerable<HashMemberDisplayInfo> hashConfigurationMembers,
            ICollection<EmailHashMemberValue> hashMemberValues);

        /// <summary>
        /// Detects whether the email hash members table has been populated.
        /// </summary>
        /// <returns>True if the table has any records at all.</returns>
        bool EmailHashMembersExist();

        /// <summary>
        /// Retrieves the available email metadata values for the hash configuration.
        /// </summary>
        ICollection<HashMemberDisplayInfo> GetAllAvailableMembers();

        /// <summary>
        /// Retrieves the list of available email metadata values for the configuration.
        /// Sort by member order
        /// </summary>
        ICollection<HashMemberDisplayInfo> GetAllMembersInConfiguration();

        /// <summary>
        /// Retrieves the collection of values for the hashMembers associated with this case
        /// </summary>
        /// <returns>Collection of EmailHashMemberValue objects in the order of their SortOrder
        /// Empty collection if there are no HashMemberValues</returns>
        IList<EmailHashMemberValue> GetEmailHashMemberValuesInSortOrder();

        /// <summary>
        /// Detects whether the email hash members table has been populated.
        /// </summary>
        /// <returns>True if the table has any records at all.</returns>
        bool HashMemberValuesExist();
        /// <summary>
        /// Saves the member list and order of the email hash configuration, tagged with
        /// currentVersion.
        /// </summary>
        void SaveHashConfiguration(
            IEnumerable<HashMemberDisplayInfo> hashConfigurationMembers, int currentVersion);
    }
}
