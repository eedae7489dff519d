using System;
using System.Collections.Generic;
using System.Linq;
using IXVARO.Eda.SearchGrouping;
using IXVARO.EdaData.Audit;
using IXVARO.EdaData.Search;
using IXVARO.EdaRepository.CaseRepos.Operations;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.Models.CaseModels.Operations
{
    internal sealed class SearchGroupModel : ISearchGroupModel
    {
        #region Private Properties

        private readonly IEdaCase EdaCase;
        private readonly ISearchGroupRepository SearchGroupRepo;

        private SearchGroup mixedGroup;
        private SearchGroup noneGroup;

        /// <summary>
        /// Lazily built once per model and reused, so every call returns the same instance; ID -1
        /// marks a selection whose saved searches span more than one group.
        /// </summary>
        private SearchGroup MixedGroup
            => mixedGroup ?? (mixedGroup = new SearchGroup() {ID = -1, Name = "multiple sets"});

        /// <summary>
        /// ID 0 stands for "no group"; it matches a saved search whose SearchGroupId is null, since
        /// GetValueOrDefault maps null to 0.
        /// </summary>
        private SearchGroup NoneGroup
            => noneGroup ?? (noneGroup = new SearchGroup {ID = 0, Name = "<none>"});

        #endregion Private Properties

        #region Constructor

        internal SearchGroupModel( ISearchGroupRepository searchGroupRepository, IEdaCase edaCase )
        {
            SearchGroupRepo = searchGroupRepository;
            EdaCase = edaCase;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Adds a SearchGroup with this name to the EDA Case database
        /// </summary>
        /// <param name="groupName">The name of the group to add to the database</param>
        /// <returns>The newly created SearchGroup object</returns>
        /// <exception cref="EmptyGroupNameException">Thrown when groupName is empty</exception>
        /// <exception cref="InvalidGroupNameException">Thrown when groupName contains characters that are not from the ASCII standard</exception>
        public SearchGroup AddSearchGroup(string groupName)
        {
            // Null, empty and whitespace-only names are all rejected here before the ASCII check,
            // so that check never sees null.
            if (string.IsNullOrWhiteSpace(groupName) == true)
            {
                throw new EmptyGroupNameException("Group name is empty.");
            }

            if (groupName.IsStandardASCII() != true)
            {
                throw new InvalidGroupNameException("Group names must contain only ASCII characters.");
            }

            var newGroup = SearchGroupRepo.AddSearchGroup(groupName);

            // The audit entry is written only after the repository add returns, so a failed insert
            // leaves no audit record.
            EdaCase.AuditModel.AddAudit(AuditAction.AddSearchGroup, "SearchGroup", newGroup.ID,
                string.Empty, newGroup.Name, "");

            return newGroup;
        }

        /// <summary>
        /// Deletes a SearchGroup with the given ID
        /// </summary>
        /// <param name="searchGroupID">The ID of the group in the EDA Case database</param>
        public void DeleteSearchGroup( int searchGroupID )
        {
            var group = SearchGroupRepo.GetSearchGroup(searchGroupID);

            DeleteSearchGroup(group);
        }
        
        /// <summary>
        /// Deletes a SearchGroup with the given SearchGroup object
        /// </summary>
        /// <param name="searchGroup">The search group object from the database</param>
        public void DeleteSearchGroup( SearchGroup searchGroup )
        {
            // The group is deleted first and audited afterwards; the audit reads ID and Name from
            // the object passed in, so a null group fails on the repository call.
            SearchGroupRepo.DeleteSearchGroup(searchGroup);

            EdaCase.AuditModel.AddAudit(AuditAction.DeleteSearchGroup, "SearchGroup", searchGroup.ID,
                string.Empty, searchGroup.Name, "");
        }

        /// <summary>
        /// Gets all the search groups associated with this EDA Case database.
        /// </summary>
        /// <returns>A collection of all the search groups associated with this EDA Case.</returns>
        public ICollection<SearchGroup> GetAllSearchGroups( bool includeNoneGroup = false )
        {
            var groups = SearchGroupRepo.GetAllSearchGroups();

            // The pseudo group goes at index 0 so callers can show it as the first choice.
            if (includeNoneGroup == true)
            {
                groups.Insert(0, NoneGroup);
            }

            return groups;
        }

        /// <summary>
        /// Returns every group plus the none group; when the given searches belong to more than one
        /// group, the mixed group is added at index 0, ahead of the none group.
        /// </summary>
        public ICollection<SearchGroup> GetAllSearchGroups( IEnumerable<int> searchIds )
        {
            var groupIds = GetAllSearchGroups(true).ToList();

            // With no searches selected there is nothing to mix, so the list is returned without
            // the mixed group.
            if (searchIds.IsNullOrEmpty() == true)
            {
                return groupIds;
            }

            const int count = 1;
            // Searches with no group count as group 0, so one grouped search plus one ungrouped
            // search gives 2 distinct values and adds the mixed group.
            var distinctCount = EdaCase.SavedSearches.GetAllSavedSearches()
                .Where(s => searchIds.Contains(s.ID))
                .Select(s => s.SearchGroupId.GetValueOrDefault())
                .Distinct()
                .Count();

            if ( distinctCount > count )
            {
                groupIds.Insert(0, MixedGroup);
            }

            return groupIds;
        }

        /// <summary>
        /// Renames a SearchGroup to the new name provided
        /// </summary>
        /// <param name="searchGroupID">The ID of the group in the EDA Case database</param>
        /// <param name="newName">The new name of the group once the change is saved to the database</param>
        public void RenameSearchGroup( int searchGroupID, string newName )
        {            
            // Unlike AddSearchGroup there is no empty check, and the ASCII check runs before
            // trimming.
            if (newName.IsStandardASCII() != true)
            {
                throw new InvalidGroupNameException("Search group names must contain only ASCII characters.");
            }

            // The name is trimmed before the duplicate lookup, so " Foo " is stored and compared
            // as "Foo".
            newName = newName.Trim();

            // Any existing group with the name blocks the rename, including the group being
            // renamed, so renaming a group to its own name throws.
            if (SearchGroupRepo.SearchGroupWithNameExists(newName) == true)
            {
                throw new DuplicateGroupNameException("Search group with that name already exists (" + newName + "), cannot update.");
            }

            SearchGroupRepo.RenameSearchGroup(searchGroupID, newName);

            EdaCase.AuditModel.AddAudit(AuditAction.RenameSearchGroup, "SearchGroup", searchGroupID,
                string.Empty, newName, "");
        }

        #endregion Public Methods
    }
}
