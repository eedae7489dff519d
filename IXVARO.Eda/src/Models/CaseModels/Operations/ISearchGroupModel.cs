/*
 * Declares the search group contract: adding a group by name, renaming it, deleting it by id or by
 * object, and listing groups, optionally including the none group or limited to given search ids.
 */
using System.Collections.Generic;
using IXVARO.EdaData.Search;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    public interface ISearchGroupModel
    {
        SearchGroup AddSearchGroup(string groupName);
        void DeleteSearchGroup(int searchGroupID);
        void DeleteSearchGroup(SearchGroup searchGroup);
        ICollection<SearchGroup> GetAllSearchGroups(bool includeNoneGroup = false);
        ICollection<SearchGroup> GetAllSearchGroups(IEnumerable<int> searchIds);
        void RenameSearchGroup(int searchGroupID, string newName);
    }
}
