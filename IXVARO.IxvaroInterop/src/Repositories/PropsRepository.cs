/*
 * Reads and writes name/value settings in tblProps. GetAllProps returns every row as a pair, and
 * Upsert updates the value for a name or inserts a new row when no row has that name.
 */
using System;
using System.Collections.Generic;
using VELMELIA.GenUtils.Sql;

namespace IXVARO.IxvaroInterop.Repositories
{
    public class PropsRepository : IPropsRepository
    {
        private readonly QueryExecutor Qex;

        internal PropsRepository(IDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }

            Qex = QueryStart.WithDatabase(database);
        }

        public IList<KeyValuePair<string, string>> GetAllProps()
        {
            return Qex
                .ReturnsCollection(r => new KeyValuePair<string, string>(r.GetString(0), r.GetString(1)))
                .WithText("SELECT [Name], [Value] FROM [tblProps]")
                .Execute();
        }

        public void Upsert(string name, string value)
        {
            // If several rows share the name, the UPDATE branch changes all of them.
            Qex
                .ReturnsNothing()
                .WithText("""

                              IF EXISTS (SELECT 1 FROM [tblProps] WHERE [Name] = @Name)
                                  UPDATE[tblProps] SET [Value] = @Value WHERE [Name] = @Name
                              ELSE
                                  INSERT INTO[tblProps] ([Name], [Value]) VALUES(@Name, @Value)

                          """)
                .AddStringParameter("@Name", name)
                .AddStringParameter("@Value", value)
                .Execute();
        }
    }
}
