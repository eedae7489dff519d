/*
 * Keeps a SQL Server table of file paths awaiting deletion, which agents work through as a queue.
 * Paths are added in batches or singly. GetBatch claims rows by locking them, stamping the agent
 * and counting an attempt. Rows are then deleted, unlocked or reset by id, and ValidateQueue frees
 * locks held by agents no longer running. Session-filtered queries insert a clause at a
 * placeholder only for a positive session id, and add its parameter under the same test.
 */
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using IXVARO.EdaData.Queues;

namespace IXVARO.EdaRepository.CaseRepos.Operations
{
    internal sealed class FileDeleteQueueRepository : IFileDeleteQueueRepository
    {
        /// <summary>
        /// Sits inside the SQL text; it is replaced by QueueByProcSessWhereClause for a positive
        /// session id, or removed otherwise.
        /// </summary>
        private const string QueueByProcSessPlaceholder = "--QueueByProcSessWhereClause--";
        private const string QueueByProcSessWhereClause = "      AND [ProcSessId] = @ProcSessId ";

        private readonly QueryExecutor Qex;

        internal FileDeleteQueueRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// True when an unlocked row with an empty AgentUid exists, limited to procSessId when
        /// positive; the column named IsEmpty then holds 1.
        /// </summary>
        public bool AnyAvailable(int procSessId)
        {
            const string query =
            """

            SELECT CASE WHEN EXISTS ( 
                SELECT 1 
                FROM [dbo].[FileDeleteQueue] a WITH(NOLOCK) 
                WHERE [Locked]=0
                  AND [AgentUid] = '' --QueueByProcSessWhereClause--
            ) THEN 1 ELSE 0 END AS IsEmpty;

            """;

            var transformed = query 
                .Replace(QueueByProcSessPlaceholder, procSessId > 0 ? QueueByProcSessWhereClause : "");

            return Qex.ReturnsScalar<int>()
                .WithText(transformed)
                .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
                .Execute() > 0;
        }
        public bool AnyInQueue()
        {
            const string query =
            """

            SELECT CASE WHEN EXISTS ( 
                SELECT 1 
                FROM [dbo].[FileDeleteQueue] a WITH(NOLOCK) 
            ) THEN 1 ELSE 0 END AS IsEmpty;

            """;

            return Qex.ReturnsScalar<int>()
                .WithText(query)
                .Execute() > 0;
        }

        public void Dequeue(int id)
        {
            const string query = "DELETE FROM [dbo].[FileDeleteQueue] WHERE [Id]=@Id";
            Qex.ReturnsNothing().WithText(query).AddIntParameter("@Id", id).Execute();
        }

        public void DequeueAll(IEnumerable<FileDeleteQueueItem> items)
        {
            // For items with ids 3, 7 and 9 the statement ends IN (3,7,9).
            var ids = string.Join(",", items.Select(x => x.Id));
            var query = $"DELETE FROM [dbo].[FileDeleteQueue] WHERE [Id] IN ({ids})";
            Qex.ReturnsNothing().WithText(query).Execute();
        }

        public int Enqueue(IEnumerable<string> paths, FileDeleteType deleteType, int procSessId, bool sortPathDescending)
        {
            var query =
            $"""

            INSERT INTO [dbo].[FileDeleteQueue] ([Path], [DeleteType], [ProcSessId]) 
            SELECT [Value], @deleteType, @procSessId
            FROM @paths {(sortPathDescending ? " order by [Value] desc " : "")}
            """;

            var nonQueryExecutor = Qex.ReturnsNothing()
                .WithText(query)
                .AddIntParameter("@deleteType", (int)deleteType)
                .AddIntParameter("@procSessId", procSessId);

            int result = 0;
            foreach(var b in paths.Batch(1000))
            {
                result += nonQueryExecutor.AddOrUpdateStringListParameter("@paths", b).Execute();
            }
            return result;
        }

        public int EnqueueSingle(string path, FileDeleteType deleteType, int procSessId)
        {
            // OUTPUT INSERTED.[Id] makes the scalar result the new row's id.
            const string query = "INSERT INTO [dbo].[FileDeleteQueue] ([Path], [DeleteType], [ProcSessId]) OUTPUT INSERTED.[Id] VALUES (@path, @deleteType, @procSessId)";

            return Qex.ReturnsScalar<int>()
                .WithText(query)
                .AddStringParameter("@path", path)
                .AddIntParameter("@deleteType", (int)deleteType)
                .AddIntParameter("@procSessId", procSessId)
                .Execute();
        }

