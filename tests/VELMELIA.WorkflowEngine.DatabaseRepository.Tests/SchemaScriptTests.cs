using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Moq;
using VELMELIA.WorkflowEngine.Common;
using Xunit;

namespace VELMELIA.WorkflowEngine.DatabaseRepository.Tests
{
    /// <summary>
    /// Checks the embedded creation script and the workspace-hold row reader by reflection on
    /// private members.
    /// </summary>
    public class SchemaScriptTests
    {
        /// <summary>
        /// Covers both instance and static private members, so both helpers can be found by name.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        [Fact]
        public async Task CreateScriptIsEmbeddedAndSplitIntoBatches()
        {
            // The administrator reads the embedded script and splits it on GO as CreateDatabaseAsync
            // does before sending each batch; no server is needed up to there.
            var provider = new Mock<IDatabaseRepositoryProvider> { DefaultValue = DefaultValue.Mock };
            // DefaultValue.Mock makes the provider's members return mocks. A null first argument
            // is enough because no database is contacted.
            var admin = new RepositoryDatabaseAdministrator(null, provider.Object);
            var script = await (Task<string>)typeof(RepositoryDatabaseAdministrator).GetMethod("GetDbResourceContentsAsync", Private).Invoke(admin, null);
            // ParseScript is static, hence the null target. Blank batches, such as one after a
            // trailing GO, are dropped before counting.
            var batches = ((IEnumerable<string>)typeof(RepositoryDatabaseAdministrator).GetMethod("ParseScript", Private).Invoke(null, new object[] { script }))
                .Where(b => b.Trim().Length > 0).ToList();

            // Adding or merging GO batches in the script changes this count.
            Assert.Equal(7, batches.Count);
            Assert.Contains("CREATE TYPE [dbo].[IntList]", batches[0]);
            // The enum tables CreateDatabaseAsync fills, and the schema version ValidateDatabaseVersion accepts.
            foreach (var table in new[] { "WorkspaceStatusEnum", "WorkflowStatusEnum", "TaskWorkStatusEnum", "FailedTaskActionEnum", "WorkflowTypeEnum" })
                Assert.Contains($"CREATE TABLE [dbo].[{table}]", script);
            Assert.Contains("VALUES ( N'WorkflowDataSchemaVersion', N'1' )", script);
        }

        [Fact]
        public void WorkspaceHoldRowReadsHoldAppliedColumn()
        {
            var table = new DataTable();
            table.Columns.Add("Workspace", typeof(string));
            table.Columns.Add("Status", typeof(byte));
            table.Columns.Add("HoldApplied", typeof(bool));
            table.Columns.Add("LastUpdate", typeof(DateTime));
            // Status is a byte column here, as the reader is given it.
            table.Rows.Add("case1", (byte)1, true, new DateTime(2024, 1, 2));
            using (var reader = table.CreateDataReader())
            {
                reader.Read();
                var hold = (WorkspaceHold)typeof(WorkspaceHoldDatabaseRepository).GetMethod("ParseWorkspaceHold", Private).Invoke(null, new object[] { reader });
                Assert.Equal("case1", hold.Workspace);
                Assert.True(hold.HoldApplied);
            }
        }
    }
}
