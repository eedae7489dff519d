/*
 * Backs grouping. It reads document and hash ids, creates an ExportStats row for a run, stores
 * ExportResult rows and rebuilds a stored run as clusters of families of document ids.
 * ExportResults.DocID is written from ExportResult.HashId, so results are keyed by hash id while
 * Documents maps each DocID to its hash. IsGroupingRequired takes the highest ExportID in
 * ExportResults as the latest run. It returns true when either threshold setting differs from that
 * run's stored value, or when any hash other than id 0 has no row in that run. With no results at
 * all the run id is NULL, so any non-zero hash counts as missing.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using IXVARO.Analytics.Common.Database;
using ZalsaRen.Analytics.NearDuplicate.Controller.Grouping;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
  internal class GroupingRepository : IGroupingRepository
  {
    public GroupingRepository(IXVARO.Analytics.Common.Database.IDatabase database)
    {
      if (null == database) { throw new System.ArgumentNullException(nameof(database)); }

      this._database = database;
    }

    /// <inheritdoc />
    public IEnumerable<string> GetDocIds() => this._database.ExecuteCollection<string>("SELECT [DocID] FROM [Polaris].[Documents]");

    /// <inheritdoc />
    public IEnumerable<int> GetHashesForDocIds(IEnumerable<string> docIds)
    {
      // Each DocID becomes a row of the table-valued parameter. With no ids the query is skipped
      // and an empty sequence is returned.
      var records = docIds.Select(SqlProject.ToSqlDataRecord).ToList();
      if (!records.Any())
      {
        return Enumerable.Empty<int>();
      }

      var param = new SqlParameter
      {
        SqlDbType = System.Data.SqlDbType.Structured,
        ParameterName = "@input",
        TypeName = "Polaris.DocIdList",
        Value = records,
      };

      // Several documents can share one HashId, so Distinct keeps each hash once. For example,
      // three copies of one file yield a single id.
      return this._database.ExecuteCollection<int>(@"
SELECT [HashId]
FROM [Polaris].[Documents]
WHERE [DocID] IN (SELECT [DocID]
                  FROM @input);",
          System.Data.CommandType.Text,
          param)
        .Distinct();
    }

    /// <inheritdoc />
    public ExportStat CreateNewExport(string name, byte clusterThreshold, byte familyThreshold, int? previousResultSetId)
    {
      // When there is no previous run, basedOn is stored and returned as 0.
      var basedOn = previousResultSetId ?? 0;

      var parameters = new[]
      {
        new SqlParameter("@name", name),
        new SqlParameter("@clusterThreshold", clusterThreshold),
        new SqlParameter("@familyThreshold", familyThreshold),
        new SqlParameter("@basedOn", basedOn),
      };

      // OUTPUT hands back the new identity and the server-side GETDATE value in the same
      // statement. The returned ExportStat therefore carries the stored creation date, not a
      // client clock.
      var newIdAndCreationDate =
        this._database.ExecuteScalar<System.Tuple<int, System.DateTime>>(
          @"INSERT INTO [Polaris].[ExportStats]
  (name, clusterThreshold, familyThreshold, creationDate, basedOn)
OUTPUT inserted.id, inserted.creationDate
VALUES (@name, @clusterThreshold, @familyThreshold, GETDATE(), @basedOn)", System.Data.CommandType.Text, parameters);

      return new ExportStat(
        newIdAndCreationDate.Item1,
        name,
        clusterThreshold,
        familyThreshold,
        newIdAndCreationDate.Item2,
        basedOn);
    }

    /// <inheritdoc />
    public ResultSet GetResultSet(int id)
    {
      // The thresholds come from the ExportStats row, and the document ids come from the
      // ExportResults rows with the same id.
      var resultSet = this.GetExportStat(id);

      var clusterQuery = new SqlParameter("@resultset", id);
      // Rows are (DocID, ClusterSort, FamilySort, IsMaster). GroupBy keeps keys in first-seen
      // order, so the SQL ordering fixes the order of clusters and families, and OrderByDescending
      // puts the master first in each family. For example, rows (10,1,1,false), (11,1,1,true) and
      // (12,1,2,true) give cluster 1 with families [11, 10] and [12].
      var results = this._database.ExecuteCollection<System.Tuple<int, int, int, bool>>(
          "SELECT [DocID], [ClusterSort], [FamilySort], [IsMaster] " +
          "FROM [Polaris].[ExportResults] " +
          "WHERE [ExportID] = @resultset " +
          "ORDER BY [ClusterSort], [FamilySort], [IsMaster] desc;",
          System.Data.CommandType.Text,
          new[] { clusterQuery })
        .GroupBy(r => r.Item2)
        .Select(cluster => new Cluster(
          cluster.GroupBy(r2 => r2.Item3)
          .Select(
            family => new Family(
              family.OrderByDescending(r3 => r3.Item4).Select(r3 => r3.Item1)))));

      return new ResultSet(
        resultSet.Id,
        resultSet.ClusterThreshold,
        resultSet.FamilyThreshold,
        results);
    }

    /// <summary>
    /// The id column is not selected; the caller's id is placed into the ExportStat.
    /// </summary>
    private ExportStat GetExportStat(int id)
    {
      var parser = new ResultParser<ExportStat>(
        reader => new ExportStat(
          id,
          reader.GetString(0),
          reader.GetByte(1),
          reader.GetByte(2),
          reader.GetDateTime(3),
          reader.GetInt32(4)));
      var parameter = new SqlParameter("@id", id);

      return this._database.ExecuteScalar(
        "SELECT name, clusterThreshold, familyThreshold, creationDate, basedOn FROM Polaris.ExportStats WHERE id = @id",
        parser,
        System.Data.CommandType.Text,
        parameter);
    }

    /// <inheritdoc />
    public ExportStat GetMostRecentResultSet()
    {
      // Column indexes are one higher than in GetExportStat because id is selected here as column
      // 0.
      var parser = new ResultParser<ExportStat>(
        reader =>
          new ExportStat(
            reader.GetInt32(0),
            reader.GetString(1),
            reader.GetByte(2),
            reader.GetByte(3),
            reader.GetDateTime(4),
            reader.GetInt32(5)));

      // The row with the highest id is taken as the newest run.
      return this._database.ExecuteScalar(
        "SELECT TOP (1) id, name, clusterThreshold, familyThreshold, creationDate, basedOn FROM Polaris.ExportStats ORDER BY id DESC",
        parser);
    }

    /// <inheritdoc />
    public void InsertExportResult(ExportResult result)
    {
      // The hash id goes into the docId column, which matches the joins that read
      // ExportResults.DocID as a hash id.
      var parameters = new[]
      {
        new SqlParameter("@exportId", result.ExportId),
        new SqlParameter("@docId", result.HashId),
        new SqlParameter("@clusterSort", result.Cluster),
        new SqlParameter("@familySort", result.Family),
        new SqlParameter("@documentSort", result.DocumentSort),
        new SqlParameter("@isMaster", result.IsMaster),
        new SqlParameter("@score", result.Score),
      };

      this._database.ExecuteNonQuery(
          @"INSERT INTO Polaris.ExportResults
  (exportId, docId, clusterSort, familySort, documentSort, isMaster, score)
VALUES
  (@exportId, @docId, @clusterSort, @familySort, @documentSort, @isMaster, @score)", System.Data.CommandType.Text, parameters);
    }

    /// <inheritdoc />
    public IList<Similar> GetSimilarsForHash1(int hashId)
    {
      var parameter = new SqlParameter("@hash1", hashId);
      return this._database.ExecuteCollection<Similar>(
        "SELECT @hash1 AS hash1, hash2, clusterScore, familyScore FROM Polaris.Similars WHERE hash1 = @hash1" /* alias
         results and always insert hash1 to prevent lookups in the array */,
        System.Data.CommandType.Text,
        parameter);
    }

    /// <inheritdoc />
    public bool IsGroupingRequired()
      => 0 < this._database.ExecuteScalar(@"
DECLARE @resultSet INT = (
    SELECT MAX([ExportID])
    FROM [Polaris].[ExportResults]
);
DECLARE @clusterThreshold TINYINT = (
    SELECT CAST([value] AS NVARCHAR(MAX))
    FROM [Polaris].[Settings]
    WHERE [Name] = N'ClusterThreshold'
);
DECLARE @familyThreshold TINYINT = (
    SELECT CAST([value] AS NVARCHAR(MAX))
    FROM [Polaris].[Settings]
    WHERE [Name] = N'FamilyThreshold'
);
SELECT CASE
    WHEN @clusterThreshold <> (SELECT ClusterThreshold
                               FROM Polaris.ExportStats
                               WHERE [ID] = @resultSet)
        THEN 1
    WHEN @familyThreshold <> (SELECT FamilyThreshold
                              FROM Polaris.ExportStats
                              WHERE [ID] = @resultSet)
        THEN 1
    WHEN EXISTS (SELECT * FROM [Polaris].[Hashes] h
                 LEFT JOIN [Polaris].[ExportResults] r
                    ON	r.ExportID = @resultSet
                    AND r.[DocID] = h.[ID]
                 WHERE	r.[DocID] IS NULL
                    AND h.[id] <> 0)
        THEN 1
    ELSE 0 END",
        new ResultParser<int>(reader => reader.GetInt32(0)));

    private readonly IXVARO.Analytics.Common.Database.IDatabase _database;
  }
}
