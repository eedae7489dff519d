/*
 * Creates and reads folder rows in [tblFolders] through a QueryExecutor that the constructor
 * builds once from the given database. Every query returns Id and Name columns, and ParseEdFolder
 * turns each row into an EdFolder. Create inserts the row and reads it back in the same statement.
 * Database failures during Create are translated into a duplicate-name exception or a general
 * database exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using IXVARO.IxvaroInterop.EdFolders;
using VELMELIA.GenUtils.Sql;
using Microsoft.Data.SqlClient;

namespace IXVARO.IxvaroInterop.Repositories
{
    internal class EdFolderRepository
    {
        private readonly QueryExecutor Qex;

        internal EdFolderRepository(IDatabase database)
        {
            if (database == null) { throw new ArgumentNullException(nameof(database)); }

            this.Qex = QueryStart.WithDatabase(database);
        }

        public EdFolder Create(string name)
        {
            // Only null is rejected here; an empty or blank name is still sent to the database.
            if (name == null) { throw new ArgumentException(nameof(name)); }

            try
            {
                // OUTPUT returns the generated Id together with the name, so one round trip both
                // inserts the folder and builds the result.
                return this.Qex
                    .ReturnsScalar<EdFolder>(this.ParseEdFolder)
                    .WithText(@"
INSERT INTO [tblFolders] ([Name]) 
OUTPUT inserted.Id, inserted.Name 
VALUES (@name)
")
                    .AddStringParameter("@name", name)
                    .Execute();
            }
            catch (DbException ex)
            {
                // Provider-specific errors are translated first, so a unique-key violation on Name
                // surfaces as DuplicateNameException and every other database failure surfaces as
                // IxvaroDatabaseException.
                var translated = SqlExceptionHelper.Interpret(ex);
                if (SqlExceptionHelper.IsDuplicateError(translated))
                {
                    throw new DuplicateNameException("A folder with that name already exists", ex);
                }

                throw new IxvaroDatabaseException("An error occurred creating the folder.", ex);
            }
        }

        public EdFolder Get(int id)
        {
            // Looks the folder up by its key, so at most one row can match.
            return this.Qex.ReturnsScalar<EdFolder>(
                this.ParseEdFolder
            )
            .WithText(@"
SELECT [Id], [Name]
FROM [tblFolders]
WHERE [ID]=@Id;
")
            .AddIntParameter("@Id", id)
            .Execute();
        }

        public EdFolder Get(string name)
        {
            // The rows are read as a collection and FirstOrDefault takes the first, so a name with
            // no match returns null.
            return this.Qex.ReturnsCollection<EdFolder>(
                this.ParseEdFolder
            )
            .WithText(@"
SELECT [Id], [Name]
FROM [tblFolders]
WHERE [Name]=@Name;
")
            .AddStringParameter("@Name", name)
            .Execute()
            .FirstOrDefault();
        }

        public IList<EdFolder> GetAll()
        {
            // No filter or ORDER BY is applied, so the list holds every folder in whatever order
            // the server returns.
            return this.Qex.ReturnsCollection<EdFolder>(
                this.ParseEdFolder
            )
            .WithText("SELECT [Id], [Name] FROM [tblFolders]")
            .Execute();
        }

        private EdFolder ParseEdFolder(DbDataReader reader)
        {
            // The column names read here must match those returned by every SELECT and by the
            // OUTPUT clause above.
            var id = reader.GetInt32("Id");
            var name = reader.GetString("Name");
            return new EdFolder(id, name);
        }
    }
}
