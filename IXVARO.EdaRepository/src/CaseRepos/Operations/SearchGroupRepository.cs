/*
 * Stores named search groups and creates, renames, looks up, lists and deletes them through the
 * shared QueryExecutor. Each call is one query except deletion, which also moves the group's saved
 * searches to group 0.
 */
namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using VELMELIA.GenUtils.Sql;
    using IXVARO.EdaData.Search;

    internal sealed class SearchGroupRepository : ISearchGroupRepository
    {
        private readonly QueryExecutor Qex;

        // Constructor
        internal SearchGroupRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public SearchGroup AddSearchGroup(string groupName)
        {
            groupName = groupName.Trim();
            // Names are trimmed and then cut to 255 characters, so a 300-character name keeps its
            // first 255. A null name throws at Trim before any query runs.
            groupName = groupName.Length > 255 ? groupName.Substring(0, 255) : groupName;
            // OUTPUT INSERTED returns the new row, with its generated ID, from the INSERT itself.
            // Counts start at 0 and LastEdited is stored in UTC.
            var newGroup = Qex.ReturnsScalar(ParseSearchGroup)
                 .WithText(@"
INSERT INTO [dbo].[SearchGroup]
       ([Name], [ResultCount], [FamilySize], [LastEdited])
OUTPUT INSERTED.[ID], INSERTED.[Name], INSERTED.[ResultCount], INSERTED.[FamilySize], INSERTED.[LastEdited]
VALUES (@name,  0,             0,            @lastEdited)
")
                 .AddStringParameter("@name", groupName)
                 .AddDateTimeParameter("@lastEdited", DateTime.UtcNow)
                 .Execute();
            return newGroup;
        }

        public void DeleteSearchGroup(SearchGroup searchGroup)
        {
            // The two statements run one after the other with no transaction around them, and the
            // group row is deleted first.
            Qex.ReturnsNothing()
                .WithText("DELETE FROM [dbo].[SearchGroup] WHERE ID = @id")
                .AddIntParameter("@id", searchGroup.ID)
                .Execute();

            // Finally update any saved searches currently assigned to this group
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[SavedSearches] 
SET [SearchGroupId] = 0, [LastEdited] = @LastEdited 
WHERE [SearchGroupId] = @id
")
                .AddIntParameter("@id", searchGroup.ID)
                .AddDateTimeParameter("@LastEdited", DateTime.UtcNow)
                .Execute();
        }

        public IList<SearchGroup> GetAllSearchGroups()
        {
            // The SELECT has no ORDER BY, so sorting by Name happens in memory after the read.
            var result = Qex.ReturnsCollection(ParseSearchGroup)
                .WithText(@"
SELECT [ID], [Name], [ResultCount], [FamilySize], [LastEdited]
FROM [dbo].[SearchGroup] 
")
                .Execute()
                .OrderBy(x => x.Name)
                .ToList();
            return result;
        }

        public SearchGroup GetSearchGroup(int groupId)
        {
            var result = Qex.ReturnsScalar(ParseSearchGroup)
                .WithText(@"
SELECT [ID], [Name], [ResultCount], [FamilySize], [LastEdited]
FROM [dbo].[SearchGroup] 
WHERE [ID] = @groupId
")
                .AddIntParameter("@groupId", groupId)
                .Execute();
            return result;
        }

        public void RenameSearchGroup(int searchGroupID, string newName)
        {
            // The new name is written as given, without the trimming or the 255-character cut that
            // AddSearchGroup applies.
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[SearchGroup]
SET [Name] = @newName, [LastEdited] = @lastEdited
WHERE [ID] = @id
")
                .AddIntParameter("@id", searchGroupID)
                .AddStringParameter("@newName", newName)
                .AddDateTimeParameter("@lastEdited", DateTime.UtcNow)
                .Execute();
        }

        public bool SearchGroupWithNameExists(string searchGroupName)
        {
            // CASE WHEN EXISTS always yields one row holding 1 or 0, and the check stops at the
            // first match. The name is compared as passed, and whether case matters depends on the
            // column's collation.
            var exists = Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[SearchGroup] WITH(NOLOCK)
    WHERE [Name] = @name
) THEN 1 ELSE 0 END AS [SearchGroupExists];
")
                .AddStringParameter("@name", searchGroupName)
                .Execute();
            return exists > 0;
        }
        private static SearchGroup ParseSearchGroup(DbDataReader r)
        {
            return new SearchGroup()
            {
                ID = r.GetInt32("ID"),
                Name = r.GetString("Name"),
                ResultCount = r.GetInt32("ResultCount"),
                FamilySize = r.GetInt64("FamilySize"),
                LastEdited = r.GetDateTimeNullable("LastEdited"),
            };
        }
    }
}
