/*
 * Hands out comparison work stored as WorkUnits, each identified by a set1 and set2 doc set pair.
 * A caller claims a unit with GetUnfinishedWorkUnit, reads TCodes per doc set and keeps the claim
 * alive with TouchWorkUnit. It then either submits the unit, which marks it complete and stores
 * its Similars in one transaction, or releases it. In these statements status 0 is free, 1 is
 * claimed and 2 is complete. The Workstation value ties a claim to the machine that made it, and
 * ResetIndexing returns every unit to status 0 and empties Similars.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using IXVARO.Analytics.Common.Database;
using IXVARO.Analytics.Common.ExtensionMethods;
using Microsoft.SqlServer.Server;
using static IXVARO.Analytics.Common.Database.SqlDatabase;

namespace ZalsaRen.Analytics.NearDuplicate.Project.Database
{
  /// <summary>
  /// Repository for fetching docset ids and score data from Sql Server.
  /// </summary>
  public class IndexingRepository : IIndexingRepository
  {
    /// <summary>
    /// The metadata for inserting a SQL data row
    /// </summary>
    private static readonly SqlMetaData[] Metadata = new[]
    {
      new SqlMetaData("hash1", SqlDbType.Int),
      new SqlMetaData("hash2", SqlDbType.Int),
      new SqlMetaData("clusterScore", SqlDbType.TinyInt),
      new SqlMetaData("familyScore", SqlDbType.TinyInt),
    };

    /// <summary>
    /// Truncated to 16 characters. The same value is written when a unit is claimed or completed
    /// and compared when it is released, so those statements must all use this field.
    /// </summary>
    private static readonly string WorkstationName = Environment.MachineName.Truncate(16);

    /// <summary>
    /// Initializes a new instance of the <see cref="IndexingRepository" /> class.
    /// </summary>
    /// <param name="database">The database.</param>
    /// <exception cref="ArgumentNullException">database</exception>
    public IndexingRepository(IDatabase database)
    {
      if (null == database) { throw new ArgumentNullException(nameof(database)); }

      this._database = database;
    }

    /// <inheritdoc />
    public WorkUnit GetUnfinishedWorkUnit(TimeSpan interval)
    {
      // Columns follow the OUTPUT clause order: set1, set2, status, last activity, progress and
      // workstation. The last activity and workstation may be NULL.
      var parser =
        new ResultParser<WorkUnit>(
          reader => new
            WorkUnit(
              reader.GetInt32(0),
              reader.GetInt32(1),
              (WorkUnitStatus)reader.GetByte(2),
              reader.GetDateTimeNullable(3),
              reader.GetByte(4),
              reader.GetStringNullable(5)));

      var parameters = new[]
      {
        new SqlParameter("@workstation", WorkstationName),
        new SqlParameter("@interval", interval.TotalSeconds),
      };

      // UPDATE TOP (1) with OUTPUT picks and claims a row in a single statement, with no separate
      // select. A unit qualifies if it is not complete and was either never active or has been
      // idle longer than the interval, so a claim whose worker stopped touching it can be taken
      // over. For example, with a 600-second interval, a status 1 unit last active 700 seconds ago
      // is reclaimed, while one active 300 seconds ago is not.
      const string statement =
        @"
UPDATE TOP (1) [Polaris].[WorkUnits]
SET [Status] = 1,
    [LastActivity] = GETDATE(),
    [Workstation] = @workstation
OUTPUT inserted.[set1],
       [inserted].[set2],
       [inserted].[status],
       inserted.[lastActivity],
       inserted.[progress],
       inserted.[workstation]
WHERE [Status] < 2 
  AND ([lastActivity] IS NULL OR DATEDIFF(second, [lastactivity], GETDATE()) > @interval);";

      return this._database.ExecuteScalar(statement, parser, CommandType.Text, parameters);
    }

    /// <inheritdoc />
    public void TouchWorkUnit(int set1Id, int set2Id)
    {
      var parameters = new[]
      {
        new SqlParameter("@set1", set1Id),
        new SqlParameter("@set2", set2Id),
      };

      // Refreshes only LastActivity. This keeps a long-running unit within the idle interval that
      // GetUnfinishedWorkUnit uses to reclaim units.
      this._database.ExecuteNonQuery(
        "UPDATE [Polaris].[WorkUnits] SET [LastActivity] = GETDATE() WHERE [set1] = @set1 AND [set2] = @set2",
        CommandType.Text,
        parameters);
    }

    /// <inheritdoc />
    public IList<TCode> GetTCodesForDocSet(int setId)
    {
      // Returns the TCodes of every hash whose docset equals the given set.
      const string statement =
        @"
SELECT [TCodes].id, characterCount, code
FROM [Polaris].[TCodes]
JOIN [Polaris].[Hashes] ON [TCodes].id = [Hashes].id
WHERE [Hashes].docset = @docset";

      return this._database.ExecuteCollection<TCode>(
        statement,
        CommandType.Text,
        new SqlParameter("@docset", setId));
    }

    /// <inheritdoc />
    public bool SubmitWorkUnit(WorkUnit workUnit, List<Similar> similars)
    {
      using (var connection = this._database.CreateConnection())
      using (var transaction = connection.BeginTransaction())
      {
        // If no row was still at status 1, nothing is inserted and the transaction is disposed
        // without a commit, which rolls it back.
        if (!IndexingRepository.MarkUnitAsComplete(workUnit, connection, transaction))
        {
          return false;
        }

        this.InsertSimilars(similars, connection, transaction);
        // The completion mark and the inserted similars commit together.
        transaction.Commit();
        return true;
      }
    }

    /// <inheritdoc />
    public void ReleaseWorkUnit(WorkUnit aUnit)
    {
      var parameters = new[]
      {
        new SqlParameter("@set1", aUnit.Set1Id),
        new SqlParameter("@set2", aUnit.Set2Id),
        new SqlParameter("@workstation", WorkstationName),
      };

      // Only a status 1 unit claimed under this machine's name goes back to status 0, so a unit
      // since reclaimed by another workstation is left alone.
      this._database.ExecuteNonQuery(
        "UPDATE [Polaris].[WorkUnits] SET status = 0, lastActivity = GETDATE(), Workstation = NULL " +
        "WHERE set1 = @set1 AND set2 = @set2 AND status = 1 AND workstation = @workstation",
        CommandType.Text,
        parameters);
    }

    /// <inheritdoc />
    public int CountWorkUnits()
      => this._database.ExecuteScalar(
        "SELECT COUNT(*) FROM [Polaris].[Workunits]",
        new ResultParser<int>(reader => reader.GetInt32(0)));

    /// <inheritdoc />
    public int CountCompletedWorkUnits()
      => this._database.ExecuteScalar(
        "SELECT COUNT(*) FROM [Polaris].[Workunits] WHERE status = 2",
        new ResultParser<int>(reader => reader.GetInt32(0)));

    /// <inheritdoc />
    public void ResetIndexing()
    {
      using (var connection = this._database.CreateConnection())
      using (var transaction = connection.BeginTransaction())
      {
        // Both statements run in one transaction, and TRUNCATE is transactional in SQL Server, so
        // a failure in either one undoes both.
        try
        {
          SqlDatabase.ExecuteNonQuery(
            connection,
            transaction,
            "UPDATE Polaris.WorkUnits SET status = 0, progress = 0, lastactivity = null",
            CommandType.Text);
          SqlDatabase.ExecuteNonQuery(
            connection,
            transaction,
            "TRUNCATE TABLE Polaris.Similars",
            CommandType.Text);
          transaction.Commit();
        }
        catch
        {
          transaction.Rollback();
          throw;
        }
      }
    }

    /// <summary>
    /// Marks the work unit as complete for this workstation.
    /// </summary>
    /// <returns><c>true</c> if the work unit was still in progress and has been marked.</returns>
    private static bool MarkUnitAsComplete(WorkUnit workUnit, SqlConnection connection, SqlTransaction transaction)
    {
      var parameters = new[]
      {
        new SqlParameter("@set1", workUnit.Set1Id),
        new SqlParameter("@set2", workUnit.Set2Id),
        new SqlParameter("@workstation", WorkstationName),
      };

      // Returns true only if at least one row was still at status 1. That row then records this
      // machine as its Workstation.
      return 0 < SqlDatabase.ExecuteNonQuery(
        connection,
        transaction,
        "UPDATE [Polaris].[WorkUnits] SET status = 2, lastActivity = GETDATE(), Workstation = @workstation " +
        "WHERE set1 = @set1 AND set2 = @set2 AND status = 1",
        CommandType.Text,
        parameters);
    }

    /// <summary>
    /// Inserts the similars in batches, skipping pairs that are already stored.
    /// </summary>
    public void InsertSimilars(IEnumerable<Similar> similars, SqlConnection connection, SqlTransaction transaction)
    {
      // Records are sent as table-valued parameters in batches of 5000, all inside the caller's
      // transaction.
      foreach (var batch in similars.Select(IndexingRepository.CreateSqlDataRecord).Batch(5000))
      {
        var input = new SqlParameter("@input", SqlDbType.Structured)
        {
          TypeName = "Polaris.SimilarList",
          Value = batch,
        };

        // NOT EXISTS skips ordered pairs (hash1, hash2) that are already stored, so (1,2) and
        // (2,1) are different pairs. NULLIF turns a family score of 0 into NULL, matching the NULL
        // written for a missing score. For example, 0 and null both store NULL, while 45 stores
        // 45.
        SqlDatabase.ExecuteNonQuery(
          connection,
          transaction,
          @"INSERT INTO [Polaris].[Similars]
	( [hash1], [hash2], [ClusterScore], [FamilyScore] )
SELECT hash1, hash2, clusterScore, NULLIF(familyScore, 0)
FROM @input i
WHERE not exists (select * from [Polaris].[Similars] s
                  WHERE s.[hash1] = i.[hash1] AND s.[hash2] = i.[hash2]);",
          CommandType.Text,
          input);
      }
    }

    /// <summary>
    /// Field positions must match Metadata: hash1, hash2, cluster score, then family score, with a
    /// missing family score sent as DBNull.
    /// </summary>
    private static SqlDataRecord CreateSqlDataRecord(Similar similar)
    {
      var record = new SqlDataRecord(IndexingRepository.Metadata);
      record.SetInt32(0, similar.Hash1Id);
      record.SetInt32(1, similar.Hash2Id);
      record.SetByte(2, similar.ClusterScore);
      if (similar.FamilyScore.HasValue)
      {
        record.SetByte(3, similar.FamilyScore.Value);
      }
      else
      {
        record.SetDBNull(3);
      }

      return record;
    }

    private readonly IDatabase _database;
  }
}
