/*
 * Creates and lists storage volumes in tblVolume, each made of an id and a path. Create inserts a
 * path and reads the generated row back through the OUTPUT clause, turning a duplicate-path error
 * into DuplicateNameException and any other database error into IxvaroDatabaseException.
 * GetAllVolumes returns every row.
 */
using System.Collections.Generic;
using System.Linq;
using VELMELIA.GenUtils.Sql;
using IXVARO.IxvaroInterop.Volume;

namespace IXVARO.IxvaroInterop.Repositories
{
    public class VolumeRepository : IVolumeRepository
    {
        private readonly QueryExecutor Qex;

        internal VolumeRepository(IDatabase database)
        {
            Qex = QueryStart.WithDatabase(database);
        }

        public Volume.Volume Create(string path)
        {
            try
            {
                // Reads by position: column 0 is the generated ID and column 1 is the path,
                // matching the OUTPUT order.
                Volume.Volume parser(System.Data.Common.DbDataReader r)
                {
                    return new Volume.Volume
                    {
                        ID = r.GetInt32(0),
                        Path = r.GetString(1)
                    };
                }
                
                // The insert runs as a collection query so its OUTPUT row can be parsed, and
                // FirstOrDefault returns that row, or null if none comes back.
                return Qex
                    .ReturnsCollection(parser)
                    .WithText("INSERT INTO [tblVolume] ([Path]) OUTPUT Inserted.[ID], Inserted.[Path] VALUES (@path)")
                    .AddStringParameter("@path", path)
                    .Execute()
                    .FirstOrDefault();
            }
            catch (System.Data.Common.DbException ex)
            {
                var interp = SqlExceptionHelper.Interpret(ex);
                
                // A path clash surfaces as DuplicateNameException. All other failures become
                // IxvaroDatabaseException.
                if (SqlExceptionHelper.IsDuplicateError(interp))
                {
                    throw new DuplicateNameException("A volume with that path already exists", ex);
                }

                throw new IxvaroDatabaseException("An error occurred creating the volume.", ex);
            }
        }

        public IList<Volume.Volume> GetAllVolumes()
        {
            // Uses the same positional mapping as Create, so the SELECT must keep ID before Path.
            return Qex
                .ReturnsCollection(r => new Volume.Volume
                {
                    ID = r.GetInt32(0),
                    Path = r.GetString(1)
                })
                .WithText("SELECT [ID], [Path] FROM [tblVolume]")
                .Execute();
        }
    }
}
