/*
 * Maps a directory path to a row id in the Directories table. An existing row whose PathChecksum
 * matches the MD5 of the path is reused; otherwise a row is inserted. One SqlCommand is built in
 * the constructor and reused by every LogDirectory call, which sets its parameter, attaches a
 * fresh connection and reads the id back as a scalar.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Data
{
    /// <summary>
    ///     Records directory paths in the database and returns their ids.
    /// </summary>
    public class DirectoryWriter : DataManagerBase
    {
        /// <summary>
        /// Shared by all calls on this instance, so calls must not overlap.
        /// </summary>
        private readonly SqlCommand _directoryInsert = new SqlCommand();

        public DirectoryWriter(IEdaCase edaCase)
            : base(edaCase)
        {
            // The @Path parameter must exist before LogDirectory indexes it by name.
            PrepareCommands();
        }

        public int LogDirectory(string directory)
        {
            _directoryInsert.Parameters["@Path"].Value = directory;

            // Each call opens its own connection and disposes it after reading the id.
            using (var insertConnection = new SqlConnection(ConnectionString))
            {
                _directoryInsert.CommandTimeout = CommandTimeout;
                _directoryInsert.Connection = insertConnection;
                insertConnection.Open();
                return (int) _directoryInsert.ExecuteScalar();
            }
        }

        private void PrepareCommands()
        {
            _directoryInsert.CommandType = CommandType.Text;
            _directoryInsert.CommandTimeout = CommandTimeout;
            // When no row matches, @Id stays NULL, and NULL > 0 is not true, so the insert branch
            // runs and returns the new identity.
            _directoryInsert.CommandText = @"
            DECLARE @Id int
            SET @Id = (SELECT TOP 1 [Id] FROM [dbo].[Directories] WHERE [PathChecksum]=HashBytes('MD5',@Path))
            IF @Id > 0
            BEGIN
               SELECT @Id
            END
            ELSE
            BEGIN
               INSERT INTO [dbo].[Directories] 
                  ([Path])
               VALUES
                  (@Path)
               SET @Id=SCOPE_IDENTITY()
               SELECT @Id
            END
            ";

            _directoryInsert.Parameters.Add("@Path", SqlDbType.NVarChar);
        }
    }
}
