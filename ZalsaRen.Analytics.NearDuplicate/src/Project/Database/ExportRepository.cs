/*
 * Reads stored export runs back out of the Polaris tables. GetExportResultsByDocId joins two
 * queries, real near-duplicate rows and fixed rows for documents whose HashID is 0.
 * GetExportResult turns each row into a DocID-keyed pair, so both queries must return the same
 * seven-column layout.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.SqlServer.Server;
using static IXVARO.Analytics.Common.Database.SqlDatabase;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
  /// <summary>
  /// GetMostRecentResultSet maps the NULL that MAX gives on an empty ExportStats table to 0.
  /// </summary>
  internal class ExportRepository : IExportRepository
  {
    public ExportRepository(IXVARO.Analytics.Common.Database.IDatabase database)
    {
      if (null == database) { throw new System.ArgumentNullException(nameof(database)); }

      this._database = database;
    }

    /// <inheritdoc />
    public int GetMostRecentResultSet() 
      => this._database.ExecuteScalar(
        "SELECT MAX(id) FROM Polaris.ExportStats",
        reader => reader.IsDBNull(0) ? 0 : reader.GetInt32(0));

    /// <inheritdoc />
    public IList<Hash> GetHashesForExport(int statId) 
      => this._database.ExecuteCollection<Hash>(@"
SELECT h.[Id],
       h.[DocSet],
       h.[HashCode]
FROM [Polaris].[ExportResults] r
JOIN [Polaris].[Hashes] h ON r.[DocID] = h.[ID]
WHERE r.[ExportID] = @exportId;",
        System.Data.CommandType.Text,
        new SqlParameter("@exportId", statId));

    /// <inheritdoc />
    public IEnumerable<KeyValuePair<string, ExportResult>> GetExportResultsByDocId(int exportId)
    {
      // ExportResults.DocID holds hash ids, so every document sharing a hash gets its own row
      // carrying that hash's cluster, family and document position.
      var nearDupes = this.GetNearDupeResults(exportId);
      // Documents with HashID 0 have no hash row to join, so they are read separately.
      var zeroByteDocs = this.GetResultsForZeroByteDocs(exportId);

      return nearDupes.Concat(zeroByteDocs);
    }

    private IEnumerable<KeyValuePair<string, ExportResult>> GetNearDupeResults(int exportId)
    {
      var parameters = new[] { new SqlParameter("@exportId", exportId) };
      return this._database.ExecuteCollection(
        @"
SELECT d.[DocID],
       e.[DocID],
       e.[ClusterSort],
       e.[FamilySort],
       e.[DocumentSort],
       e.[ismaster],
       e.[score]
FROM [polaris].[Documents] d
INNER JOIN [polaris].[ExportResults] e
    ON d.[HashID] = e.[DocID]
WHERE e.[ExportID] = @ExportID
ORDER BY e.[ClusterSort],
         e.[FamilySort],
         e.[DocumentSort],
         d.[ID];", 
        reader => ExportRepository.GetExportResult(reader, exportId),
        System.Data.CommandType.Text,
        parameters);
    }

    /// <summary>
    /// Each document with HashID 0 becomes its own master with hash id 0, cluster 0, family 0,
    /// document sort 1 and score 100. The CASTs make columns 5 and 6 bit and tinyint, so
    /// GetExportResult can read them with GetBoolean and GetByte; a bare integer literal would not
    /// read as those types.
    /// </summary>
    private IEnumerable<KeyValuePair<string, ExportResult>> GetResultsForZeroByteDocs(int exportId)
      => this._database.ExecuteCollection(
        @"
SELECT [DocID],
       0,
       0,
       0,
       1,
       CAST (1 AS BIT),
       CAST (100 AS TINYINT)
FROM [Polaris].[Documents]
WHERE [HashID] = 0
ORDER BY [DocID];", 
        reader => ExportRepository.GetExportResult(reader, exportId));

    /// <summary>
    /// Columns are read by position: 0 is the DocID key, 1 is the hash id, 2 to 4 are the sort
    /// values, 5 is the master flag and 6 is the score. The export id comes from the caller, not
    /// from the row.
    /// </summary>
    private static KeyValuePair<string, ExportResult> GetExportResult(System.Data.Common.DbDataReader reader, int exportId)
    {
      var docId = reader.GetString(0);
      var hashDocId = reader.GetInt32(1);
      var clusterSort = reader.GetInt32(2);
      var familySort = reader.GetInt32(3);
      var documentSort = reader.GetInt32(4);
      var isMaster = reader.GetBoolean(5);
      var score = reader.GetByte(6);
      var result = new KeyValuePair<string, ExportResult>(docId, new ExportResult(exportId, hashDocId, clusterSort, familySort, documentSort, isMaster, score));

      return result;
    }

    private static SqlDataRecord ToSqlDataRecord(int id)
    {
      var record = new SqlDataRecord(ExportRepository.Metadata);
      record.SetInt32(0, id);
      return record;
    }

    private readonly IXVARO.Analytics.Common.Database.IDatabase _database;
    private static readonly SqlMetaData[] Metadata = new[]
    {
      new SqlMetaData("@id", System.Data.SqlDbType.Int),
    };
  }
}
