/*
 * Loads incoming documents into the Polaris tables and lists the stored document ids. CreateDocSet
 * sends all records as one table-valued parameter to the DocSet_Create stored procedure. It reads
 * back the procedure's rows and collects the docId of each row whose $action is not INSERT.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.NearDuplicate.Controller.Ingest;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
  /// <summary>
  /// Repository for Inserting upstreame data into Sql Server.
  /// </summary>
  internal class IngestionRepository : IIngestionRepository
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="IngestionRepository" /> class.
    /// </summary>
    /// <param name="database">The database.</param>
    /// <exception cref="System.ArgumentNullException">database</exception>
    public IngestionRepository(IXVARO.Analytics.Common.Database.IDatabase database)
    {
      if (null == database) { throw new System.ArgumentNullException(nameof(database)); }

      this._database = database;
    }

    /// <inheritdoc />
    public IList<string> CreateDocSet(IList<IngestionRecord> documents)
    {
      using (var connection = this._database.CreateConnection())
      using (var command = connection.CreateCommand())
      {
        // allow for long-running ingestions.
        command.CommandTimeout = 5 * 60; // 5 minutes.
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "Polaris.DocSet_Create";

        var inputParameter = command.Parameters.Add("@input", SqlDbType.Structured);
        inputParameter.TypeName = "Polaris.DocumentList";
        // Each IngestionRecord converts itself to a SqlDataRecord, and the whole list is built
        // before the command runs.
        inputParameter.Value = documents.Select(x => x.ToSqlDataRecord()).ToList();

        var badDocs = new List<string>();
        using (var reader = command.ExecuteReader())
        {
          // Ordinals are looked up once by name, so the procedure's result must expose $action and
          // docId columns.
          var doAction = reader.GetOrdinal("$action");
          var docId = reader.GetOrdinal("docId");

          while (reader.Read())
          {
            // Any action other than INSERT marks that docId as bad. An empty list means every
            // returned row was an insert.
            if (reader.GetString(doAction) != "INSERT")
            {
              badDocs.Add(reader.GetString(docId));
            }
          }

          return badDocs;
        }
      }
    }

    /// <inheritdoc />
    public IEnumerable<string> GetDocumentIds()
      => this._database.ExecuteCollection<string>("SELECT [docid] FROM [Polaris].[Documents]");

    private readonly IXVARO.Analytics.Common.Database.IDatabase _database;
  }
}
