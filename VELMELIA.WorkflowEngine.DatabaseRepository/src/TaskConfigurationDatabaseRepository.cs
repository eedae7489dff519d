/*
 * Stores and reads two kinds of task placement rules kept in SQL tables: per-server instance
 * limits, and per-server Allowed/Exclusive flags. Each operation has an async form that builds a
 * parameterized command on the shared QueryExecutor, plus a synchronous form that runs the async
 * one on the thread pool and blocks on it through RunSync. Inserts, updates and deletes write an
 * audit entry only after their command has completed, so a command that throws leaves no entry;
 * reads write none. The combined settings read fetches the server constraints first, then the
 * instance constraints, and wraps both lists in one object.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
	internal sealed class TaskConfigurationDatabaseRepository : ITaskConfigurationRepository
	{
		/// <summary>
		/// Prepended to every audit message so entries from this repository can be told apart in
		/// the shared audit log.
		/// </summary>
		private const string AuditLogPrefix = "[TaskConfiguration] ";
		
		/// <summary>
		/// Used by the instance SELECT; ParseTaskInstanceConstraints reads columns by these same
		/// names, so renaming a column means changing both places.
		/// </summary>
		private const string TaskInstanceColumnNames = "[TaskDefinitionID], [ServerName], [NumberOfAllowedInstances]";
		/// <summary>
		/// Used by the server SELECT and matched by name in ParseTaskServerConstraints.
		/// </summary>
		private const string TaskServerColumnNames = "[TaskDefinitionID], [ServerName], [Allowed], [Exclusive]";

		private readonly IAuditLogRepository AuditLog;
		/// <summary>
		/// Every query and command in this class starts its builder chain from this executor.
		/// </summary>
		private readonly QueryExecutor Qex;

		internal TaskConfigurationDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository)
		{
			this.Qex = qex;
			this.AuditLog = auditLogRepository;
		}

		public void AddTaskInstanceConstraint(TaskInstanceConstraint taskInstanceConstraint)
		{
			// Task.Run starts the async work on a thread-pool thread before blocking, so its
			// continuations do not need the caller's synchronization context while the caller
			// waits.
			Task.Run(() => this.AddTaskInstanceConstraintAsync(taskInstanceConstraint)).RunSync();
		}

		public async Task AddTaskInstanceConstraintAsync(TaskInstanceConstraint taskInstanceConstraint)
		{
			// Plain insert; no check for an existing row with the same task definition and server
			// is made first.
			await this.Qex
				.ReturnsNothing()
				.WithText("\r\n"
				          + "INSERT INTO [dbo].[TaskInstanceConstraints] " +
				          $"([TaskDefinitionID], [ServerName], [NumberOfAllowedInstances]\r\n" +
				          ") VALUES (@taskDefinitionID, @serverName, @numberOfAllowedInstances)\r\n")
				.AddIntParameter("@taskDefinitionID", (int) taskInstanceConstraint.TaskDefinitionId)
				.AddStringParameter("@serverName", taskInstanceConstraint.ServerName)
				.AddIntParameter("@numberOfAllowedInstances", taskInstanceConstraint.NumberOfAllowedInstances)
				.ExecuteAsync()
				.ConfigureAwait(false);

			// The message text comes from the constraint's own string form.
			await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Added Task instance constraint: {taskInstanceConstraint}");
		}

		public void AddTaskServerConstraint(TaskServerConstraint taskServerConstraint)
		{
			Task.Run(() => this.AddTaskServerConstraintAsync(taskServerConstraint)).RunSync();
		}

		public async Task AddTaskServerConstraintAsync(TaskServerConstraint taskServerConstraint)
		{
			// Allowed and Exclusive are sent as boolean parameters and stored exactly as given;
			// their combination is not validated here.
			await this.Qex
				.ReturnsNothing()
				.WithText("\r\n" +
				          "INSERT INTO [dbo].[TaskServerConstraints] " +
				          $"([TaskDefinitionID], [ServerName], [Allowed], [Exclusive]) \r\n" +
				          "VALUES (@taskDefinitionID, @serverName, @allowed, @exclusive)\r\n")
				.AddIntParameter("@taskDefinitionID", (int) taskServerConstraint.TaskDefinitionId)
				.AddStringParameter("@serverName", taskServerConstraint.ServerName)
				.AddBoolParameter("@allowed", taskServerConstraint.Allowed)
				.AddBoolParameter("@exclusive", taskServerConstraint.Exclusive)
				.ExecuteAsync()
				.ConfigureAwait(false);
			
			await this.AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Added Task server constraint: {taskServerConstraint}");
		}

		public TaskConfigurationData GetTaskConfigurationSettings()
		{
			// RunSync is given the result type explicitly so the blocking call returns the
			// combined settings object.
			return Task.Run(this.GetTaskConfigurationSettingsAsync).RunSync<TaskConfigurationData>();
		}

		public async Task<TaskConfigurationData> GetTaskConfigurationSettingsAsync()
		{
			// The two reads are awaited one after the other rather than in parallel, so the server
			// constraints are always fetched before the instance constraints.
			ICollection<TaskServerConstraint> taskServerConstraints = await GetTaskServerConstraintsAsync().ConfigureAwait(false);
			ICollection<TaskInstanceConstraint> taskInstanceConstraints = await GetTaskInstanceConstraintsAsync().ConfigureAwait(false);

			return new TaskConfigurationData(taskServerConstraints, taskInstanceConstraints);
		}

		public ICollection<TaskInstanceConstraint> GetTaskInstanceConstraints()
		{
			return Task.Run(this.GetTaskInstanceConstraintsAsync).RunSync();
		}

		public async Task<ICollection<TaskInstanceConstraint>> GetTaskInstanceConstraintsAsync()
		{
			// ReturnsCollection turns each result row into one constraint through
			// ParseTaskInstanceConstraints; no WHERE clause is used, so every row in the table is
			// returned.
			return await Qex
				.ReturnsCollection(ParseTaskInstanceConstraints)
				.WithText($"SELECT {TaskInstanceColumnNames} FROM [dbo].[TaskInstanceConstraints]")
				.ExecuteAsync()
				.ConfigureAwait(false);
		}

		public ICollection<TaskServerConstraint> GetTaskServerConstraints()
		{
			return Task.Run(GetTaskServerConstraintsAsync).RunSync();
		}

		public async Task<ICollection<TaskServerConstraint>> GetTaskServerConstraintsAsync()
		{
			return await Qex
				.ReturnsCollection(ParseTaskServerConstraints)
				.WithText($"SELECT {TaskServerColumnNames} FROM [dbo].[TaskServerConstraints]")
				.ExecuteAsync()
				.ConfigureAwait(false);
		}

		/// <summary>
		/// The WHERE clause tests equality, so the default empty serverName deletes only a row
		/// whose stored ServerName is the empty string, not the rows for every server. For example,
		/// RemoveTaskInstanceConstraint(id) removes only the row (id, "").
		/// </summary>
		public void RemoveTaskInstanceConstraint(TaskDefinitionId taskDefinitionId, string serverName = "")
		{
			Task.Run(() => this.RemoveTaskInstanceConstraintAsync(taskDefinitionId, serverName)).RunSync();
		}

		public async Task RemoveTaskInstanceConstraintAsync(TaskDefinitionId taskDefinitionId, string serverName = "")
		{
			await this.Qex
				.ReturnsNothing()
				.WithText("DELETE FROM [dbo].[TaskInstanceConstraints] WHERE [TaskDefinitionID] = @taskDefinitionID " +
				          "AND [ServerName] = @serverName")
				.AddIntParameter("@taskDefinitionID", (int) taskDefinitionId)
				.AddStringParameter("@serverName", serverName)
				.ExecuteAsync()
				.ConfigureAwait(false);

			// The audit entry is written even when no row matched the delete.
			await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Removed Task instance constraint for Task Defintion ID: {taskDefinitionId} and servername: {serverName}");
		}

		public void RemoveTaskInstanceConstraintsForServer(string serverName)
		{
			Task.Run(() => this.RemoveTaskInstanceConstraintsForServerAsync(serverName)).RunSync();
		}

		/// <summary>
		/// Deletes this server's instance limits for every task definition in one statement.
		/// </summary>
		public async Task RemoveTaskInstanceConstraintsForServerAsync(string serverName)
		{
			await this.Qex
				.ReturnsNothing()
				.WithText("DELETE FROM [dbo].[TaskInstanceConstraints] WHERE [ServerName] = @serverName")
				.AddStringParameter("@serverName", serverName)
				.ExecuteAsync()
				.ConfigureAwait(false);

			await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Removed Task instance constraint for servername: {serverName}");
		}

		/// <summary>
		/// Unlike the instance variant, serverName has no default here, so callers must always name
		/// the server.
		/// </summary>
		public void RemoveTaskServerConstraint(TaskDefinitionId taskDefinitionId, string serverName)
		{
			Task.Run(() => this.RemoveTaskServerConstraintAsync(taskDefinitionId, serverName)).RunSync();
		}

		public async Task RemoveTaskServerConstraintAsync(TaskDefinitionId taskDefinitionId, string serverName)
		{
			// Both key columns must match, so at most the rows for this exact pair are removed.
			await this.Qex
				.ReturnsNothing()
				.WithText("DELETE FROM [dbo].[TaskServerConstraints] WHERE [TaskDefinitionID] = @taskDefinitionID " +
				          "AND [ServerName] = @serverName")
				.AddIntParameter("@taskDefinitionID", (int) taskDefinitionId)
				.AddStringParameter("@serverName", serverName)
				.ExecuteAsync()
				.ConfigureAwait(false);

			await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Removed Task server constraint for Task Defintion ID: {taskDefinitionId} and servername: {serverName}");
		}

		public void RemoveTaskServerConstraintsForServer(string serverName)
		{
			Task.Run(() => this.RemoveTaskServerConstraintsForServerAsync(serverName)).RunSync();
		}

		/// <summary>
		/// Deletes this server's Allowed/Exclusive rows for every task definition at once.
		/// </summary>
		public async Task RemoveTaskServerConstraintsForServerAsync(string serverName)
		{
			await this.Qex
				.ReturnsNothing()
				.WithText("DELETE FROM [dbo].[TaskServerConstraints] WHERE [ServerName] = @serverName")
				.AddStringParameter("@serverName", serverName)
				.ExecuteAsync()
				.ConfigureAwait(false);

			await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Removed Task server constraint for servername: {serverName}");
		}

		public void UpdateTaskInstanceConstraint(TaskInstanceConstraint taskInstanceConstraint)
		{
			Task.Run(() => this.UpdateTaskInstanceConstraintAsync(taskInstanceConstraint)).RunSync();
		}

		public async Task UpdateTaskInstanceConstraintAsync(TaskInstanceConstraint taskInstanceConstraint)
		{
			// Only NumberOfAllowedInstances changes; TaskDefinitionID and ServerName serve as the
			// lookup key. A constraint with no matching row updates nothing, no error is raised
			// here, and the audit entry is still written.
			await this.Qex
				.ReturnsNothing()
				.WithText("\r\nUPDATE [dbo].[TaskInstanceConstraints] " +
				          "\r\nSET [NumberOfAllowedInstances] = @numberOfAllowedInstances" +
				          "\r\nWHERE [TaskDefinitionID] = @taskDefinitionID AND [ServerName] = @serverName\r\n")
				.AddIntParameter("@taskDefinitionID", (int) taskInstanceConstraint.TaskDefinitionId)
				.AddStringParameter("@serverName", taskInstanceConstraint.ServerName)
				.AddIntParameter("@numberOfAllowedInstances", taskInstanceConstraint.NumberOfAllowedInstances)
				.ExecuteAsync()
				.ConfigureAwait(false);

			await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Updated Task instance constraint to: {taskInstanceConstraint}");
		}

		public void UpdateTaskServerConstraint(TaskServerConstraint taskServerConstraint)
		{
			Task.Run(() => this.UpdateTaskServerConstraintAsync(taskServerConstraint)).RunSync();
		}

		public async Task UpdateTaskServerConstraintAsync(TaskServerConstraint taskServerConstraint)
		{
			// Overwrites both flags for the row matching the task definition and server; as with
			// the instance update, an unmatched key updates nothing but is still logged.
			await this.Qex
				.ReturnsNothing()
				.WithText("\r\nUPDATE [dbo].[TaskServerConstraints] " +
				          "\r\nSET [Allowed] = @allowed, [Exclusive] = @exclusive" +
				          "\r\nWHERE [TaskDefinitionID] = @taskDefinitionID AND [ServerName] = @serverName\r\n")
				.AddIntParameter("@taskDefinitionID", (int) taskServerConstraint.TaskDefinitionId)
				.AddStringParameter("@serverName", taskServerConstraint.ServerName)
				.AddBoolParameter("@allowed", taskServerConstraint.Allowed)
				.AddBoolParameter("@exclusive", taskServerConstraint.Exclusive)
				.ExecuteAsync()
				.ConfigureAwait(false);

			await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Updated Task server constraint to: {taskServerConstraint}");
		}

		/// <summary>
		/// Runs once per result row; fields are read by column name, so the order of columns in the
		/// SELECT does not matter.
		/// </summary>
		private static TaskInstanceConstraint ParseTaskInstanceConstraints(DbDataReader reader)
		{
			int taskDefID = reader.GetInt32("TaskDefinitionID");
			// A stored 0 becomes TaskDefinitionId.NoId; any other value is wrapped as it is. For
			// example, 0 gives NoId, while 7 gives new TaskDefinitionId(7).
			var taskDefinitionId = taskDefID == 0 ? TaskDefinitionId.NoId : new TaskDefinitionId(taskDefID);
			string serverName = reader.GetString("ServerName");
			int numberOfAllowedInstances = reader.GetInt32("NumberOfAllowedInstances");

			return new TaskInstanceConstraint(taskDefinitionId, serverName, numberOfAllowedInstances);
		}

		private static TaskServerConstraint ParseTaskServerConstraints(DbDataReader reader)
		{
			// No mapping from 0 to NoId happens here, so a stored 0 becomes new
			// TaskDefinitionId(0), unlike in the instance parser.
			var taskDefinitionId = new TaskDefinitionId(reader.GetInt32("TaskDefinitionID"));
			string serverName = reader.GetString("ServerName");
			bool allowed = reader.GetBoolean("Allowed");
			bool exclusive = reader.GetBoolean("Exclusive");

			return new TaskServerConstraint(taskDefinitionId, serverName, allowed, exclusive);
		}
	}
}
