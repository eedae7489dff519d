using System;
using System.Collections.Generic;
using System.Linq;
using Moq;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Sql.SqlServer;
using VELMELIA.WorkflowEngine.Common;
using Xunit;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Tests
{
    /// <summary>
    /// Checks that history inserts are split into commands under SQL Server's 2100-parameter limit.
    /// </summary>
    public class HistoryBatchTests
    {
        [Fact]
        public void AddHistoryEntries_splits_a_large_batch_into_commands_the_server_accepts()
        {
            var parameterCounts = new List<int>();
            var database = new Mock<ICrudDatabase>();
            database.Setup(x => x.ParameterCreator).Returns(new SqlServerParameterCreator());
            // Each executed query records its parameter count, so the batches can be measured
            // without a server.
            database.Setup(x => x.ExecuteNonQuery(It.IsAny<Query>()))
                    .Callback<Query>(q => parameterCounts.Add(q.Parameters.Count)).Returns(1);
            var qex = QueryStart.WithDatabase(database.Object);
            var now = DateTime.UtcNow;
            // 300 rows of each kind at 10 to 16 parameters per row would need 3000 to 4800
            // parameters in one command.
            var rows = Enumerable.Range(1, 300).ToList();

            new TaskHistoryDatabaseRepository(qex).AddHistoryEntries(rows.Select(i => new TaskHistoryData(
                new TaskId(i), new WorkflowId(1), new TaskDefinitionId(2), new StepSequence(1), "ws", "1.0", "", now, now,
                TaskWorkStatus.Completed, "", 0, 1, "", "Extract", "Import")));
            new TaskInstanceHistoryDatabaseRepository(qex).AddHistoryEntries(rows.Select(i => new TaskInstanceHistoryData(
                new TaskInstanceId(i), new TaskId(1), now, now, TaskWorkStatus.Completed, "", true, "server", 42, "Extract")));
            new WorkflowHistoryDatabaseRepository(qex).AddHistoryEntries(rows.Select(i => new WorkflowHistoryData(
                new WorkflowId(i), new WorkflowDefinitionId(4), WorkflowId.NotChildWorkflowId, new StepSequence(1), "ws",
                WorkflowStatus.Completed, now, now, 1, new List<AgentApplicationVersionId>(), "", "Import", "")));

            // A command carries at most 2100 parameters, and every row of each batch is sent.
            Assert.All(parameterCounts, count => Assert.InRange(count, 1, 2098));
            // Per row: 16 parameters for task history, 10 for task instance history and 13 for
            // workflow history, so 300 × 39 = 11,700 in all.
            Assert.Equal(300 * (16 + 10 + 13), parameterCounts.Sum());
        }
    }
}
