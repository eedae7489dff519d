/*
 * Keeps a per-user, per-case list of recent activities that covers only the current UTC day.
 * LogActivity writes one row per user, case, resource and type per day. Repeat calls on the same
 * day refresh that row in place instead of adding another. GetActivities reads the day's rows
 * newest first, and GetPreviousActivity picks the second-newest of them. Every query turns the
 * stored timestamp into a date and compares it with today's UTC date, so all of yesterday's rows
 * drop out of these results at UTC midnight.
 */
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Sql;
using System;
using System.Collections.Generic;
using IXVARO.EdaData.Management;

namespace IXVARO.EdaRepository.Management
{
    internal sealed class EdaExploreRecentActivityRepository : IEdaExploreRecentActivityRepository
    {
        /// <summary>
        /// Shared query builder source used by every method; supplied by the constructor and never
        /// replaced.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal EdaExploreRecentActivityRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public ICollection<EdaExploreRecentActivity> GetActivities(Guid userId, string caseId)
        {
            // Returns an empty collection when the user has not touched this case today in UTC,
            // even if older rows exist.
            return Qex
                .ReturnsCollection<EdaExploreRecentActivity>(ParseEdaExploreRecentActivity)
                .WithText(@"
SELECT [Id], [Title], [Type], [ResourceId], [Filters], [CaseUuid], [UserId], [CreatedDate], [UpdatedDate]
FROM [dbo].[EdaExploreRecentActivity] 
WHERE ([UserId] = @userId) AND ([CaseUuid] = @caseUuid) AND (CONVERT(DATE, [UpdatedDate]) = @updatedDate)
ORDER BY [UpdatedDate] DESC
")
                .AddGuidParameter("@userId", userId)
                .AddStringParameter("@caseUuid", caseId)
                .AddDateTimeParameter("@updatedDate", DateTime.UtcNow.Date)
                .Execute();
        }

        public ICollection<EdaExploreRecentActivity> GetPreviousActivity(Guid userId, string caseId)
        {
            // The inner query takes the two newest rows for today, and the outer query flips them
            // to oldest first and keeps one. That yields the second-newest row. With only one row
            // today it returns that row, and with none it returns an empty collection.
            return Qex
                .ReturnsCollection<EdaExploreRecentActivity>(ParseEdaExploreRecentActivity)
                .WithText(@"
SELECT TOP (1) i.[Id], i.[Title], i.[Type], i.[ResourceId], i.[Filters], i.[CaseUuid], i.[UserId], i.[CreatedDate], i.[UpdatedDate]
FROM (
    SELECT TOP (2) eera.[Id], eera.[Title], eera.[Type], eera.[ResourceId], eera.[Filters], eera.[CaseUuid], eera.[UserId], eera.[CreatedDate], eera.[UpdatedDate]
    FROM [dbo].[EdaExploreRecentActivity] AS eera
    WHERE (eera.[UserId] = @userId) AND (eera.[CaseUuid] = @caseUuid) AND (CONVERT(DATE, eera.[UpdatedDate]) = @updatedDate)
    ORDER BY eera.[UpdatedDate] DESC
    ) AS i
ORDER BY i.[UpdatedDate]
")
                .AddGuidParameter("@userId", userId)
                .AddStringParameter("@caseUuid", caseId)
                .AddDateTimeParameter("@updatedDate", DateTime.UtcNow.Date)
                .Execute();
        }

        public void LogActivity(string title, string type, int resourceId, string caseId, Guid userId)
        {
            // Captured once so the day used for the lookup matches the timestamps written below,
            // even if the call straddles midnight.
            var dtUtc = DateTime.UtcNow;

            // Looks for today's row for the same user, case, resource and type. A missing row
            // gives null, which becomes -1 and marks the insert branch.
            var existingId = Qex
                .ReturnsScalar(r => r.GetInt32Nullable("Id"))
                .WithText(@"
SELECT [Id]
FROM [dbo].[EdaExploreRecentActivity]
WHERE [UserId] = @userId AND [CaseUuid] = @caseUuid AND [ResourceId] = @resourceId AND [Type] = @type AND CONVERT(DATE, [UpdatedDate]) = @updatedDate
")
                .AddGuidParameter("@userId", userId)
                .AddStringParameter("@caseUuid", caseId)
                .AddIntParameter("@resourceId", resourceId)
                .AddStringParameter("@type", type)
                .AddDateTimeParameter("@updatedDate", dtUtc.Date)
                .Execute() ?? -1;

            if (existingId == -1)
            {
                // New row starts with no filters and equal created and updated times.
                Qex
                    .ReturnsNothing()
                    .WithText(@"
INSERT INTO [dbo].[EdaExploreRecentActivity]
       ([Title], [Type], [ResourceId], [Filters], [CaseUuid], [UserId], [CreatedDate], [UpdatedDate])
VALUES (@title,  @type,  @resourceId,   NULL,     @caseUuid,   @userId, @createdDate,  @updatedDate)
")
                    .AddStringParameter("@title", title)
                    .AddStringParameter("@type", type)
                    .AddIntParameter("@resourceId", resourceId)
                    .AddStringParameter("@caseUuid", caseId)
                    .AddGuidParameter("@userId", userId)
                    .AddDateTimeParameter("@createdDate", dtUtc)
                    .AddDateTimeParameter("@updatedDate", dtUtc)
                    .Execute();
            }
            else
            {
                // Refreshing moves the row to the top of GetActivities' ordering, replaces the
                // title and clears any stored filters. CreatedDate keeps the time of the first log
                // that day.
                Qex
                    .ReturnsNothing()
                    .WithText(@"
UPDATE [dbo].[EdaExploreRecentActivity]
SET [UpdatedDate] = @updatedDate, [Title] = @title, [Filters] = NULL
WHERE [Id] = @id
")
                    .AddIntParameter("@id", existingId)
                    .AddStringParameter("@title", title)
                    .AddDateTimeParameter("@updatedDate", dtUtc)
                    .Execute();
            }
        }

        /// <summary>
        /// Maps one result row to an activity. Filters is the only column read as nullable; the
        /// other readers expect values to be present.
        /// </summary>
        private static EdaExploreRecentActivity ParseEdaExploreRecentActivity(System.Data.Common.DbDataReader r)
        {
            return new EdaExploreRecentActivity
            {
                Id = r.GetInt32("Id"),
                Title = r.GetString("Title"),
                Type = r.GetString("Type"),
                ResourceId = r.GetInt32("ResourceId"),
                Filters = r.GetStringNullable("Filters"),
                CaseUuid = r.GetString("CaseUuid"),
                UserId = r.GetGuid("UserId"),
                CreatedDate = r.GetDateTime("CreatedDate"),
                UpdatedDate = r.GetDateTime("UpdatedDate")
            };
        }
    }
}
