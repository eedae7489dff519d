/*
 * Stores and reads processing sessions in [tblEDSessions]: creating a session, setting its item
 * total, adding progress counts, marking it complete, and reading it back. Two parsers are used.
 * ParseFullEdSession needs every counter and the status, aliased as StatusCode. ParseMinEdSession
 * needs only Id and Title, and serves Create and GetAll. Update and Complete run their write and
 * then re-select the row in the same batch, so the caller gets the values as stored. Update adds
 * its counts to what is already stored, so callers pass increments rather than running totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using IXVARO.IxvaroInterop.EdSessions;
using VELMELIA.GenUtils.Sql;
using Microsoft.Data.SqlClient;
using System.Data.SqlTypes;

namespace IXVARO.IxvaroInterop.Repositories
{
    internal class EdSessionRepository
    {
        private readonly QueryExecutor Qex;

        /// <summary>
        /// Status is aliased as StatusCode because that is the column name ParseFullEdSession
        /// reads.
        /// </summary>
        private const string SessionLookupById = @"SELECT [Id], [Title], [ItemTotal], [ItemCount], 
[RecordsWritten], [Errors], [Size], [Status] as [StatusCode]
FROM [tblEDSessions]
WHERE [Id]=@Id;
";

        internal EdSessionRepository(IDatabase database)
        {
            if (database == null) { throw new ArgumentNullException(nameof(database)); }

            this.Qex = QueryStart.WithDatabase(database);
        }

        public EdSession Complete(EdSession session)
        {
            // Completed is stamped with the current UTC time, and the status comes from the passed
            // session. The trailing SELECT returns the updated row.
            return this.Qex.ReturnsScalar<EdSession>(
                this.ParseFullEdSession)
                .WithText(@"
UPDATE [dbo].[tblEDSessions]
SET [Completed] = @completed
   ,[Status] = @Status
WHERE Id = @Id;
SELECT [Id], [Title], [ItemTotal], [ItemCount], 
[RecordsWritten], [Errors], [Size], [Status] as [StatusCode]
FROM [tblEDSessions]
WHERE [Id]=@Id;
")
                .AddIntParameter("@Id", session.Id)
                .AddDateTimeParameter("@completed", DateTime.UtcNow)
                .AddIntParameter("@Status", (int)session.Status)
                .Execute();
        }

        public EdSession Create
            (string title, 
            string directory, 
            string edaCaseName,
            string edaCaseGuid,
            string creator = "",
            string workstation = ""
            )
        {
            // The batch first gives a JobGuid to older rows that have none and whose title
            // contains " on <case name> (". It then inserts the new session and returns its Id and
            // Title through OUTPUT. The case name is escaped with DbExtensions.EscapeSqlLikeString
            // because it is placed inside a LIKE pattern that declares backslash as its escape
            // character. Created is set to the current UTC time.
            return this.Qex.ReturnsScalar<EdSession>(
                this.ParseMinEdSession
            )
            .WithText(
// Set any legacy Discovery Sessions w/o the caseGuid and with the correct name
@"
-- Set Guid for existing sessions that don't have the case Guid
UPDATE [tblEDSessions] SET [JobGuid] = @edaCaseGuid
WHERE [JobGuid] IS NULL AND [Title] LIKE '% on '+@edaCaseName+' (%' ESCAPE '\';

-- Insert new session
INSERT INTO [tblEdSessions] ([Title], [Directory], [Creator], [WorkStation], [Created], [JobGuid]) 
OUTPUT inserted.Id, inserted.Title
VALUES (@title, @directory, @creator, @workstation, @created, @edaCaseGuid)
")
            .AddStringParameter("@title", title)
            .AddStringParameter("@directory", directory)
            .AddStringParameter("@edaCaseName", DbExtensions.EscapeSqlLikeString(edaCaseName))
            .AddStringParameter("@edaCaseGuid", edaCaseGuid)
            .AddStringParameter("@creator", creator)
            .AddDateTimeParameter("@created", DateTime.UtcNow)
            .AddStringParameter("@workstation", workstation)
            .Execute();
        }

        public EdSession Get(int sessionId)
        {
            // Uses the shared lookup text, so the row is read by the full parser.
            return this.Qex.ReturnsScalar<EdSession>(
                this.ParseFullEdSession)
                .WithText(SessionLookupById)
                .AddIntParameter("@Id", sessionId)
                .Execute();
        }

        public EdSession Get(string title, string edaCaseGuid)
        {
            // Both values must match with "=". A row whose JobGuid is NULL therefore never
            // matches, which is why Create first fills in JobGuid on older rows.
            return this.Qex.ReturnsScalar<EdSession>(
                this.ParseFullEdSession)
                .WithText(@"
SELECT [Id], [Title], [ItemTotal], [ItemCount], 
[RecordsWritten], [Errors], [Size], [Status] as [StatusCode]
FROM [tblEDSessions]
WHERE [Title] = @title AND [JobGuid] = @edaCaseGuid;
")
                .AddStringParameter("@title", title)
                .AddStringParameter("@edaCaseGuid", edaCaseGuid)
                .Execute();
        }

        public IList<EdSession> GetAll()
        {
            return this.Qex.ReturnsCollection<EdSession>(
                this.ParseMinEdSession)
                .WithText("SELECT [Id], [Title] FROM [tblEdSessions]")
                .Execute();
        }

        public void Initialize(EdSession session)
        {
            // Overwrites ItemTotal only. No counter or status is changed, and nothing is read
            // back.
            this.Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[tblEDSessions]
    SET [ItemTotal] = @ItemTotal
WHERE Id = @Id;
")
                .AddIntParameter("@Id", session.Id)
                .AddIntParameter("@ItemTotal", session.ItemTotal)
                .Execute();
        }

        public EdSession Update(EdSession session)
        {
            // ItemTotal is replaced, while ItemCount, RecordsWritten, Errors and Size are added to
            // their stored values. For example, a stored ItemCount of 10 and a session.ItemCount
            // of 5 leave 15. Size is passed as a long to match the Int64 that the parser reads.
            return this.Qex.ReturnsScalar<EdSession>(
                this.ParseFullEdSession)
                .WithText(@"
UPDATE [dbo].[tblEDSessions]
SET [ItemTotal] = @ItemTotal
   ,[ItemCount] = [ItemCount] + @ItemCount
   ,[RecordsWritten] = [RecordsWritten] + @RecordsWritten
   ,[Errors] = [Errors] + @Errors
   ,[Size] = [Size] + @Size
WHERE Id = @Id;
SELECT [Id], [Title], [ItemTotal], [ItemCount], 
[RecordsWritten], [Errors], [Size], [Status] as [StatusCode]
FROM [tblEDSessions]
WHERE [Id]=@Id;
")
                .AddIntParameter("@Id", session.Id)
                .AddIntParameter("@ItemTotal", session.ItemTotal)
                .AddIntParameter("@ItemCount", session.ItemCount)
                .AddIntParameter("@RecordsWritten", session.RecordsWritten)
                .AddIntParameter("@Errors", session.Errors)
                .AddLongParameter("@Size", session.Size)
                .Execute();
        }

        /// <summary>
        /// Reads every counter. Size is read as Int64, and the status comes from the StatusCode
        /// alias, not from the Status column name.
        /// </summary>
        private EdSession ParseFullEdSession(DbDataReader reader)
        {
            var id = reader.GetInt32("Id");
            var title = reader.GetString("Title");
            var itemTotal = reader.GetInt32("ItemTotal");
            var itemCount = reader.GetInt32("ItemCount");
            var recordsWritten = reader.GetInt32("RecordsWritten");
            var errors = reader.GetInt32("Errors");
            var size = reader.GetInt64("Size");
            var statusCode = reader.GetInt32("StatusCode");
            return new EdSession(id, title, itemTotal, itemCount, recordsWritten, errors, size, statusCode);
        }

        /// <summary>
        /// Only Id and Title are read, matching the OUTPUT of Create and the SELECT of GetAll.
        /// </summary>
        private EdSession ParseMinEdSession(DbDataReader reader)
        {
            var id = reader.GetInt32("Id");
            var title = reader.GetString("Title");
            return new EdSession(id, title);
        }
    }
}
