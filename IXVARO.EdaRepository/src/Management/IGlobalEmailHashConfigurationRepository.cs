/*
 * Declares storage for email hash configurations: each has a name, a hash string and member ids,
 * and is created, modified, read or deleted by integer configuration id.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Emails;


namespace IXVARO.EdaRepository.Management
{
	public interface IGlobalEmailHashConfigurationRepository
	{
		int AddNewHashConfiguration(string configurationName, string newConfigHash, IList<int> configurationMemberIds);

		void DeleteHashConfiguration(int configurationId);

		ICollection<EmailHashMemberValue> GetAllHashMembers();

		ICollection<HashMemberDisplayInfo> GetAllMembersInConfiguration(int configurationId);

		int GetConfigurationCount();

		IList<EmailHashConfiguration> GetHashConfigurationList();

		string GetMemberHashForConfiguration(int configurationId);

		EmailHashConfiguration GetSingleHashConfigurationData(int configurationId);

		/// <summary>
		/// Returns an int like the add method and takes the updated hash alongside the member ids.
		/// </summary>
		int ModifyExistingHashConfiguration(int configurationId, string updatedConfigHash, IEnumerable<int> configurationMemberIds);
	}
}
