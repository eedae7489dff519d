/*
 * Stores and reads agent application version rows in the AgentApplicationVersion table through a
 * shared QueryExecutor, and records each add, update and removal through the audit log repository.
 * Each public operation has an async form that builds a parameterised query. The synchronous forms
 * run that async form inside Task.Run and pass the task to RunSync. Adds and updates that mark a
 * version as latest first clear the latest flag on every row with that application name, then
 * write their own row. Reads turn rows into data objects through ParseAgentApplicationVersionData,
 * which depends on the aliased column list.
 */
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class AgentApplicationVersionDatabaseRepository : IAgentApplicationVersionRepository
    {
        /// <summary>
        /// Column list shared with ParseAgentApplicationVersionData. The ID column is aliased to
        /// AgentAppVersionId because the parser reads it by that name, so any query that uses the
        /// parser must select this list. It is internal, so other code in the assembly can reuse it
        /// as long as the table is aliased AAV.
        /// </summary>
        internal const string AgentApplicationVersionColumnNamesAliasedWithId = 
            "AAV.[ID] AS [AgentAppVersionId], AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion]";
        private const string AgentApplicationVersionColumnNamesAliased = 
            "AAV.[ApplicationName], AAV.[Version], AAV.[IsLatestVersion]";
        private const string AuditLogPrefix = "[ApplicationVersion] ";

        /// <summary>
        /// Gets one entry after each successful add, update or removal.
        /// </summary>
        private readonly IAuditLogRepository AuditLog;
        private readonly QueryExecutor Qex;

        internal AgentApplicationVersionDatabaseRepository(
            QueryExecutor qex, 
            IAuditLogRepository auditLogRepository)
        {
            Qex = qex;
            AuditLog = auditLogRepository;
        }

        /// <summary>
        /// Runs the async add on a thread-pool task and hands it to RunSync; the other synchronous
        /// members here follow the same pattern.
        /// </summary>
        public AgentApplicationVersionId AddApplicationVersion(AgentApplicationVersionData versionData)
            => Task.Run(async () => await AddApplicationVersionAsync(versionData)).RunSync();

        public async Task<AgentApplicationVersionId> AddApplicationVersionAsync(AgentApplicationVersionData versionData)
        {
            // The clear must come before the insert. The clearing UPDATE matches on application
            // name alone, so if it ran afterwards it would also reset the new row's flag to 0.
            // When IsLatestVersion is false, existing latest flags are left untouched.
            if (versionData.IsLatestVersion)
            {
                await SetAllApplicationToNotLatestVersionAsync(versionData.ApplicationName);
            }

            // OUTPUT INSERTED.[ID] returns the identity value the database assigned to the new
            // row. It is read as a single int scalar and wrapped as the returned id.
            var newId = await Qex
                .ReturnsScalar<int>()
                .WithText(@"
INSERT INTO [dbo].[AgentApplicationVersion]  
([ApplicationName], [Version], [IsLatestVersion]) 
OUTPUT INSERTED.[ID]
VALUES (@applicationName, @version, @isLatestVersion)
")
                .AddStringParameter("@applicationName", versionData.ApplicationName)
                .AddStringParameter("@version", versionData.Version)
                .AddBoolParameter("@isLatestVersion", versionData.IsLatestVersion)
                .ExecuteAsync()
                .ConfigureAwait(false);

            // The entry text comes from versionData's string conversion. It is only reached after
            // the insert completes, because an exception from the insert ends the method first.
            await AuditLog.AddLogEntryAsync(AuditLogPrefix + "Added application version: " + versionData);

            return new AgentApplicationVersionId(newId);
        }
        
        public ICollection<AgentApplicationVersionData> GetApplicationVersions()
            => Task.Run(() => GetApplicationVersionsAsync()).RunSync();

        public ICollection<AgentApplicationVersionData> GetApplicationVersions(
            string applicationName)
            => Task.Run(() => GetApplicationVersionsAsync(applicationName)).RunSync();

        public ICollection<AgentApplicationVersionData> GetApplicationVersions(
            IEnumerable<AgentApplicationVersionId> versionIds)
            => Task.Run(() => GetApplicationVersionsAsync(versionIds)).RunSync();

        public async Task<ICollection<AgentApplicationVersionData>> GetApplicationVersionsAsync()
            => await Qex
                .ReturnsCollection(ParseAgentApplicationVersionData)
                .WithText(
                    "SELECT " + 
                    AgentApplicationVersionColumnNamesAliasedWithId + 
                    " FROM [AgentApplicationVersion] AAV")
                .ExecuteAsync()
                .ConfigureAwait(false);

        public async Task<ICollection<AgentApplicationVersionData>> GetApplicationVersionsAsync(
            string applicationName)
            => await Qex
                .ReturnsCollection(ParseAgentApplicationVersionData)
                .WithText(
                    "SELECT " + 
                    AgentApplicationVersionColumnNamesAliasedWithId + 
                    " FROM [dbo].[AgentApplicationVersion] AAV WHERE [ApplicationName] = @applicationName")
                .AddStringParameter("@applicationName", applicationName)
                .ExecuteAsync()
                .ConfigureAwait(false);

        public async Task<ICollection<AgentApplicationVersionData>> GetApplicationVersionsAsync(
            IEnumerable<AgentApplicationVersionId> versionIds)
        {
            // A list that IsNullOrEmpty reports as null or empty returns an empty list without
            // querying the database.
            if (versionIds.IsNullOrEmpty())
            {
                return new List<AgentApplicationVersionData>(0);
            }

            // The ids are sent as one list parameter and joined on its [Value] column. Because
            // this is an inner join, ids with no matching row are dropped, and an id given twice
            // returns its row twice.
            return await Qex
                .ReturnsCollection(ParseAgentApplicationVersionData)
                .WithText(@"
SELECT " + AgentApplicationVersionColumnNamesAliasedWithId + @" 
FROM [dbo].[AgentApplicationVersion] AAV 
INNER JOIN @versionIds ids ON ids.[Value] = AAV.[ID]
")
                .AddIntListParameter("@versionIds", versionIds.Select(x => (int)x))
                .ExecuteAsync()
                .ConfigureAwait(false);
        }

        public void RemoveApplicationVersion(AgentApplicationVersionId id)
            => Task.Run(async () => await RemoveApplicationVersionAsync(id)).RunSync();

        public async Task RemoveApplicationVersionAsync(AgentApplicationVersionId id)
        {
            await Qex
                .ReturnsNothing()
                .WithText("DELETE FROM [dbo].[AgentApplicationVersion] WHERE [ID] = @id")
                .AddIntParameter("@id", (int)id)
                .ExecuteAsync()
                .ConfigureAwait(false);

            // Only the id is logged, because the deleted row is not read before the DELETE.
            await AuditLog.AddLogEntryAsync(
                $"{AuditLogPrefix}Removed application version ID: {id}");
        }

        public void UpdateApplicationVersion(AgentApplicationVersionData versionData)
            => Task.Run(async () => await UpdateApplicationVersionAsync(versionData)).RunSync();

        public async Task UpdateApplicationVersionAsync(AgentApplicationVersionData versionData)
        {
            // Same order as in the add: clear first, then write. The clear uses the new
            // ApplicationName, so if an update renames the application, rows under the old name
            // keep their latest flags.
            if (versionData.IsLatestVersion)
            {
                await SetAllApplicationToNotLatestVersionAsync(versionData.ApplicationName);
            }

            await Qex
                .ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[AgentApplicationVersion] 
SET [ApplicationName] = @applicationName, [Version] = @version, [IsLatestVersion] = @isLatestVersion
WHERE [ID] = @id
")
                .AddIntParameter("@id", (int)versionData.Id)
                .AddStringParameter("@applicationName", versionData.ApplicationName)
                .AddStringParameter("@version", versionData.Version)
                .AddBoolParameter("@isLatestVersion", versionData.IsLatestVersion)
                .ExecuteAsync()
                .ConfigureAwait(false);

            await AuditLog.AddLogEntryAsync(AuditLogPrefix + "Updated application version to: " + versionData);
        }
        
        /// <summary>
        /// Reads columns by name, so the query must select
        /// AgentApplicationVersionColumnNamesAliasedWithId or provide the same aliases.
        /// </summary>
        internal static AgentApplicationVersionData ParseAgentApplicationVersionData(DbDataReader reader)
        {
            var id = new AgentApplicationVersionId(reader.GetInt32("AgentAppVersionId"));
            var applicationName = reader.GetString("ApplicationName");
            var version = reader.GetString("Version");
            var isLatestVersion = reader.GetBoolean("IsLatestVersion");

            return new AgentApplicationVersionData(id, applicationName, version, isLatestVersion);
        }

        /// <summary>
        /// Sets the flag to 0 on every row of the application, including the row the caller is
        /// about to write. Callers depend on writing that row afterwards with its own flag.
        /// </summary>
        private async Task SetAllApplicationToNotLatestVersionAsync(string applicationName)
        {
            await Qex
                .ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[AgentApplicationVersion] 
SET [IsLatestVersion] = 0
WHERE [ApplicationName] = @applicationName
")
                .AddStringParameter("@applicationName", applicationName)
                .ExecuteAsync()
                .ConfigureAwait(false);
        }
    }
}
