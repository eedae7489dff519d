/*
 * Declares storage for named search groups: create from a name, fetch all or by id, rename by id,
 * delete, and test whether a name exists.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Search;


namespace IXVARO.EdaRepository.CaseRepos.Operations
{
	public interface ISearchGroupRepository
	{
		SearchGroup AddSearchGroup(string groupName);

		void DeleteSearchGroup(SearchGroup searchGroup);

		IList<SearchGroup> GetAllSearchGroups();

		SearchGroup GetSearchGroup(int groupId);

		void RenameSearchGroup(int searchGroupID, string newName);

		bool SearchGroupWithNameExists(string searchGroupName);
	}
}
