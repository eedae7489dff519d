/*
 * Stores workspace holds as rows of the WorkspaceHolds table through a shared query executor.
 * Adding and removing a hold also writes an audit log entry. The synchronous add and remove block
 * on their async versions, while GetAllHolds and SetHoldIsApplied run their queries directly. A
 * new hold starts with HoldApplied false and LastUpdate set to the current UTC time, and
 * SetHoldIsApplied later sets the flag. Reads turn each row into a WorkspaceHold through
 * ParseWorkspaceHold.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
	internal sealed class WorkspaceHoldDatabaseRepository : IWorkspaceHoldRepository
	{
		#region Queries

		/// <summary>
		/// Both SELECT queries use this column list, and its names must match the columns that
		/// ParseWorkspaceHold reads by name.
		/// </summary>
		private const string WorkspaceHoldColumns = "[Workspace], [Status], [HoldApplied], [LastUpdate]";
		
		#endregion Queries

		private readonly IAuditLogRepository AuditLog;
		private readonly QueryExecutor Qex;

		#region Constructors and Private Methods

		internal WorkspaceHoldDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository)
		{
			Qex = qex;
			AuditLog = auditLogRepository;
		}

		#endregion

		#region IWorkspaceHoldRepository Methods

		public void AddWorkspaceHold(string workspace, WorkspaceStatus status)
		{
			AddWorkspaceHoldAsync(workspace, status).RunSync();
		}

		public async Task AddWorkspaceHoldAsync(string workspace, WorkspaceStatus status)
		{
			// The insert is awaited before the audit entry is written, so if the insert throws, no
			// audit entry is added. Status is stored as its byte value.
			await Qex.ReturnsNothing()
						.WithText($@"
INSERT INTO [dbo].[WorkspaceHolds]
( [Workspace], [Status], [HoldApplied], [LastUpdate] )
VALUES
(@workspace, @status, @holdApplied, @lastUpdate)
")
						.AddStringParameter("@workspace", workspace)
						.AddByteParameter("@status", (byte)status)
						.AddBoolParameter("@holdApplied", false)
						.AddDateTimeParameter("@lastUpdate", DateTime.UtcNow)
						.ExecuteAsync()
						.ConfigureAwait(false);

			await AuditLog.AddLogEntryAsync($"[WorkspaceHold] Added hold on {workspace} of type {status}").ConfigureAwait(false);
		}

		public ICollection<WorkspaceHold> GetAllHolds()
		{
			return Qex.ReturnsCollection<WorkspaceHold>(ParseWorkspaceHold)
				.WithText($"SELECT {WorkspaceHoldColumns} FROM [dbo].[WorkspaceHolds]")
				.Execute();
		}

		public async Task<ICollection<WorkspaceHold>> GetAllHoldsAsync()
		{
			return await Qex.ReturnsCollection<WorkspaceHold>(ParseWorkspaceHold)
				.WithText($"SELECT {WorkspaceHoldColumns} FROM [dbo].[WorkspaceHolds]")
				.ExecuteAsync().ConfigureAwait(false);
		}

		public void RemoveWorkspaceHold(string workspace)
		{
			RemoveWorkspaceHoldAsync(workspace).RunSync();
		}

		public async Task RemoveWorkspaceHoldAsync(string workspace)
		{
			// Deletes every row for this workspace. The audit entry is written even when no row
			// matched, because the affected row count is not checked.
			await Qex.ReturnsNothing()
						.WithText("DELETE FROM [dbo].[WorkspaceHolds] WHERE [Workspace] = @workspace")
						.AddStringParameter("@workspace", workspace)
						.ExecuteAsync()
						.ConfigureAwait(false);

			await AuditLog.AddLogEntryAsync($"[WorkspaceHold] Removed hold on {workspace}").ConfigureAwait(false);
		}

		public void SetHoldIsApplied(string workspace)
		{
			// Unlike add and remove, this writes no audit entry and leaves LastUpdate unchanged.
			Qex.ReturnsNothing()
						.WithText("UPDATE [dbo].[WorkspaceHolds] SET [HoldApplied] = 1 WHERE [Workspace] = @workspace")
						.AddStringParameter("@workspace", workspace)
						.Execute();
		}

		#endregion

		#region Private Deserialization Methods

		private static WorkspaceHold ParseWorkspaceHold(DbDataReader r)
		{
			// The Status byte is cast back to WorkspaceStatus, reversing the byte cast used on
			// insert.
			return new WorkspaceHold(r.GetString("Workspace"), (WorkspaceStatus)r.GetByte("Status"), r.GetBoolean("HoldApplied"), r.GetDateTime("LastUpdate"));
		}

		#endregion
	}
}
