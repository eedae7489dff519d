/*
 * Reads and changes rows of the dbo.Jobs table, which serves as a work queue. AddJob enqueues a
 * job or refreshes one that already exists, and GetJob claims one unlocked job for an agent by
 * setting Locked and raising Attempts. ResetJobs, CancelJobs and ValidateQueue release claimed
 * jobs back to the queue. Every call is built on the shared QueryExecutor from SQL text or a
 * stored procedure name, typed parameters and a result shape. AddJob and GetJob also serialize on
 * one lock object inside this instance, while their SQL uses a serializable transaction or
 * READPAST to coordinate with other sessions.
 */
namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    using VELMELIA.GenUtils.Sql;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using IXVARO.EdaData;

    internal sealed class JobsRepository : IJobsRepository
    {
        /// <summary>
        /// Query builder that every method starts from; it is set once by the constructor.
        /// </summary>
        private readonly QueryExecutor Qex;

        private const string ConfigWhereClause = " AND [Config] = @Config ";
        /// <summary>
        /// Guards only calls made through this instance; other instances and processes rely on the
        /// locking inside the SQL.
        /// </summary>
        private readonly object JobsLock = new object();
        
        internal JobsRepository(QueryExecutor qex)
        {
            this.Qex = qex;
        }
        /// <summary>
        /// Upserts on the key Type, Parameter, Config and ProcSessId. A matching row only gets a
        /// new Timestamp; otherwise a new row is inserted unlocked, with zero attempts and empty
        /// agent and error. The result is whatever Execute returns for a command with no result
        /// set.
        /// </summary>
        public int AddJob(Activities activity, int parameter = 0, string config = "", int procSessId = 0)
        {
            // An exception from the query is stored and thrown again once the lock block has been
            // left.
            Exception lockEx = null;
            lock (JobsLock)
            {
                try
                {   
                    // @@ROWCOUNT in the INSERT's WHERE reads the count left by the UPDATE just
                    // before it, so the insert runs only when zero rows were updated. Serializable
                    // isolation keeps the UPDATE's locks until COMMIT, so the check and the insert
                    // act as one step.
                    var sql = $@"
SET TRANSACTION ISOLATION LEVEL SERIALIZABLE;
BEGIN TRAN

UPDATE [dbo].[Jobs]
SET [Timestamp]=@Timestamp
WHERE [Type]=@Type AND [Parameter]=@Parameter AND [Config]=@Config AND [ProcSessId]=@ProcSessId;

INSERT INTO [dbo].[Jobs] ( [Type],[Timestamp],[Locked],[AgentUid],[Parameter],[Attempts],[ErrorMessage],[Config],[ProcSessId] )
SELECT @Type, @Timestamp, @Locked, @AgentUid, @Parameter, @Attempts, @ErrorMessage, @Config, @ProcSessId
WHERE @@ROWCOUNT=0

COMMIT;
";
                    return Qex
                        .ReturnsNothing()
                            .WithText(sql)
                            .AddStringParameter("@Type", activity.ToString())
                            .AddDateTimeParameter("@Timestamp", DateTime.UtcNow)
                            .AddBoolParameter("@Locked", false)
                            .AddStringParameter("@AgentUid", string.Empty)
                            .AddIntParameter("@Parameter", parameter)
                            .AddIntParameter("@Attempts", 0)
                            .AddStringParameter("@ErrorMessage", string.Empty)
                            .AddStringParameter("@Config", config)
                            .AddIntParameter("@ProcSessId", procSessId)
                            .Execute();
                }
                catch (Exception ex)
                {
                    lockEx = ex;
                }
            }
            if (lockEx != null)
            {
                throw lockEx;
            }
            // Needed only so every path returns a value: the try either returns or leads to the
            // throw above.
            return 0;
        }


        /// <summary>
        /// Null and empty config both mean no config filter. The NOLOCK hint reads without waiting
        /// on writers' locks, so the answer can reflect uncommitted changes.
        /// </summary>
        public bool AnyAvailable(Activities activity, string config = null)
        {
            var configWhereClause = string.IsNullOrEmpty(config) ? string.Empty : ConfigWhereClause;
            var sql = $@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[Jobs] WITH(NOLOCK)
    WHERE [Locked] = 0 AND [Type] = @activity
    {configWhereClause}
) THEN 1 ELSE 0 END AS RowExists;
";
            // GenerateExport takes a separate check that also joins Exports, so config is not
            // applied for that activity.
            if (activity.Equals(Activities.GenerateExport))
            {
                return IsGenerateExportAvailable();
            }
            else
            {
                return Qex
                    .ReturnsScalar<int>()
                    .WithText(sql)
                    .AddStringParameter("@activity", activity.ToString())
                    .If(!string.IsNullOrEmpty(config), c => c.AddStringParameter("@Config", config))
                    .Execute() > 0;
            }
        }

        /// <summary>
        /// True when the table holds at least one row of any type, locked or not.
        /// </summary>
        public bool AnyJobsInQueue()
        {
            return Qex
                .ReturnsScalar<int>()
                .WithText(
@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[Jobs] WITH(NOLOCK)
) THEN 1 ELSE 0 END AS RowExists;
"
                )
                .Execute() > 0;
        }

        /// <summary>
        /// Releases the listed jobs as ResetJobs does, and also subtracts one from Attempts,
        /// undoing the increment GetJob made when it claimed them. Example: a job claimed once has
        /// Attempts 1 and goes back to 0. Ids absent from the table drop out of the join.
        /// </summary>
        public void CancelJobs(IEnumerable<int> jobIds, string errorMessage)
        {
            Qex
                .ReturnsNothing()
                .WithText(@"
UPDATE J
SET J.[ErrorMessage]=@msg, J.[Locked]=0, J.[AgentUid]='', J.[Attempts]=[Attempts]-1
FROM [dbo].[Jobs] J JOIN @Ids [ids] ON J.[ID] = [ids].[Value]
")
                .AddIntListParameter("@Ids", jobIds)
                .AddStringParameter("@msg", errorMessage ?? string.Empty)
                .Execute();
        }

        /// <summary>
        /// Nothing here checks that a row with this id existed.
        /// </summary>
        public int DeleteJob(int id)
        {
            return Qex
                .ReturnsNothing()
                .WithText("DELETE FROM [dbo].[Jobs] WHERE [Id]=@id")
                .AddIntParameter("@id", id)
                .Execute();
        }

        /// <summary>
        /// Matches jobs whose Parameter is the export id, either for one of five export activity
        /// types or as GenerateExportRelatedItem with Config equal to the WorkType.ExportRelated
        /// name. Enum names are interpolated as SQL literals, matching how Type is stored as a
        /// name.
        /// </summary>
        public ICollection<Job> GetAllExportRelatedJobs(int exportId)
        {
            var sql =
$@"
SELECT [ID], [Type], [Timestamp], [ProcSessId], [Locked], [AgentUid], [Parameter], [Attempts], [ErrorMessage], [Config]
FROM [dbo].[Jobs]
WHERE ([Parameter] = @exportId AND [Type] IN ('{Activities.GenerateExport}', '{Activities.GenerateExportPdf}','{Activities.GenerateExportImages}','{Activities.UploadToExternalRepository}','{Activities.DeleteExport}'))
OR ([Parameter] = @exportId AND [Type] = '{Activities.GenerateExportRelatedItem}' AND [Config] = '{WorkType.ExportRelated}')
";
            return Qex.ReturnsCollection(ParseJob)
                .WithText(sql)
                .AddIntParameter("@exportId", exportId)
                .Execute();
        }

        /// <summary>
        /// UPDATE TOP (1) picks and locks a row in one statement, and OUTPUT returns it after the
        /// change, so the Job already shows Locked, the caller's agent uid and the raised Attempts.
        /// READPAST skips rows other sessions hold locked, so concurrent claimers move on instead
        /// of waiting. With no ORDER BY, the statement does not fix which row is taken.
        /// </summary>
        public Job GetJob(Activities activity, string agentUid, string config = null)
        {
            var configWhereClause = string.IsNullOrEmpty(config) ? string.Empty : ConfigWhereClause;
            var sql = $@"
UPDATE TOP (1) [dbo].[Jobs] WITH (READPAST)
SET [Locked] = 1, [AgentUid] = @AgentUid, [Attempts] = [Attempts] + 1
OUTPUT INSERTED.ID, INSERTED.Type, INSERTED.Timestamp, INSERTED.ProcSessId, INSERTED.Locked,
    INSERTED.AgentUid, INSERTED.Parameter, INSERTED.Attempts, INSERTED.ErrorMessage, 
    INSERTED.Config
WHERE 
    [Locked] = 0 
    AND [Type] = @Type
    {configWhereClause}
";

            // Same capture-and-rethrow pattern as AddJob; the lock serializes only claims made
            // through this instance.
            Exception lockEx = null;
            lock (JobsLock)
            {                
                try
                {
                    return Qex
                    .ReturnsScalar<Job>(ParseJob)
                    .WithText(sql)
                    .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                    .AddStringParameter("@AgentUid", agentUid)
                    .AddStringParameter("@Type", activity.ToString())
                    .If(!string.IsNullOrEmpty(config), c => c.AddStringParameter("@Config", config))
                    .Execute();
                }
                catch (Exception ex)
                {
                    lockEx = ex;
                }
            }
            if (lockEx != null)
            {
                throw lockEx;
            }
            return null;
        }

        /// <summary>
        /// Ordering by ID makes this the lowest ID among jobs with this activity and parameter.
        /// </summary>
        public int GetJobId(Activities activity, int parameter)
        {

            return Qex
                .ReturnsScalar<int>()
                .WithText(
@"
SELECT TOP 1 [ID]
FROM [dbo].[Jobs]
WHERE [Type] = @activity AND [Parameter] = @parameter
ORDER BY [ID]
"
                )
                .AddStringParameter("@activity", activity.ToString())
                .AddIntParameter("@parameter", parameter)
                .Execute();
        }
        
        /// <summary>
        /// Returns every row, locked or not, with no filter.
        /// </summary>
        public ICollection<Job> GetJobs()
        {
            return Qex.ReturnsCollection(ParseJob)
                .WithText(
@"
SELECT [ID], [Type], [Timestamp], [ProcSessId], [Locked], [AgentUid], [Parameter], [Attempts], [ErrorMessage], [Config]
FROM [dbo].[Jobs]
"
                )
                .Execute();
        }

        public ICollection<Job> GetJobs(Activities activity)
        {
            return Qex.ReturnsCollection(ParseJob)
                .WithText(
@"
SELECT [ID], [Type], [Timestamp], [ProcSessId], [Locked], [AgentUid], [Parameter], [Attempts], [ErrorMessage], [Config]
FROM [dbo].[Jobs]
WHERE [Type] = @activity 
"
                )
                .AddStringParameter("@activity", activity.ToString())
                .Execute();
        }

        /// <summary>
        /// Activity is passed as its integer value, whereas Jobs stores Type as the enum name. The
        /// result is the scalar the procedure returns.
        /// </summary>
        [Obsolete("This solely used for TAR review processing")]
        public int InsertJobParameter(JobParameterEntity jobParameterObj)
        {
            var procName = "dbo.JobParameters_Insert";

            return Qex
                .ReturnsScalar<int>()
                .WithText(procName)
                .WithCommandType(CommandType.StoredProcedure)
                .AddIntParameter("@JobId", jobParameterObj.JobId)
                .AddIntParameter("@JobParameter", jobParameterObj.JobParamId)
                .AddIntParameter("@Activity", (int)jobParameterObj.Activity)
                .AddStringParameter("@SerializedInput", jobParameterObj.SerializedInput)
                .AddStringParameter("@InputType", jobParameterObj.InputType)
                .AddStringParameter("@SerializedOutput", jobParameterObj.SerializedOutput)
                .AddStringParameter("@OutputType", jobParameterObj.OutputType)
                .AddIntParameter("@JobState", jobParameterObj.JobState)
                .Execute();
        }

        /// <summary>
        /// True when no row has both this ID and this Timestamp, so a deleted job, or one whose
        /// Timestamp AddJob refreshed after it was read, counts as outdated. Example: a job read
        /// with Timestamp 10:00 whose row AddJob has since set to 10:05 yields true.
        /// </summary>
        public bool IsJobOutdated(Job job)
        {
            return Qex
                .ReturnsScalar<int>()
                .WithText(
@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[Jobs] WITH(NOLOCK)
    WHERE [ID] = @id AND [Timestamp] = @timestamp
) THEN 1 ELSE 0 END AS RowExists;
"
                )
                .AddIntParameter("@id", job.ID)
                .AddDateTimeParameter("@timestamp", job.Timestamp)
                .Execute() == 0;
        }

        /// <summary>
        /// Takes the first row the procedure returns, mapped by ParseJobParameter, or null when
        /// there is none.
        /// </summary>
        [Obsolete("This solely used for TAR review processing")]
        public JobParameterEntity QueryJobParameter(int jobParamId)
        {
            var procName = "dbo.JobParameters_Insert";

            return Qex
                .ReturnsCollection(ParseJobParameter)
                .WithText(procName)
                .WithCommandType(CommandType.StoredProcedure)
                .AddIntParameter("@Id", jobParamId)
                .Execute().FirstOrDefault();
        }

        /// <summary>
        /// Leaves Locked and AgentUid unchanged.
        /// </summary>
        public int ResetAttempts(int id)
        {
            return Qex
                .ReturnsNothing()
                .WithText("UPDATE [dbo].[Jobs] SET [Attempts]=0 WHERE [Id]=@id")
                .AddIntParameter("@id", id)
                .Execute();
        }

        /// <summary>
        /// Unlocks the listed jobs, clears their agent and stores the message, with a null message
        /// stored as empty. Attempts is left as it is, so the next GetJob claim raises it again.
        /// </summary>
        public void ResetJobs(IEnumerable<int> jobIds, string errorMessage)
        {
             Qex
                .ReturnsNothing()
                .WithText(@"
UPDATE J
SET J.[ErrorMessage]=@msg, J.[Locked]=0, J.[AgentUid]=''
FROM [dbo].[Jobs] J JOIN @Ids [ids] ON J.[ID] = [ids].[Value]
")
                .AddIntListParameter("@Ids", jobIds)
                .AddStringParameter("@msg", errorMessage ?? string.Empty)
                .Execute();
        }

        /// <summary>
        /// Passes the same values as InsertJobParameter, plus Id, ErrorMessage and Agent; the
        /// scalar result is discarded.
        /// </summary>
        [Obsolete("This solely used for TAR review processing")]
        public void UpdateJobParameter(JobParameterEntity jobParameterObj)
        {
            var procName = "dbo.JobParameters_Update";

            Qex
                .ReturnsScalar<int>()
                .WithText(procName)
                .WithCommandType(CommandType.StoredProcedure)
                .AddIntParameter("@Id", jobParameterObj.Id)
                .AddIntParameter("@JobId", jobParameterObj.JobId)
                .AddIntParameter("@JobParameter", jobParameterObj.JobParamId)
                .AddIntParameter("@Activity", (int)jobParameterObj.Activity)
                .AddStringParameter("@SerializedInput", jobParameterObj.SerializedInput)
                .AddStringParameter("@InputType", jobParameterObj.InputType)
                .AddStringParameter("@SerializedOutput", jobParameterObj.SerializedOutput)
                .AddStringParameter("@OutputType", jobParameterObj.OutputType)
                .AddStringParameter("@ErrorMessage", jobParameterObj.ErrorMessage)
                .AddStringParameter("@Agent", jobParameterObj.Agent)
                .AddIntParameter("@JobState", jobParameterObj.JobState)
                .Execute();
        }

        /// <summary>
        /// Finds locked jobs whose AgentUid is not in runningAgents and releases them through
        /// ResetJobs with an empty message, returning how many were released. Example: locked jobs
        /// held by agents A, B and C with runningAgents {A} gives two reset ids and a return of 2.
        /// Matching uses the collection's own Contains.
        /// </summary>
        public int ValidateQueue(ICollection<string> runningAgents, Activities? activity = null)
        {
            var lockedJobs = Qex.ReturnsCollection(ParseJob)
                .WithText(
@"
SELECT [ID], [Type], [Timestamp], [ProcSessId], [Locked], [AgentUid], [Parameter], [Attempts], [ErrorMessage], [Config]
FROM [dbo].[Jobs]
WHERE [Locked] = 1 
"
                )
                .If(activity.HasValue, c => c
                    .WithText(
@"
SELECT [ID], [Type], [Timestamp], [ProcSessId], [Locked], [AgentUid], [Parameter], [Attempts], [ErrorMessage], [Config]
FROM [dbo].[Jobs]
WHERE [Locked] = 1 
  AND [Type] = @activity"
                    )
                    .AddStringParameter("@activity", activity.ToString())
                )
                .Execute();

            var outOfQueueJobIds = new List<int>();
            foreach (var job in lockedJobs)
            {
                if (!runningAgents.Contains(job.AgentUid))
                {
                    outOfQueueJobIds.Add(job.ID);
                }
            }

            // reset these jobs
            if (outOfQueueJobIds.Any())
            {
                // Skipped for an empty list, so no update runs with an empty id table.
                ResetJobs(outOfQueueJobIds, string.Empty);
            }
            return outOfQueueJobIds.Count;
        }

        /// <summary>
        /// Maps one reader row by column name and parses Type back from its stored enum name.
        /// GetJob's OUTPUT columns carry the same names, so its claimed row is mapped the same way.
        /// </summary>
        private static Job ParseJob(System.Data.Common.DbDataReader reader)
        {
            return new Job
            {
                ID = reader.GetInt32("ID"),
                Type = reader.GetEnumFromString<Activities>("Type"),
                Timestamp = reader.GetDateTime("Timestamp"),
                ProcSessId = reader.GetInt32("ProcSessId"),
                Locked = reader.GetBoolean("Locked"),
                AgentUid = reader.GetString("AgentUid"),
                Parameter = reader.GetInt32("Parameter"),
                Attempts = reader.GetInt32("Attempts"),
                ErrorMessage = reader.GetString("ErrorMessage"),
                Config = reader.GetString("Config"),
            };
        }

        /// <summary>
        /// Activity is cast from its stored integer, matching how InsertJobParameter and
        /// UpdateJobParameter pass it.
        /// </summary>
        [Obsolete("This solely used for TAR review processing")]
        private static JobParameterEntity ParseJobParameter(System.Data.Common.DbDataReader reader)
        {
            return new JobParameterEntity
            {
                Id = reader.GetInt32("Id"), 
                JobId = reader.GetInt32("JobId"),
                JobState = reader.GetInt32("JobState"),
                JobParamId = reader.GetInt32("JobParamId"),
                Activity = (Activities)reader.GetInt32("Activity"),
                SerializedInput = reader.GetString("SerializedInput"),
                InputType = reader.GetString("InputType"),
                SerializedOutput = reader.GetString("SerializedOutput"),
                OutputType = reader.GetString("OutputType"),
                Created = reader.GetDateTime("Created"),
                Updated = reader.GetDateTime("Updated")
            };
        }

        /// <summary>
        /// True when an unlocked GenerateExport job points to an export row with Cancelled = 0.
        /// Jobs whose Parameter matches no export are not counted. The &gt; 0 test relies on the
        /// returned export Id being positive.
        /// </summary>
        private bool IsGenerateExportAvailable()
        {
            var sql = $@"
SELECT TOP 1 e.[Id] 
FROM [dbo].[Jobs] j
    JOIN [dbo].[Exports] e ON j.[Parameter] = e.[Id]
WHERE j.[Locked] = 0 
    AND j.[Type] = '{Activities.GenerateExport.ToString()}'
    AND e.[Cancelled]=0 
";
            return Qex.ReturnsScalar<int>()
                .WithText(sql)
                .Execute() > 0;
        }

    }
}
