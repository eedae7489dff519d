/*
 * Reads and writes rows of the [dbo].[EdaAgents] table through one shared QueryExecutor. Each
 * public method builds a single parameterized SQL statement with a fluent chain: a ReturnsScalar,
 * ReturnsCollection or ReturnsNothing call, then WithText, the parameter adds, and finally
 * Execute. Existence checks return 1 or 0 from CASE WHEN EXISTS, and the result is compared with
 * zero to give a bool. Cancelling only raises the [Cancel] flag, which IsCancelled reads back,
 * while StopAgents clears [Running] instead. Full rows are mapped by ParseEdaAgent, so every
 * SELECT feeding it must list the columns it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Management;

namespace IXVARO.EdaRepository.Management
{
    /// <summary>
    /// Holds no state besides the executor, so concurrent calls share only that object.
    /// </summary>
    internal sealed class EdaAgentRepository : IEdaAgentRepository
    {
        /// <summary>
        /// Used by every method to build and run its statement.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal EdaAgentRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// Looks across all services and cases; EXISTS stops at the first row with Running = 1, so
        /// the scalar is 0 or 1 and "&gt; 0" turns it into a bool.
        /// </summary>
        public bool AnyAgentsRunning()
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaAgents] 
    WHERE [Running] = 1
) THEN 1 ELSE 0 END AS [AgentRunning];
")
                .Execute() > 0;
        }

        /// <summary>
        /// Same existence test, limited to agents registered under one service.
        /// </summary>
        public bool AnyAgentsRunning(string serviceUid)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaAgents] 
    WHERE [ServiceUid] = @serviceUid AND [Running] = 1
) THEN 1 ELSE 0 END AS [AgentRunning];
")
                .AddStringParameter("@serviceUid", serviceUid)
                .Execute() > 0;
        }

        /// <summary>
        /// Same existence test, limited to agents working on one case.
        /// </summary>
        public bool AnyAgentsRunningInCase(string caseUuid)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaAgents]
    WHERE [CaseUuid] = @caseUuid AND [Running] = 1
) THEN 1 ELSE 0 END AS [AgentRunning];
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute() > 0;
        }

        /// <summary>
        /// An empty list returns false without a round trip, since the inner join against an empty
        /// list parameter could match nothing. Otherwise the enum values go to the database as ints
        /// and are joined to [AgentProcess]. For example, blocking values 3 and 5 and a running
        /// agent of the case with AgentProcess 5 give 1, so the result is true.
        /// </summary>
        public bool AnyBlockingActivitiesRunning(string caseUuid, IEnumerable<Activities> blockingActivites)
        {
            if (blockingActivites.IsEmpty())
            {
                return false;
            }

            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaAgents] a
    INNER JOIN @blocking b ON b.[Value] = a.[AgentProcess]
    WHERE a.[CaseUuid] = @caseUuid AND a.[Running] = 1
) THEN 1 ELSE 0 END AS [BlockingActivityRunning];
")
                .AddStringParameter("@caseUuid", caseUuid)
                .AddIntListParameter("@blocking", blockingActivites.Select(x => (int)x))
                .Execute() > 0;
        }

        /// <summary>
        /// Only raises the flag and stamps LastUpdated; the row stays Running until the agent
        /// stops. An unknown uid matches no rows.
        /// </summary>
        public void CancelAgent(string agentUid)
        {
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[EdaAgents] 
SET [LastUpdated] = GETUTCDATE(), [Cancel] = 1 
WHERE [Uid] = @uid
")
                .AddStringParameter("@uid", agentUid)
                .Execute();
        }

        /// <summary>
        /// Flags every agent of the service, running or not, and leaves [Running] unchanged.
        /// </summary>
        public void CancelAllAgents(string serviceUid)
        {
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[EdaAgents] 
SET [Cancel] = 1, [LastUpdated] = GetUtcDate() 
WHERE [ServiceUid] = @Uid
")
                .AddStringParameter("@Uid", serviceUid)
                .Execute();
        }

        /// <summary>
        /// Aggregates over running agents of one activity that report a positive throughput: the
        /// slowest throughput and the total containers processed. For example, rows with throughput
        /// 12.5 and 8.0 and processed counts 100 and 250 give Throughput 8.0 and ContainerProcessed
        /// 350. With no matching rows, MIN and SUM still return one row of NULLs.
        /// </summary>
        public AgentProgressInfo CurrentThroughput(Activities process)
        {
            // Passes 0 as the fallback argument for both aggregate columns, which can be NULL when
            // no agent qualifies.
            AgentProgressInfo ParseAgentProgressInfo(System.Data.Common.DbDataReader r)
            {
                return new AgentProgressInfo
                {
                    Throughput = r.GetDouble("MinThroughput", 0d),
                    ContainerProcessed = r.GetInt64("SumContainerProcessed", 0L)
                };
            }

            return Qex.ReturnsScalar<AgentProgressInfo>(ParseAgentProgressInfo)
                .WithText(@"
SELECT MIN([Throughput]) AS [MinThroughput], SUM([ContainerProcessed]) AS [SumContainerProcessed]
FROM [dbo].[EdaAgents] WITH(NOLOCK)
WHERE [AgentProcess] = @process
    AND [Running] = 1
    AND [Throughput] > 0
")
                .AddIntParameter("@process", (int)process)
                .Execute();
        }

        /// <summary>
        /// Reads from the activity view rather than the agents table. CaseUuid is copied from the
        /// argument rather than read from the row. NOLOCK lets the read see uncommitted rows.
        /// </summary>
        public IEnumerable<EdaAgentInfo> GetAgentInfo(string caseUuid)
        {
            return Qex.ReturnsCollection<EdaAgentInfo>(r =>
            {
                return new EdaAgentInfo
                {
                    CaseUuid = caseUuid,
                    Agent = r.GetString("Agent"),
                    Machine = r.GetString("Machine"),
                    Activity = r.GetString("Activity"),
                    StartTime = r.GetDateTime("StartTime", DateTime.MinValue),
                    FileName = r.GetStringNullable("FileName"),
                    FileSize = r.GetInt64("FileSize", 0),
                    Attempts = r.GetInt32("Attempts", 0),
                };
            })
                .WithText(@"
SELECT [Agent], [Machine], [Activity], [StartTime], [FileName], [FileSize], [Attempts]
FROM [dbo].[AgentActivity_View] WITH (NOLOCK)
WHERE [CaseUuid] = @caseId
")
                .AddStringParameter("@caseId", caseUuid)
                .Execute();
        }

        /// <summary>
        /// Includes agents that have stopped, as long as they were never flagged for cancel.
        /// </summary>
        public ICollection<EdaAgent> GetAllNonCancelledAgentsForCase(string caseUuid)
        {
            return Qex.ReturnsCollection<EdaAgent>(ParseEdaAgent)
                .WithText(@"
SELECT [Uid], [ServiceUid], [Running], [AgentProcess], [CaseUuid], [Pid], [SessionId], [LastUpdated], [Cancel], [CancelReason], [Throughput], [ContainerProcessed], [CurrentFile], 
    [CurrentFileStart], [CurrentFileSize], [RetryCount], [AgentProcessDetail]
FROM [dbo].[EdaAgents] 
WHERE [CaseUuid] = @caseUuid AND [Cancel] = 0
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        /// <summary>
        /// A null or empty list gives 0 without querying. The count covers every agent row of the
        /// listed cases, whatever its Running or Cancel state. Because it joins against the list, a
        /// case uuid listed twice counts its agents twice: 3 agents give 6.
        /// </summary>
        public int GetCountOfAgents(IEnumerable<string> caseUuids)
        {
            if (caseUuids.IsNullOrEmpty())
            {
                return 0;
            }

            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT COUNT(*)
FROM [dbo].[EdaAgents] a
INNER JOIN @caseUuids ids ON ids.[Value] = a.[CaseUuid]
")
                .AddStringListParameter("@caseUuids", caseUuids, maxLength: 4000)
                .Execute();
        }

        /// <summary>
        /// Returns one entry per running agent, so an activity run by several agents appears
        /// several times.
        /// </summary>
        public ICollection<Activities> GetRunningActivitiesForCase(string caseUuid)
        {
            return Qex.ReturnsCollection<Activities>(r => (Activities)r.GetInt32("AgentProcess"))
                .WithText(@"
SELECT [AgentProcess]
FROM [dbo].[EdaAgents] 
WHERE [CaseUuid] = @caseUuid AND [Running] = 1
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }

        /// <summary>
        /// Returns full rows for the case's running agents, mapped by ParseEdaAgent.
        /// </summary>
        public ICollection<EdaAgent> GetRunningAgents(string caseUuid)
        {
            return Qex.ReturnsCollection<EdaAgent>(ParseEdaAgent)
                .WithText(@"
SELECT [Uid], [ServiceUid], [Running], [AgentProcess], [CaseUuid], [Pid], [SessionId], [LastUpdated], [Cancel], [CancelReason], [Throughput], [ContainerProcessed], [CurrentFile], 
    [CurrentFileStart], [CurrentFileSize], [RetryCount], [AgentProcessDetail]
FROM [dbo].[EdaAgents] 
WHERE [CaseUuid] = @caseUuid AND [Running] = 1
")
                .AddStringParameter("@caseUuid", caseUuid)
                .Execute();
        }
        
        /// <summary>
        /// This overload narrows the search to one activity and returns only the agent Uids.
        /// </summary>
        public ICollection<string> GetRunningAgents(string caseUuid, Activities activity)
        {
            return Qex.ReturnsCollection<string>()
                .WithText(@"
SELECT [Uid] 
FROM [dbo].[EdaAgents] 
WHERE [CaseUuid] = @caseUuid AND [AgentProcess] = @activity AND [Running] = 1
")
                .AddStringParameter("@caseUuid", caseUuid)
                .AddIntParameter("@activity", (int)activity)
                .Execute();
        }

        /// <summary>
        /// Same full-row read as the case overload, filtered by service instead.
        /// </summary>
        public ICollection<EdaAgent> GetRunningAgentsForService(string serviceUid)
        {
            return Qex.ReturnsCollection<EdaAgent>(ParseEdaAgent)
                .WithText(@"
SELECT [Uid], [ServiceUid], [Running], [AgentProcess], [CaseUuid], [Pid], [SessionId], [LastUpdated], [Cancel], [CancelReason], [Throughput], [ContainerProcessed], [CurrentFile], 
    [CurrentFileStart], [CurrentFileSize], [RetryCount], [AgentProcessDetail]
FROM [dbo].[EdaAgents] 
WHERE [ServiceUid] = @serviceUid AND [Running] = 1
")
                .AddStringParameter("@serviceUid", serviceUid)
                .Execute();
        }

        /// <summary>
        /// Works as an upsert. The INSERT is tried first, and any error inside TRY, such as a
        /// duplicate Uid, falls to CATCH. CATCH overwrites the existing row, clearing Cancel,
        /// throughput, counters and file fields. The final SELECT reads the row back by Uid, so the
        /// caller gets the stored state. The two UTC timestamps come from separate DateTime.UtcNow
        /// reads and can differ slightly. The INSERT leaves SessionId, CancelReason and
        /// AgentProcessDetail unset.
        /// </summary>
        public EdaAgent InitializeAgent(string agentUid, string serviceUid, string caseUuid, Activities activity, bool running, int pid)
        {
            return Qex.ReturnsScalar<EdaAgent>(ParseEdaAgent)
                .WithText(@"
BEGIN TRY
    INSERT INTO [dbo].[EdaAgents]
           ([Uid], [ServiceUid], [CaseUuid], [AgentProcess], [LastUpdated], [Cancel], [Running], [Pid], [Throughput], [ContainerProcessed], [CurrentFileStart], [CurrentFile], [CurrentFileSize], [RetryCount])
    VALUES (@uid,  @serviceUid,  @caseUuid,  @agentProcess,  @lastUpdated,   0,       @running,  @pid,   0,            0,                   @currentFileStart,   NULL,          NULL,              NULL)
END TRY
BEGIN CATCH
    UPDATE [dbo].[EdaAgents]
    SET [ServiceUid] = @serviceUid, [CaseUuid] = @caseUuid, [AgentProcess] = @agentProcess, [LastUpdated] = @lastUpdated, [Cancel] = 0, [Running] = @running, [Pid] = @pid,
        [Throughput] = 0, [ContainerProcessed] = 0, [CurrentFileStart] = @currentFileStart, [CurrentFile] = NULL, [CurrentFileSize] = NULL, [RetryCount] = NULL
    WHERE [Uid] = @uid
END CATCH;
SELECT [Uid], [ServiceUid], [Running], [AgentProcess], [CaseUuid], [Pid], [SessionId], [LastUpdated], [Cancel], [CancelReason], [Throughput], [ContainerProcessed], [CurrentFile], 
    [CurrentFileStart], [CurrentFileSize], [RetryCount], [AgentProcessDetail]
FROM [dbo].[EdaAgents] 
WHERE [Uid] = @uid
")
                .AddStringParameter("@uid", agentUid)
                .AddStringParameter("@serviceUid", serviceUid)
                .AddStringParameter("@caseUuid", caseUuid)
                .AddIntParameter("@agentProcess", (int)activity)
                .AddDateTimeParameter("@lastUpdated", DateTime.UtcNow)
                .AddBoolParameter("@running", running)
                .AddIntParameter("@pid", pid)
                .AddDateTimeParameter("@currentFileStart", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Also false when no agent has this uid.
        /// </summary>
        public bool IsCancelled(string agentUid)
        {
            return Qex.ReturnsScalar<int>()
                .WithText(@"
SELECT CASE WHEN EXISTS ( 
    SELECT 1 
    FROM [dbo].[EdaAgents]
    WHERE [Uid] = @agentUid AND [Cancel] = 1
) THEN 1 ELSE 0 END AS [IsCancelled];
")
                .AddStringParameter("@agentUid", agentUid)
                .Execute() > 0;
        }

        /// <summary>
        /// Will examine the highest priority case in the system and cancel all non prioritized agents
        /// </summary>
        public void RePrioritizeRunningAgents()
        {
            // TOP 1 with an ascending ORDER BY picks the qualifying case with the smallest
            // positive WorkPriority number: given priorities 3 and 1, the case at 1 is kept. Every
            // running agent of any other case gets Cancel = 1, while LastUpdated is left
            // unchanged. If no case qualifies, the derived table is empty and nothing is updated.
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[EdaAgents]
SET [Cancel] = 1
FROM (
    SELECT TOP 1 [Uuid]
    FROM [dbo].[EdaCaseListings]
    WHERE [WorkPending] = 1 AND [Suspended] = 0 AND [WorkPriority] > 0
    ORDER BY [WorkPriority]
) [HighestPriorityCaseUuid]
INNER JOIN [dbo].[EdaAgents] ON [dbo].[EdaAgents].[CaseUuid] <> [HighestPriorityCaseUuid].[Uuid]
WHERE [Running] = 1
")
                .Execute();
        }

        /// <summary>
        /// A null or empty list returns without querying. Clears Running but leaves Cancel as it
        /// is.
        /// </summary>
        public void StopAgents(IEnumerable<string> agentUids)
        {
            if (agentUids.IsNullOrEmpty())
            {
                return;
            }

            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[EdaAgents]
SET [Running] = 0, [LastUpdated] = @newLastUpdated
WHERE [Uid] IN (SELECT [Value] FROM @agentUids)
")
                .AddStringListParameter("@agentUids", agentUids, maxLength: 4000)
                .AddDateTimeParameter("@newLastUpdated", DateTime.UtcNow)
                .Execute();
        }

        /// <summary>
        /// Builds the SET clause from the agent's fields. LastUpdated is always set, and other
        /// columns only when the agent carries a value, so omitted columns keep their stored
        /// values. Parameters are added before the text, which is attached last with WithText.
        /// </summary>
        public void UpdateAgent(EdaAgent agent)
        {
            var ex = Qex.ReturnsNothing()
                .AddStringParameter("@uid", agent.Uid);
            var sb = new StringBuilder(@"
UPDATE [dbo].[EdaAgents] 
SET [LastUpdated]=GETUTCDATE()
");
            // Both columns depend on throughput, so ContainerProcessed is not written when
            // Throughput is 0 or negative.
            if (agent.Throughput > 0)
            {
                sb.AppendLine(", [Throughput]=@throughput, [ContainerProcessed]=@bytesProcessed");
                ex.AddDoubleParameter("@throughput", agent.Throughput)
                    .AddLongParameter("@bytesProcessed", agent.ContainerProcessed);
            }
            // The file start is written with the file name and may be null.
            if (agent.CurrentFile != null)
            {
                sb.AppendLine(", [CurrentFile]=@currentFile, [CurrentFileStart]=@currentFileStart");
                ex.AddStringParameter("@currentFile", agent.CurrentFile)
                    .AddDateTimeNullableParameter("@currentFileStart", agent.CurrentFileStart);
            }

            if (agent.CurrentFileSize.HasValue)
            {
                sb.AppendLine(", [CurrentFileSize]=@currentFileSize");
                ex.AddLongParameter("@currentFileSize", agent.CurrentFileSize.Value);
            }

            if (agent.RetryCount.HasValue)
            {
                sb.AppendLine(", [RetryCount]=@retryCount");
                ex.AddIntParameter("@retryCount", agent.RetryCount.Value);
            }

            // The leading space keeps WHERE apart from the last appended SET line.
            sb.Append(" WHERE [Uid]=@uid");
            ex.WithText(sb.ToString()).Execute();
        }

        /// <summary>
        /// Reads columns by name, so every SELECT passed here must return all of them. SessionId,
        /// CancelReason and AgentProcessDetail are read with non-nullable getters, unlike the file
        /// and retry columns.
        /// </summary>
        private static EdaAgent ParseEdaAgent(System.Data.Common.DbDataReader r)
        {
            return new EdaAgent
            {
                Uid = r.GetString("Uid"),
                ServiceUid = r.GetString("ServiceUid"),
                Running = r.GetBoolean("Running"),
                Activity = (Activities)r.GetInt32("AgentProcess"),
                CaseUuid = r.GetString("CaseUuid"),
                Pid = r.GetInt32("Pid"),
                SessionId = r.GetInt32("SessionId"),
                LastUpdated = r.GetDateTime("LastUpdated"),
                Cancel = r.GetBoolean("Cancel"),
                CancelReason = r.GetInt32("CancelReason"),
                Throughput = r.GetDouble("Throughput"),
                ContainerProcessed = r.GetInt64("ContainerProcessed"),
                CurrentFile = r.GetStringNullable("CurrentFile"),
                CurrentFileStart = r.GetDateTimeNullable("CurrentFileStart"),
                CurrentFileSize = r.GetInt64Nullable("CurrentFileSize"),
                RetryCount = r.GetInt32Nullable("RetryCount"),
                AgentProcessDetail = r.GetString("AgentProcessDetail"),
            };
        }
    }
}
