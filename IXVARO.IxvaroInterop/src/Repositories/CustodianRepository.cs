using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using IXVARO.IxvaroInterop.Custodians;

namespace IXVARO.IxvaroInterop.Repositories
{
    /// <summary>
    /// Provides database access to the tblCustodians table within a IXVARO case, to create and read custodians.
    /// </summary>
    public class CustodianRepository : ICustodianRepository
    {
        private readonly QueryExecutor Qex;
        /// <exception cref="ArgumentNullException">
        /// <paramref name="database"/> is <c>null</c>.
        /// </exception>
        internal CustodianRepository(IDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database");
            }

            // One query builder is created for the whole repository and reused by every method.
            Qex = QueryStart.WithDatabase(database);
        }

        /// <summary>
        /// This method creates a custodian record in the tblCustodians table. 
        /// </summary>
        /// <param name="name">The name of the custodian</param>
        /// <param name="description">The description of the custodian</param>
        /// <exception cref="DuplicateNameException">An attempt was made to create a custodian with a duplicate name.</exception>
        /// <exception cref="IxvaroDatabaseException">Some other database error occurred, refer to inner exception for details</exception>
        /// <returns>
        /// An instance of <see cref="Custodian"/> that represents the custodian that was created.
        /// </returns>
        public Custodian Create(string name, string description = "")
        {
            try
            {
                // OUTPUT returns the inserted row, including its generated ID, in the same
                // statement, so no second query is needed.
                return Qex.ReturnsCollection(ParseCustodian).WithText(@"
INSERT INTO [tblCustodians] ([Name], [Description]) 
OUTPUT Inserted.[ID], Inserted.[Name], Inserted.[Description] 
VALUES (@name, @description)
")
                  .AddStringParameter("@name", name)
                  .AddStringParameter("@description", description)
                  .Execute().FirstOrDefault();
            }
            catch (DbException e)
            {
                // Duplicate-key errors become DuplicateNameException so managers can catch them
                // and reload their caches; every other database error becomes
                // IxvaroDatabaseException.
                var err = SqlExceptionHelper.Interpret(e);
                if (SqlExceptionHelper.IsDuplicateError(err))
                {
                    throw new DuplicateNameException("A custodian with that name already exists", e);
                }
                throw new IxvaroDatabaseException("An error occurred creating the custodian.", e);
            }
        }


        /// <summary>
        /// Returns the Custodian by the Custodian's internal ID
        /// </summary>
        /// <param name="id">Custodian's internal ID</param>
        public Custodian Get(Int32 id)
        {
            // Depending on ReturnsScalar, this may return null when no custodian has the given ID.
            return Qex.ReturnsScalar(ParseCustodian).WithText(@"
SELECT [Id], [Name], [Description]
FROM [tblCustodians]
WHERE [ID]=@Id;
")
                .AddIntParameter("@Id", id)
                .Execute();
        }

        /// <summary>
        /// Returns the custodian by name.
        /// </summary>
        /// <param name="name">Name of the custodian to find</param>
        public Custodian Get(string name)
        {
            // Whether the name match ignores case depends on the column's collation in the
            // database.
            return Qex.ReturnsScalar(ParseCustodian).WithText(@"
SELECT [Id], [Name], [Description]
FROM [tblCustodians]
WHERE [Name]=@Name;
")
               .AddStringParameter("@Name", name)
               .Execute();   
        }


        public IList<Custodian> GetAllCustodians()
        {
            return Qex.ReturnsCollection(ParseCustodian)
                      .WithText(@"SELECT [ID], [Name], [Description] FROM [tblCustodians]").Execute();
        }

        /// <summary>
        /// Parses a result from the database into a custodian object
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        private static Custodian ParseCustodian(DbDataReader reader)
        {
            Int32 id = reader.GetInt32("Id");
            string name = reader.GetString("Name");
            // Description may be null in the table, while ID and Name are read as required.
            string description = reader.GetStringNullable("Description");

            return new Custodian(id, name, description);
        }
    }
}
