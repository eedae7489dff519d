/*
 * Records and reads when a user last viewed a resource within a case, using rows in
 * ContentViewerRecentActivity keyed by UserId, CaseUuid and ResourceId. Every method runs its
 * statement through the QueryExecutor given to the constructor. AddViewerActivity creates a row
 * and UpdateViewerActivityUpdatedDate later moves its UpdatedDate forward. The read methods return
 * either the full row or just UpdatedDate, for one resource or for a batch. Timestamps are written
 * from the local clock converted to UTC.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.WebExplore;
using System.Data.Common;

namespace IXVARO.EdaRepository.CaseRepos.Operations;

internal sealed class ContentViewerActivityRepository: IContentViewerActivityRepository
{
    /// <summary>
    /// Shared executor that every method builds and runs its statement on.
    /// </summary>
    private readonly QueryExecutor Qex;

    internal ContentViewerActivityRepository(QueryExecutor qex)
    {
        Qex = qex;
    }

    #region Public Methods
    public void AddViewerActivity(int resourceId, string caseId, Guid userId)
    {
        // The INSERT does not check for an existing row first. The two timestamps come from
        // separate clock reads, so they can differ slightly.
        Qex.ReturnsNothing()
            .WithText(@"
INSERT INTO [dbo].[ContentViewerRecentActivity]
       ([ResourceId], [UserId], [CaseUuid], [CreatedDate], [UpdatedDate])
VALUES (@resourceId,  @userId,  @caseUuid,  @createdDate,  @updatedDate)
")
            .AddGuidParameter("@userId", userId)
            .AddStringParameter("@caseUuid", caseId)
            .AddIntParameter("@resourceId", resourceId)
            .AddDateTimeParameter("@createdDate", DateTime.Now.ToUniversalTime())
            .AddDateTimeParameter("@updatedDate", DateTime.Now.ToUniversalTime())
            .Execute();
    }

    public IDictionary<int, DateTime?> BulkGetLastViewedDate(IEnumerable<int> resourceIds, string caseId, Guid userId)
    {
        // The id list is joined as a table on its Value column, so the whole batch takes one round
        // trip. ToDictionary throws if two rows share a ResourceId for this user and case.
        var items = Qex.ReturnsCollection(r => (r.GetInt32("ResourceId"), r.GetDateTimeNullable("UpdatedDate")))
            .WithText(@"
SELECT [ResourceId], [UpdatedDate]
FROM [dbo].[ContentViewerRecentActivity] c
INNER JOIN @resourceIds ids ON ids.[Value] = c.[ResourceId]
WHERE [UserId] = @userId AND [CaseUuid] = @caseUuid
")
            .AddGuidParameter("@userId", userId)
            .AddStringParameter("@caseUuid", caseId)
            .AddIntListParameter("@resourceIds", resourceIds)
            .Execute()
            .ToDictionary(k => k.Item1, v => v.Item2);

        // Adds ids that have no row as null, so every requested id appears as a key. For example,
        // ids 5 and 7 where only 5 was viewed give {5: date, 7: null}. Repeated input ids are
        // skipped by the ContainsKey check.
        foreach (int reosurceId in resourceIds)
        {
            if (!items.ContainsKey(reosurceId))
            {
                items.Add(reosurceId, null);
            }
        }

        return items;
    }

    public DateTime? GetLastViewedDate(int resourceId, string caseId, Guid userId)
    {
        // Reads only UpdatedDate, rather than the whole row that GetViewerActivity maps.
        var lastViewedDate = Qex.ReturnsScalar<DateTime?>()
            .WithText(@"
SELECT [UpdatedDate]
FROM [dbo].[ContentViewerRecentActivity]
WHERE [UserId] = @userId AND [CaseUuid] = @caseUuid AND [ResourceId] = @resourceId
")
             .AddGuidParameter("@userId", userId)
            .AddStringParameter("@caseUuid", caseId)
            .AddIntParameter("@resourceId", resourceId)
            .Execute();

        return lastViewedDate;
    }

    public ContentViewerRecentActivity GetViewerActivity(int resourceId, string caseId, Guid userId)
    {
        // The matched row is mapped by ParseContentViewerRecentActivity.
        var resource = Qex.ReturnsScalar<ContentViewerRecentActivity>(ParseContentViewerRecentActivity)
            .WithText(@"
SELECT [Id], [ResourceId], [UserId], [CaseUuid], [CreatedDate], [UpdatedDate]
FROM [dbo].[ContentViewerRecentActivity]
WHERE [UserId] = @userId AND [CaseUuid] = @caseUuid AND [ResourceId] = @resourceId
")
            .AddGuidParameter("@userId", userId)
            .AddStringParameter("@caseUuid", caseId)
            .AddIntParameter("@resourceId", resourceId)
            .Execute();

        return resource;
    }

    public void UpdateViewerActivityUpdatedDate(int resourceId, string caseId, Guid userId)
    {
        // Only UpdatedDate changes, and CreatedDate keeps its first value. If no row matches,
        // nothing is updated, so AddViewerActivity must already have created it.
        Qex.ReturnsNothing()
            .WithText(@"
UPDATE [dbo].[ContentViewerRecentActivity] 
SET [UpdatedDate] = @updatedDate
WHERE [UserId] = @userId AND [CaseUuid] = @caseUuid AND [ResourceId] = @resourceId")
            .AddGuidParameter("@userId", userId)
            .AddStringParameter("@caseUuid", caseId)
            .AddIntParameter("@resourceId", resourceId)
            .AddDateTimeParameter("@updatedDate", DateTime.Now.ToUniversalTime())
            .Execute();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// UpdatedDate is read with the non-nullable getter here, while BulkGetLastViewedDate reads it
    /// as nullable.
    /// </summary>
    private static ContentViewerRecentActivity ParseContentViewerRecentActivity(DbDataReader r)
    {
        return new ContentViewerRecentActivity()
        {
            Id = r.GetInt32("Id"),
            ResourceId = r.GetInt32("ResourceId"),
            UserId = r.GetGuid("UserId"),
            CaseUuid = r.GetString("CaseUuid"),
            CreatedDate = r.GetDateTime("CreatedDate"),
            UpdatedDate = r.GetDateTime("UpdatedDate")
        };
    }
    #endregion
}