        /// <summary>
        /// A single UPDATE over a TOP CTE claims up to batchSize unlocked rows in Id order, locks
        /// them, sets agentUid and raises Attempts by one, and OUTPUT returns the updated rows.
        /// Unlike AnyAvailable, it ignores AgentUid. With batchSize 50 and procSessId 0, the 50
        /// lowest-Id unlocked rows of any session are claimed.
        /// </summary>
        public ICollection<FileDeleteQueueItem> GetBatch(int batchSize, string agentUid, int procSessId)
        {
            var query =
            $"""
    
            ;WITH CTE ([Id], [Path], [DeleteType], [Locked], [AgentUid], [Attempts], [ProcSessId])
            AS 
            ( 
            	SELECT TOP {batchSize} [Id], [Path], [DeleteType], [Locked], [AgentUid], [Attempts], [ProcSessId]
            	FROM [dbo].[FileDeleteQueue] 
            	WHERE [Locked]=0 --QueueByProcSessWhereClause--
                ORDER BY [Id]
            ) 
            UPDATE CTE
            SET [Locked]=1, [AgentUid]=@agentUid, [Attempts]=[Attempts] + 1
            OUTPUT INSERTED.[Id], INSERTED.[Path], INSERTED.[DeleteType], INSERTED.[Locked], INSERTED.[AgentUid], INSERTED.[Attempts], INSERTED.[ProcSessId]

            """;
            var transformedQuery = query
                .Replace(QueueByProcSessPlaceholder, procSessId > 0 ? QueueByProcSessWhereClause : "");

            return Qex.ReturnsCollection(ParseFileDeleteQueueItem)
                .WithText(transformedQuery)
                .AddStringParameter("@agentUid", agentUid)
                .WithEstimatedNumberReturnedRows(batchSize)
                .If(procSessId > 0, c=>c.AddIntParameter("@ProcSessId", procSessId))
                .Execute();
        }

        public int GetCountOfQueuedItems()
        {
            string query = "SELECT COUNT(0) FROM [dbo].[FileDeleteQueue] WITH(NOLOCK)";
            return Qex.ReturnsScalar<int>().WithText(query).Execute();
        }

        /// <summary>
        /// Sets Attempts on one row, zero by default, and leaves the lock and agent unchanged.
        /// </summary>
        public void ResetAttempts(int id, int toValue = 0)
        {
            string query = "UPDATE [dbo].[FileDeleteQueue] SET [Attempts] = @toValue WHERE [Id] = @id";
            Qex.ReturnsNothing().WithText(query).AddIntParameter("@id", id).AddIntParameter("@toValue", toValue).Execute();
        }

        /// <summary>
        /// Clears only the lock; AgentUid stays set, unlike the release in ValidateQueue.
        /// </summary>
        public void Unlock(int id)
        {
            string query = "UPDATE [dbo].[FileDeleteQueue] SET [Locked] = 0 WHERE [Id] = @id";
            Qex.ReturnsNothing().WithText(query).AddIntParameter("@id", id).Execute();
        }

        public int ValidateQueue(IEnumerable<string> runningAgents)
        {
            const string agentsQuery = """

            SELECT DISTINCT [AgentUid] 
            FROM [dbo].[FileDeleteQueue] 
            WHERE [Locked] = 1
            """;

            var dbAgentsNames = Qex.ReturnsCollection<string>().WithText(agentsQuery).Execute();
            if (dbAgentsNames.Count == 0)
                return 0;

            var deadAgentsNames = dbAgentsNames.Except(runningAgents).ToList();
            // An empty dead list becomes one empty string, so the list parameter is never empty
            // and the update then matches only locked rows with an empty AgentUid.
            if (deadAgentsNames.Count == 0)
                deadAgentsNames.Add("");
            const string query =
            """

            UPDATE [dbo].[FileDeleteQueue] 
            SET [Locked]=0, [AgentUid]='' 
            WHERE [Locked]=1
                AND [AgentUid] IN (SELECT [Value] FROM @deadAgents); 
            SELECT @@ROWCOUNT
            """;

            return Qex.ReturnsScalar<int>().WithText(query).AddOrUpdateStringListParameter("@deadAgents", deadAgentsNames).Execute();
        }

        /// <summary>
        /// Maps one OUTPUT row by column name; DeleteType is read as a byte, then cast.
        /// </summary>
        private static FileDeleteQueueItem ParseFileDeleteQueueItem(System.Data.Common.DbDataReader reader)
        {
            return new FileDeleteQueueItem
            {
                Id = reader.GetInt32("Id"),
                Path = reader.GetString("Path"),
                DeleteType = (FileDeleteType)reader.GetByte("DeleteType"),
                Locked = reader.GetBoolean("Locked"),
                AgentUid = reader.GetString("AgentUid"),
                Attempts = reader.GetInt32("Attempts"),
                ProcSessId = reader.GetInt32("ProcSessId")
            };
        }
    }
}
