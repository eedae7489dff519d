/*
 * Stores and reads rows of the Activities table, keyed by the integer value of the Activities
 * enum, through a shared QueryExecutor. Rows are created idle, then SetActivityState toggles
 * Running and GetAllRunning reads the full rows back. UpdateQueueLastValidated stamps the queue
 * check time, and SinceQueueLastValidated measures the time elapsed since that stamp.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;

using IXVARO.EdaData;

using System;
using System.Collections.Generic;
using System.Data.Common;


namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class ActivityRepository : IActivityRepository
    {
        private readonly QueryExecutor Qex;


        internal ActivityRepository(QueryExecutor qex)
        {
            Qex = qex;
        }


        public void AddActivity(Activities activity)
        {
            // New rows start with Running 0, empty StatusDesc and PropertiesEx, and both
            // timestamps set to the database's UTC now. The enum value supplies the key, and its
            // description supplies the label.
            Qex.ReturnsNothing()
               .WithText(@"
INSERT INTO [dbo].[Activities] 
([ActivityId], [Label], [Running], [LastUpdated], [StatusDesc], [PropertiesEx], [QueueLastValidated]) 
VALUES (@activityId, @label, 0, GetUtcDate(), '', '', GetUtcDate())
")
               .AddIntParameter("@activityId", (int)activity)
               .AddStringParameter("@label", activity.GetDescription())
               .Execute();
        }


        public ICollection<Activities> GetAllActivities()
        {
            // Only the key column is read, and each value is cast straight back to the Activities
            // enum.
            return Qex.ReturnsCollection<Activities>(r => (Activities)r.GetInt32("ActivityId"))
                      .WithText("SELECT [ActivityId] FROM [dbo].[Activities]")
                      .Execute();
        }


        public ICollection<Activity> GetAllRunning()
        {
            return Qex.ReturnsCollection(ParseActivity)
                      .WithText(@"
SELECT [ActivityId], [Label], [Running], [LastUpdated], [StatusDesc], [PropertiesEx], [QueueLastValidated] 
FROM [dbo].[Activities]
WHERE [Running] = 1
")
                      .Execute();
        }


        /// <summary>
        /// Any state change also restamps LastUpdated, so the stamp marks the last toggle, not the
        /// row's creation.
        /// </summary>
        public void SetActivityState(Activities activity, bool state)
        {
            Qex.ReturnsNothing()
               .WithText("UPDATE [dbo].[Activities] SET [Running] = @State, [LastUpdated] = GetUtcDate() WHERE [ActivityId] = @ActivityId")
               .AddIntParameter("@ActivityId", (int)activity)
               .AddBoolParameter("@State", state)
               .Execute();
        }


        public TimeSpan SinceQueueLastValidated(Activities activityId)
        {
            try
            {
                // DATEDIFF counts whole seconds, and Math.Abs turns a stamp that lies in the
                // future into a positive span. For example, a stamp 90 seconds old yields
                // 00:01:30.
                return Qex.ReturnsScalar(r => new TimeSpan(0, 0, Math.Abs(r.GetInt32(0))))
                             .WithText(@"
SELECT DATEDIFF (s,(SELECT [QueueLastValidated] FROM [dbo].[Activities] WHERE [ActivityId] = @ActivityId), GetUtcDate()) 
FROM [dbo].[Activities] 
WHERE [ActivityId] = @ActivityId
")
                             .AddIntParameter("@ActivityId", (int)activityId)
                             .Execute();
            }
            catch (DbException ex)
            {
                var error = SqlExceptionHelper.Interpret(ex);
                // When the gap is too large for DATEDIFF, the largest span of int seconds is
                // returned instead, so the caller sees the queue as long overdue.
                if (error == SqlErrorCode.DateDiffOverflow)
                    return new TimeSpan(0, 0, int.MaxValue);

                // Any other database error is rethrown unchanged.
                throw;
            }
        }


        public void UpdateQueueLastValidated(Activities activityId)
        {
            Qex.ReturnsNothing()
               .WithText("UPDATE [dbo].[Activities] SET [QueueLastValidated] = GetUtcDate() WHERE [ActivityId] = @ActivityId")
               .AddIntParameter("@ActivityId", (int)activityId)
               .Execute();
        }


        private static Activity ParseActivity(DbDataReader reader)
        {
            return new Activity
            {
                ActivityId = (Activities)reader.GetInt32("ActivityId"),
                Label = reader.GetString("Label"),
                Running = reader.GetBoolean("Running"),
                LastUpdated = reader.GetDateTime("LastUpdated"),
                StatusDesc = reader.GetString("StatusDesc"),
                PropertiesEx = reader.GetString("PropertiesEx"),
                QueueLastValidated = reader.GetDateTime("QueueLastValidated"),
            };
        }
    }
}
