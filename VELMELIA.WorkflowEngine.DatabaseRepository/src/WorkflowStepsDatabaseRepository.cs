/*
 * Keeps the ordered steps of each workflow definition as rows of the WorkflowSteps table, each
 * keyed by workflow definition ID and Sequence position, running its SQL through a QueryExecutor.
 * Each public operation has a synchronous form that hands off to its async counterpart. Adding
 * appends a row after the workflow's highest Sequence, and removing deletes one row and closes the
 * gap. Moving a step first opens a slot with ShiftSubsequentStepsLaterAsync, then renumbers the
 * row, then closes its old slot with ShiftSubsequentStepsSoonerAsync. Add and remove write an
 * audit log entry once their SQL has run.
 */
#region

using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.Logging;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

#endregion

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    /// <summary>
    /// Sequence values within one workflow are treated as a gap-free run starting at 1; the shift
    /// helpers renumber every row at or after a position in a single UPDATE, and the moves land on
    /// the intended position only when that run is contiguous.
    /// </summary>
    internal sealed class WorkflowStepsDatabaseRepository : IWorkflowStepsRepository
    {
        /// <summary>
        /// Prepended to every audit message written here, so these entries can be told apart in the
        /// shared audit log.
        /// </summary>
        private const string AuditLogPrefix = "[WorkflowSteps] ";
        private const string WorkflowStepsColumns = "[WorkflowDefinitionId], [Sequence], [StepDefinitionId], [IsBlocking], [IsWorkflowStep]";
        private readonly IAuditLogRepository AuditLog;
        /// <summary>
        /// Builds and executes every SQL command in this class; each call starts a fresh builder
        /// chain of text, parameters and ExecuteAsync.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal WorkflowStepsDatabaseRepository(
            QueryExecutor qex, IAuditLogRepository auditLogRepository)
        {
            Qex = qex;
            AuditLog = auditLogRepository;
        }

        #region Public members

        /// <summary>
        /// Hands off to AddWorkflowStepAsync through Task.Run and the RunSync extension.
        /// </summary>
        public void AddWorkflowStep(WorkflowStepsData workflowStepsData)
        {
            Task.Run(() => AddWorkflowStepAsync(workflowStepsData)).RunSync();
        }

        public async Task AddWorkflowStepAsync(
            WorkflowStepsData workflowStepsData)
        {
            // The new step always goes to the end, and the Sequence carried by workflowStepsData
            // is ignored. COALESCE turns an empty workflow's NULL maximum into 0, so the first
            // step gets 1; a workflow holding steps 1 to 3 gets 4.
            var maximumStepNumber =
                await Qex.ReturnsScalar<int>()
                    .WithText(
                        "\r\nSELECT COALESCE(MAX([Sequence]), 0) \r\nFROM [dbo].[WorkflowSteps] \r\nWHERE [WorkflowDefinitionId] = @workflowDefinitionId\r\n")
                    .AddIntParameter(
                        "@workflowDefinitionId",
                        (int)workflowStepsData.WorkflowDefinitionId)
                    .ExecuteAsync().ConfigureAwait(false) + 1;
            // The row is inserted with the computed Sequence, and the remaining columns are copied
            // from workflowStepsData.
            await Qex.ReturnsNothing()
                .WithText(
                    "\r\nINSERT INTO [dbo].[WorkflowSteps] ([WorkflowDefinitionId], [Sequence], [StepDefinitionId], [IsBlocking], [IsWorkflowStep]) \r\nVALUES (@workflowDefinitionId, @sequence, @stepDefinitionId, @isBlocking, @isWorkflowStep\r\n)\r\n")
                .AddIntParameter(
                    "@workflowDefinitionId",
                    (int)workflowStepsData.WorkflowDefinitionId)
                .AddIntParameter("@sequence", maximumStepNumber)
                .AddIntParameter(
                    "@stepDefinitionId",
                    (int)workflowStepsData.StepDefinitionId)
                .AddBoolParameter("@isBlocking", workflowStepsData.IsBlocking)
                .AddBoolParameter(
                    "@isWorkflowStep",
                    workflowStepsData.IsWorkflowStep)
                .ExecuteAsync().ConfigureAwait(false);
            // Logged only after the insert returns, using the string form of workflowStepsData.
            await AuditLog.AddLogEntryAsync(
                $"{AuditLogPrefix}Added Workflow step: {workflowStepsData}");
        }

        public ICollection<WorkflowStepsData> GetAllWorkflowSteps()
        {
            return Task.Run(GetAllWorkflowStepsAsync).RunSync();
        }

        /// <summary>
        /// Returns the steps of every workflow; the query has no ORDER BY, so callers should not
        /// rely on row order.
        /// </summary>
        public async Task<ICollection<WorkflowStepsData>>
            GetAllWorkflowStepsAsync()
        {
            return await Qex
                .ReturnsCollection(ParseWorkflowStepsData)
                .WithText(
                    "SELECT [WorkflowDefinitionId], [Sequence], [StepDefinitionId], [IsBlocking], [IsWorkflowStep] FROM [dbo].[WorkflowSteps]")
                .ExecuteAsync().ConfigureAwait(false);
        }

        public ICollection<WorkflowStepsData> GetWorkflowSteps(
            WorkflowDefinitionId workflowDefinitionId)
        {
            return Task.Run(() => GetWorkflowStepsAsync(workflowDefinitionId))
                .RunSync();
        }

        /// <summary>
        /// Limited to one workflow definition, with no ORDER BY, so sort by Sequence if order
        /// matters.
        /// </summary>
        public async Task<ICollection<WorkflowStepsData>> GetWorkflowStepsAsync(
            WorkflowDefinitionId workflowDefinitionId)
        {
            return await Qex
                .ReturnsCollection(ParseWorkflowStepsData)
                .WithText(
                    "SELECT [WorkflowDefinitionId], [Sequence], [StepDefinitionId], [IsBlocking], [IsWorkflowStep] FROM [dbo].[WorkflowSteps] WHERE [WorkflowDefinitionId] = @workflowDefinitionId")
                .AddIntParameter(
                    "@workflowDefinitionId",
                    (int)workflowDefinitionId)
                .ExecuteAsync().ConfigureAwait(false);
        }

        public void RemoveWorkflowStep(WorkflowDefinitionId workflowDefinitionId, StepSequence stepNumber)
        {
            Task.Run(() => RemoveWorkflowStepAsync(workflowDefinitionId, stepNumber)).RunSync();
        }

        public async Task RemoveWorkflowStepAsync(
            WorkflowDefinitionId workflowDefinitionId, StepSequence stepNumber)
        {
            // Deletes only the row at the given position.
            await
                Qex.ReturnsNothing()
                    .WithText(
                        "DELETE FROM [dbo].[WorkflowSteps] WHERE [WorkflowDefinitionId] = @workflowDefinitionId AND [Sequence] = @sequence")
                    .AddIntParameter(
                        "@workflowDefinitionId",
                        (int)workflowDefinitionId)
                    .AddIntParameter("@sequence", (int)stepNumber)
                    .ExecuteAsync().ConfigureAwait(false);
            // Must run after the delete: shifting first would move the next step onto stepNumber,
            // and the delete would then remove both rows. Removing step 2 of steps 1 to 4 deletes
            // row 2, then renumbers 3 to 2 and 4 to 3.
            await ShiftSubsequentStepsSoonerAsync(stepNumber, workflowDefinitionId).ConfigureAwait(false);
            await AuditLog.AddLogEntryAsync(
                $"{AuditLogPrefix}Removed Workflow step, workflow definition ID: {workflowDefinitionId}, step number: {stepNumber}");
        }

        public void UpdateWorkflowStep(WorkflowStepsData workflowStepsData)
        {
            Task.Run(() => UpdateWorkflowStepAsync(workflowStepsData)).RunSync();
        }

        /// <summary>
        /// Locates the row by workflow ID and its current Sequence and rewrites only the other
        /// columns; a position change goes through UpdateWorkflowStepSequenceAsync.
        /// </summary>
        public async Task UpdateWorkflowStepAsync(
            WorkflowStepsData workflowStepsData)
        {
            await Qex.ReturnsNothing()
                .WithText(
                    "\r\nUPDATE [dbo].[WorkflowSteps] \r\nSET [StepDefinitionId] = @stepDefinitionId, [IsBlocking] = @isBlocking, [IsWorkflowStep] = @isWorkflowStep \r\nWHERE [WorkflowDefinitionId] = @workflowDefinitionId AND [Sequence] = @sequence\r\n")
                .AddIntParameter(
                    "@workflowDefinitionId",
                    (int)workflowStepsData.WorkflowDefinitionId)
                .AddIntParameter("@sequence", (int)workflowStepsData.Sequence)
                .AddIntParameter(
                    "@stepDefinitionId",
                    (int)workflowStepsData.StepDefinitionId)
                .AddBoolParameter("@isBlocking", workflowStepsData.IsBlocking)
                .AddBoolParameter(
                    "@isWorkflowStep",
                    workflowStepsData.IsWorkflowStep)
                .ExecuteAsync().ConfigureAwait(false);
        }

        public void UpdateWorkflowStepSequence(
            WorkflowStepsData workflowStepsData,
            StepSequence newSequence)
        {
            Task.Run(() => UpdateWorkflowStepSequenceAsync(workflowStepsData, newSequence)).RunSync();
        }

        public async Task UpdateWorkflowStepSequenceAsync(
            WorkflowStepsData workflowStepsData, StepSequence newSequence)
        {
            // Moving a step onto its own position would still shift its neighbours, so it returns
            // before any SQL runs.
            if (workflowStepsData.Sequence == newSequence) return;
            var sequence = workflowStepsData.Sequence;
            var shiftsubsequentDestination = newSequence;
            // Once the row has moved away, every step after its old position slides back by one
            // starting here.
            var shiftsubsequentSource = sequence + 1;
            // Moving earlier, the slot opened at newSequence also pushes the moved row up by one,
            // so sequence is bumped to keep matching it. Moving step 4 of 1 to 5 to position 2:
            // rows from 2 become 3 to 6, the row now at 5 becomes 2, then the shift from 5 turns 6
            // back into 5.
            if (sequence > newSequence)
            {
                sequence++;
            }
            else
            {
                // Moving later, the final shift sooner will pull the moved row down by one, so the
                // slot is opened one higher. Moving step 2 of 1 to 5 to position 4: 5 becomes 6,
                // row 2 becomes 5, then every row from 3 down by one leaves it at 4.
                shiftsubsequentDestination++;
                newSequence++;
            }

            // Opening the slot first keeps two rows from sharing a Sequence when the moved row is
            // renumbered.
            await ShiftSubsequentStepsLaterAsync(shiftsubsequentDestination, workflowStepsData.WorkflowDefinitionId).ConfigureAwait(false);
            await
                Qex.ReturnsNothing()
                    .WithText(
                        "\r\nUPDATE [dbo].[WorkflowSteps] \r\nSET [Sequence] = @newSequence \r\nWHERE [WorkflowDefinitionId] = @workflowDefinitionId AND [Sequence] = @sequence\r\n")
                    .AddIntParameter(
                        "@workflowDefinitionId",
                        (int)workflowStepsData.WorkflowDefinitionId)
                    .AddIntParameter("@sequence", (int)sequence)
                    .AddIntParameter("@newSequence", (int)newSequence)
                    .ExecuteAsync().ConfigureAwait(false);
            // Closes the gap left at the moved row's old position, shifting the moved row too when
            // it now sits above that gap.
            await ShiftSubsequentStepsSoonerAsync(shiftsubsequentSource, workflowStepsData.WorkflowDefinitionId).ConfigureAwait(false);
        }

        #endregion

        #region Private members

        /// <summary>
        /// Reads the five columns by name and wraps the integer ones in their typed identifiers;
        /// used as the row mapper for both collection queries.
        /// </summary>
        private static WorkflowStepsData ParseWorkflowStepsData(
            DbDataReader reader)
        {
            var workflowDefinitionId =
                new WorkflowDefinitionId(reader.GetInt32("WorkflowDefinitionId"));
            var sequence =
                new StepSequence(reader.GetInt32("Sequence"));
            var stepDefinitionId =
                new StepDefinitionId(reader.GetInt32("StepDefinitionId"));
            var isBlocking = reader.GetBoolean("IsBlocking");
            var isWorkflowStep = reader.GetBoolean("IsWorkflowStep");
            return new WorkflowStepsData(
                workflowDefinitionId, sequence, stepDefinitionId, isBlocking,
                isWorkflowStep);
        }

        /// <summary>
        /// Moves every step of the workflow at or after stepNumber one position later, freeing
        /// stepNumber.
        /// </summary>
        private async Task ShiftSubsequentStepsLaterAsync(StepSequence stepNumber, WorkflowDefinitionId workflowDefinitionId)
        {
            await
                Qex.ReturnsNothing()
                    .WithText(
                        "\r\nUPDATE [dbo].[WorkflowSteps] \r\nSET [Sequence] = [Sequence] + 1 \r\nWHERE [WorkflowDefinitionId] = @workflowDefinitionId AND [Sequence] >= @sequence\r\n")
                    .AddIntParameter("@sequence", (int)stepNumber)
                    .AddIntParameter(
                        "@workflowDefinitionId",
                        (int)workflowDefinitionId)
                    .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Moves every step of the workflow at or after stepNumber one position earlier; the row
        /// already at stepNumber is decremented too, so callers run it only where that position is
        /// vacant.
        /// </summary>
        private async Task ShiftSubsequentStepsSoonerAsync(StepSequence stepNumber, WorkflowDefinitionId workflowDefinitionId)
        {
            await
                Qex.ReturnsNothing()
                    .WithText(
                        "\r\nUPDATE [dbo].[WorkflowSteps] \r\nSET [Sequence] = [Sequence] - 1 \r\nWHERE [WorkflowDefinitionId] = @workflowDefinitionId AND [Sequence] >= @sequence\r\n")
                    .AddIntParameter("@sequence", (int)stepNumber)
                    .AddIntParameter(
                        "@workflowDefinitionId",
                        (int)workflowDefinitionId)
                    .ExecuteAsync().ConfigureAwait(false);
        }

        #endregion
    }
}
