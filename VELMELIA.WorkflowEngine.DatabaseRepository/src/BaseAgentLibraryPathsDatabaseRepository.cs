/*
 * Stores and reads named base directory paths for agent libraries in the BaseAgentLibraryPaths
 * table through the shared QueryExecutor. Each operation has an async form that builds a
 * parameterized SQL command, and most synchronous forms run that async method through Task.Run and
 * RunSync. Every read maps rows with ParseBaseAgentLibraryPath, so each SELECT must return the ID,
 * PathName and BaseDirectoryPath columns. Inserts and deletes then write an entry to the injected
 * audit log.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Sql;
using VELMELIA.WorkflowEngine.Common;
using VELMELIA.WorkflowEngine.Repository;

namespace VELMELIA.WorkflowEngine.DatabaseRepository
{
    internal sealed class BaseAgentLibraryPathsDatabaseRepository : IBaseAgentLibraryPathsRepository
    {
        /// <summary>
        /// Put in front of every audit entry written here, so entries from this repository share
        /// one marker.
        /// </summary>
        private const string AuditLogPrefix = "[BaseAgentLibraryPaths] ";

        private const string BaseAgentLibraryPathsColumns = @"[PathName], [BaseDirectoryPath]";

        private readonly IAuditLogRepository AuditLog;
        private readonly QueryExecutor Qex;

        internal BaseAgentLibraryPathsDatabaseRepository(QueryExecutor qex, IAuditLogRepository auditLogRepository)
        {
            Qex = qex;
            AuditLog = auditLogRepository;
        }

        public BaseAgentLibraryPathId AddBasePath(BaseAgentLibraryPath newBasePath)
        {
            // The synchronous form waits on the async insert, so it also writes the audit entry.
            return Task.Run(() => AddBasePathAsync(newBasePath)).RunSync();
        }

        public async Task<BaseAgentLibraryPathId> AddBasePathAsync(BaseAgentLibraryPath newBasePath)
        {
            // OUTPUT INSERTED.[ID] makes the insert return the new row's generated ID as a single
            // int, so no second query is needed to learn it.
            var newId = await Qex.ReturnsScalar<int>()
                .WithText(@"
INSERT INTO [dbo].[BaseAgentLibraryPaths] ([PathName], [BaseDirectoryPath]) 
OUTPUT INSERTED.[ID]
VALUES (@pathName, @baseDirectoryPath)
")
                .AddStringParameter("@pathName", newBasePath.PathName)
                .AddStringParameter("@baseDirectoryPath", newBasePath.BasePath)
                .ExecuteAsync().ConfigureAwait(false);
            // Runs only after the insert completes; if the insert throws, no audit entry is
            // written.
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Added new BaseAgentLibraryPath: {newBasePath}");
            // Wraps the raw int from the database in the typed id.
            return new(newId);
        }

        public ICollection<BaseAgentLibraryPath> GetAllBasePaths()
        {
            // Unlike the other synchronous methods, this one calls the executor's synchronous
            // Execute directly instead of going through the async method.
            return Qex.ReturnsCollection(ParseBaseAgentLibraryPath)
                .WithText(@"SELECT [ID],[PathName], [BaseDirectoryPath] FROM [dbo].[BaseAgentLibraryPaths]")
                .Execute();
        }

        public async Task<ICollection<BaseAgentLibraryPath>> GetAllBasePathsAsync()
        {
            return await Qex.ReturnsCollection(ParseBaseAgentLibraryPath)
                .WithText(@"SELECT [ID],[PathName], [BaseDirectoryPath] FROM [dbo].[BaseAgentLibraryPaths]")
                .ExecuteAsync().ConfigureAwait(false);
        }
        
        public BaseAgentLibraryPath GetBasePath(BaseAgentLibraryPathId basePathId)
        {
            // Reads one row with the given ID and maps it with the shared parser.
            return Qex.ReturnsScalar(ParseBaseAgentLibraryPath)
                .WithText(@"SELECT [ID], [PathName], [BaseDirectoryPath] FROM [dbo].[BaseAgentLibraryPaths] WHERE [ID] = @id")
                .AddIntParameter("@id", (int)basePathId).Execute();
        }

        public async Task<BaseAgentLibraryPath> GetBasePathAsync(BaseAgentLibraryPathId basePathId)
        {
            return await Qex.ReturnsScalar(ParseBaseAgentLibraryPath)
                .WithText(@"SELECT [ID], [PathName], [BaseDirectoryPath] FROM [dbo].[BaseAgentLibraryPaths] WHERE [ID] = @id")
                .AddIntParameter("id", (int)basePathId)
                .ExecuteAsync().ConfigureAwait(false);
        }

        public BaseAgentLibraryPath GetBasePathByName(string name)
        {
            return Task.Run(() => GetBasePathByNameAsync(name)).RunSync();
        }

        public async Task<BaseAgentLibraryPath> GetBasePathByNameAsync(string name)
        {
            // Matches on PathName rather than ID.
            return await Qex.ReturnsScalar(ParseBaseAgentLibraryPath)
                .WithText(@"SELECT [ID], [PathName], [BaseDirectoryPath] FROM [dbo].[BaseAgentLibraryPaths] WHERE [PathName] = @pathName")
                .AddStringParameter("@pathName", name)
                .ExecuteAsync().ConfigureAwait(false);
        }
        
        public void RemoveBasePath(BaseAgentLibraryPathId basePathId)
        {
            Task.Run(() => RemoveBasePathAsync(basePathId)).RunSync();
        }

        public async Task RemoveBasePathAsync(BaseAgentLibraryPathId basePathId)
        {
            // The empty id causes an early return: no DELETE runs and no audit entry is written.
            if (basePathId == BaseAgentLibraryPathId.EmptyPathId) { return; }
            await Qex.ReturnsNothing()
                .WithText(@"DELETE FROM [dbo].[BaseAgentLibraryPaths] WHERE [ID] = @id")
                .AddIntParameter("@id", (int)basePathId)
                .ExecuteAsync().ConfigureAwait(false);
            // Written after any DELETE that does not throw, whether or not a row matched the id.
            await AuditLog.AddLogEntryAsync($"{AuditLogPrefix}Removed BaseAgentLibraryPath: {basePathId}");
        }

        public void UpdateBasePath(BaseAgentLibraryPath updatedBasePath)
        {
            Task.Run(() => UpdateBasePathAsync(updatedBasePath)).RunSync();
        }

        public async Task UpdateBasePathAsync(BaseAgentLibraryPath updatedBasePath)
        {
            // Same guard as removal: an empty id skips the update. Otherwise the name and
            // directory of the row with this id are both overwritten.
            if (updatedBasePath.Id == BaseAgentLibraryPathId.EmptyPathId) { return; }
            await Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[BaseAgentLibraryPaths]
SET [PathName] = @pathName, [BaseDirectoryPath] = @baseDirectoryPath
WHERE [ID] = @id
")
                .AddIntParameter("@id", (int)updatedBasePath.Id)
                .AddStringParameter("@pathName", updatedBasePath.PathName)
                .AddStringParameter("@baseDirectoryPath", updatedBasePath.BasePath)
                .ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Reads columns by name, so column order in the SELECT does not matter, only the names.
        /// Builds the result from the id, the name and the directory, in that order.
        /// </summary>
        private static BaseAgentLibraryPath ParseBaseAgentLibraryPath(System.Data.Common.DbDataReader r)
        {
            return new(
                new(r.GetInt32("ID")),
                r.GetString("PathName"),
                r.GetString("BaseDirectoryPath")
            );
        }
    }
}
