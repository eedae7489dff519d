/*
 * Keeps a SQL Server archive of email hashes, builds case repositories by reflection, and stores
 * job parameters as JSON with their type names. Archive rows are created or reset by
 * SaveEmailHashDataForSession, which copies each item's current hashes into the Old columns and
 * blanks the New columns. Rows whose NewMd5Hash is still blank are queued through their parent
 * item by QueueUpTopLevelDocsFromArchive, and WriteNewHashesToArchive fills the New columns per
 * email. UpdateInventoryItemsWithNewHashData then copies only filled rows back to InventoryItems.
 * Each archive method opens and closes its own connection.
 */
namespace IXVARO.Eda.Repositories
{
  #region Namespaces

  using IXVARO.Dps;
  using IXVARO.Eda.Models;
  using IXVARO.Eda.Repositories;
  using IXVARO.EdaData;
  using IXVARO.Eda.Filters;
  using IXVARO.FileIdentification;
  using Microsoft.Data.SqlClient;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Reflection;
  using System;
  using System.Text;
  using System.Web.Script.Serialization;
  using System.Web;

  #endregion Namespaces

  public class EmailHashArchiveRepository
  {
    #region Fields
    /// <summary>
    /// Read once in the constructor, whereas DeduplicationEnabled is read from the case properties
    /// on every WriteNewHashesToArchive call.
    /// </summary>
    private DeduplicationMethods _deduplicationMethod;
    private readonly IEdaCase EdaCase;
    #endregion Fields

    #region Methods

    public EmailHashArchiveRepository(IEdaCase edaCase)
    {
      _deduplicationMethod = edaCase.Properties.DeduplicationMethod;
      EdaCase = edaCase;
    }

    /// <summary>
    /// Deletes every archive row, with no filter by session or source.
    /// </summary>
    public void ClearEmailHashArchive()
    {
      using (var connection = new SqlConnection(EdaCase.Connector.GenerateConnectionString()))
      {
        using (var cmd = connection.CreateCommand())
        {
          connection.Open();
          cmd.CommandText = @"
DELETE FROM [dbo].[EmailHashArchive]
";
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Replaces, rather than appends to, the Errors text on every archive row with this
    /// InventoryId; an unknown id updates nothing and raises no error.
    /// </summary>
    public void LogAsError(int inventoryId, string errorMessage)
    {
      using (var connection = new SqlConnection(EdaCase.Connector.GenerateConnectionString()))
      {
        using (var cmd = connection.CreateCommand())
        {
          connection.Open();
          cmd.CommandText = @"
UPDATE [dbo].[EmailHashArchive]
SET [Errors] = @ErrorMessage
WHERE [InventoryId] = @InventoryId
";
          cmd.Parameters.Add("@InventoryId", SqlDbType.Int).Value = inventoryId;
          cmd.Parameters.Add("@ErrorMessage", SqlDbType.VarChar).Value = errorMessage;

          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Inserts one queue row per distinct parent (InventoryPid) of archive rows whose NewMd5Hash is
    /// still blank. OUTPUT captures the inserted ids so the count is exactly the rows inserted; for
    /// example, three pending emails where two share a parent give 2. Work is flagged as pending
    /// only when that count is above zero.
    /// </summary>
    public int QueueUpTopLevelDocsFromArchive()
    {
      using (var connection = new SqlConnection(EdaCase.Connector.GenerateConnectionString()))
      {
        using (var cmd = connection.CreateCommand())
        {
          connection.Open();
          cmd.CommandText = @"
DECLARE @MyTableVar table(DocID int NOT NULL);
INSERT INTO [dbo].[ProcessQueueItems] (InventoryId, Process)
OUTPUT INSERTED.InventoryId INTO @MyTableVar
SELECT DISTINCT ii.InventoryPid, @Process
FROM [dbo].[EmailHashArchive] eha 
JOIN [dbo].[InventoryItems] ii ON eha.InventoryId = ii.Id
WHERE eha.[NewMd5Hash] = '';
SELECT COUNT(*) FROM @MyTableVar;
";
          cmd.Parameters.Add("@Process", SqlDbType.Int).Value = 4;

          var count = Convert.ToInt32(cmd.ExecuteScalar());
          if (count > 0)
          {
            EdaCase.EdaEnvironment.CaseListings.SetWorkPendingState(EdaCase, isWorkPending: true);
          }
          return count;
        }
      }
    }

    public bool ValidateSessions(IList<string> sessions)
    {
      using (var connection = new SqlConnection(EdaCase.Connector.GenerateConnectionString()))
      {
        using (var cmd = connection.CreateCommand())
        {
          var template = @"
SELECT COUNT(*)
FROM [dbo].[ImportSessions] ss
WHERE ss.Label IN (__IDS__)
";
          // Each label becomes its own parameter. An empty list becomes '' because IN () is
          // invalid T-SQL, so the empty case counts rows labelled with an empty string.
          var ids = sessions.Count == 0
            ? "''"
            : string.Join(",", sessions.Select((x, i) => "@Session" + i));
          cmd.CommandText = template.Replace("__IDS__", ids);
          for (var i = 0; i < sessions.Count; i++)
          {
            // A null label is sent as DBNull, and IN never matches NULL, so it can never be
            // counted.
            cmd.Parameters.Add("@Session" + i, SqlDbType.NVarChar).Value = (object)sessions[i] ?? DBNull.Value;
          }

          connection.Open();

          var count = Convert.ToInt32(cmd.ExecuteScalar());
          return count == sessions.Count;
        }
      }
    }

    /// <summary>
    /// The MERGE covers inventory items in the listed file categories whose source belongs to one
    /// of the named sessions. Existing archive rows get the item's current hashes as Old values,
    /// and missing rows are inserted. In both cases the New columns are set to '', which marks the
    /// row as pending for the queueing and copy-back queries.
    /// </summary>
    public void SaveEmailHashDataForSession(IList<string> sessions)
    {
      using (var connection = new SqlConnection(EdaCase.Connector.GenerateConnectionString()))
      {
        using (var cmd = connection.CreateCommand())
        {
          var template = @"
MERGE [dbo].[EmailHashArchive] AS T
USING
(
 SELECT ii.[Id], ii.[SourceId], ii.[Filename], ii.[CompositeName], ii.[CompositeUri], 
        ii.[Hash], ii.[Md5Hash], ii.[Sha1Hash]
 FROM [dbo].[InventoryItems] ii WITH (NOLOCK)
 JOIN [dbo].[Sources] src ON ii.SourceId = src.Id
 JOIN [dbo].[ImportSessions] ss ON ss.Id = src.ImportSessionId
 WHERE ii.[FileCat] IN (1,6,7,10,22)
   AND ss.Label IN (__IDS__)
) AS S
ON T.InventoryId = S.Id
WHEN MATCHED THEN
    UPDATE SET T.[OldHash] = S.[Hash], 
	           T.[OldMd5Hash] = S.[Md5Hash],
			   T.[OldSha1Hash] = S.[Sha1Hash],
			   T.[NewHash] = '',
	           T.[NewMd5Hash] = '',
			   T.[NewSha1Hash] = ''
WHEN NOT MATCHED THEN
    INSERT ([InventoryId], [SourceId], [Filename], [CompositeName], [CompositeUri], [OldHash], [OldMd5Hash], [OldSha1Hash], [NewHash], [NewMd5Hash], [NewSha1Hash])
	VALUES (S.[Id], S.[SourceId], S.[Filename], S.[CompositeName], S.[CompositeUri], S.[Hash], S.[Md5Hash], S.[Sha1Hash], '', '', '');
";
          // Same parameter list as ValidateSessions; an empty list yields IN (''), which matches
          // only sessions labelled with an empty string.
          var ids = sessions.Count == 0
            ? "''"
            : string.Join(",", sessions.Select((x, i) => "@Session" + i));
          cmd.CommandText = template.Replace("__IDS__", ids);
          for (var i = 0; i < sessions.Count; i++)
          {
            cmd.Parameters.Add("@Session" + i, SqlDbType.NVarChar).Value = (object)sessions[i] ?? DBNull.Value;
          }

          connection.Open();
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Copies the New hashes onto InventoryItems only where NewMd5Hash is not blank, so rows still
    /// pending keep their existing hashes.
    /// </summary>
    public void UpdateInventoryItemsWithNewHashData()
    {
      using (var connection = new SqlConnection(EdaCase.Connector.GenerateConnectionString()))
      {
        using (var cmd = connection.CreateCommand())
        {
          cmd.CommandText = @"
UPDATE ii
SET ii.[Hash]=eha.[NewHash], 
    ii.[Md5Hash]=eha.[NewMd5Hash], 
	ii.[Sha1Hash]=eha.[NewSha1Hash]
FROM [dbo].[InventoryItems] ii 
JOIN [dbo].[EmailHashArchive] eha
  ON ii.[Id] = eha.[InventoryId]
WHERE eha.NewMd5Hash <> ''
";

          connection.Open();
          cmd.ExecuteNonQuery();
        }
      }
    }

    /// <summary>
    /// Builds one batch holding an UPDATE per email document and sends it as a single command. Rows
    /// are matched on filename, source, composite name and composite URI. The return value counts
    /// statements written, not rows changed, so a document that matches no archive row still
    /// counts.
    /// </summary>
    public int WriteNewHashesToArchive(int sourceId, int custodianId, IList<DpsDocument> hashedDocuments)
    {
      var totalCount = 0;
      var sb = new StringBuilder();
      foreach (var doc in hashedDocuments)
      {
        var hashValue = string.Empty;
        // With deduplication off, hashValue stays empty and every NewHash becomes ''. A null
        // result from the provider is also turned into ''.
        if (EdaCase.Properties.DeduplicationEnabled)
        {
          hashValue = DeduplicationHashProvider.GetHashValue(doc.Md5, doc.Sha1, _deduplicationMethod, custodianId) ?? string.Empty;
        }

        if (doc.FileCat.IsEmail())
        {
          ++totalCount;
          sb.Append("UPDATE EmailHashArchive SET");
          // NewHash is written only for rows that already had an OldHash. For example, OldHash
          // 'abc' receives hashValue, while a NULL or '' OldHash gets ''.
          sb.Append(" [NewHash] = CASE WHEN LEN(COALESCE([OldHash], '')) > 0 THEN ");
          // Single quotes are doubled so each value stays inside its SQL string literal.
          sb.Append("'"); sb.Append(hashValue.Replace("'", "''")); sb.Append("' ELSE '' END");
          sb.Append(",");

          sb.Append(" [NewMd5Hash] = ");
          sb.Append("'"); sb.Append((doc.Md5 ?? string.Empty).Replace("'", "''")); sb.Append("'");
          sb.Append(",");

          sb.Append(" [NewSha1Hash] = ");
          sb.Append("'"); sb.Append((doc.Sha1 ?? string.Empty).Replace("'", "''")); sb.Append("'");
          sb.Append(" WHERE ");

          sb.Append("[Filename] = N");
          sb.Append("'"); sb.Append(doc.FileTitle.Replace("'", "''")); sb.Append("'");
          sb.Append(" AND ");

          sb.Append("[SourceId] = ");
          // The source id is an int, so it is appended without escaping and quoted for SQL
          // Server's implicit conversion.
          sb.Append("'"); sb.Append(sourceId); sb.Append("'");
          sb.Append(" AND ");

          sb.Append("[CompositeName] = N");
          // Top-level documents (Depth 0) match on an empty composite name and URI, and their own
          // CompositeName and CompositeUri are not read.
          sb.Append("'"); sb.Append(doc.Depth > 0 ? doc.CompositeName.Replace("'", "''") : ""); sb.Append("'");
          sb.Append(" AND ");

          sb.Append("[CompositeUri] = N");
          sb.Append("'"); sb.Append(doc.Depth > 0 ? doc.CompositeUri.Replace("'", "''") : ""); sb.Append("'");
          sb.Append(";\n");
        }
      }

      // Nothing is appended when no document is an email, so no connection is opened and 0 is
      // returned.
      if (sb.Length < 5)
      {
        return 0;
      }

      using (var connection = new SqlConnection(EdaCase.Connector.GenerateConnectionString()))
      {
        using (var cmd = connection.CreateCommand())
        {
          var updateCmd = sb.ToString();
          connection.Open();

          cmd.CommandText = updateCmd;
          cmd.ExecuteNonQuery();
        }
      }

      return totalCount;
    }

    #endregion Methods
  }

  public class CaseRepositoryFactory : ICaseRepositoryFactory
  {
    /// <summary>
    /// Concrete classes in this assembly that implement ICaseRepository, gathered once by the
    /// static constructor and shared by every factory instance.
    /// </summary>
    private static readonly ICollection<Type> CaseRepositoryTypes;

    #region Constructors

    static CaseRepositoryFactory()
    {
      var allTypes = Assembly.GetExecutingAssembly().GetTypes();
      var caseRepositoryInterfaceType = typeof(ICaseRepository);
      CaseRepositoryTypes = allTypes
        .Where(x => x.IsClass && caseRepositoryInterfaceType.IsAssignableFrom(x))
        .ToList();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Creates a new instance on every call. An interface T is resolved to its single implementing
    /// class, and a class T is used as it is. The chosen type needs a public constructor that
    /// accepts the case object; otherwise Activator throws.
    /// </summary>
    public T CreateRepository<T>(IEdaCase edaCase) where T : ICaseRepository
    {
      var type = typeof(T);

      if (type.IsInterface)
      {
        type = GetImplementingType(type);
      }

      return (T)Activator.CreateInstance(type, edaCase);
    }

    private Type GetImplementingType(Type baseType)
    {
      // Single throws when no class or more than one class implements the interface.
      // IsAssignableFrom also counts subclasses, so a derived implementation makes two matches.
      return CaseRepositoryTypes.Single(x => baseType.IsAssignableFrom(x));
    }

    #endregion Methods
  }

  /// <summary>
  /// Carries job input and output both as live objects and as JSON with a type name. The entity
  /// conversions move only the JSON form.
  /// </summary>
  [Serializable]
  [Obsolete("Tar is obsolete")]
  public class JobParameter : IJobParameter
  {
    #region Fields

    private object _inputobject;
    private object _outputobject;

    #endregion Fields

    #region Constructors

    public JobParameter()
    {
    }

    /// <summary>
    /// The Input and Output setters first serialize the other instance's objects. The explicit
    /// copies of InputType, SerializedInput, OutputType and SerializedOutput then overwrite that
    /// result, so the other's stored form is what is kept.
    /// </summary>
    public JobParameter(IJobParameter other)
    {
      Id = other.Id;
      JobId = other.JobId;
      JobState = other.JobState;
      JobParamId = other.JobParamId;
      Activity = other.Activity;
      Input = other.Input;
      InputType = other.InputType;
      SerializedInput = other.SerializedInput;
      Output = other.Output;
      OutputType = other.OutputType;
      SerializedOutput = other.SerializedOutput;
      Updated = other.Updated;
      Created = other.Created;
      Agent = other.Agent;
      ErrorMessage = other.ErrorMessage;
    }

    /// <summary>
    /// Only the serialized form is copied, so Input and Output are rebuilt from JSON when first
    /// read.
    /// </summary>
    public JobParameter(JobParameterEntity entity)
    {
      Id = entity.Id;
      JobId = entity.JobId;
      JobState = entity.JobState;
      JobParamId = entity.JobParamId;
      Activity = entity.Activity;
      InputType = entity.InputType;
      SerializedInput = entity.SerializedInput;
      OutputType = entity.OutputType;
      SerializedOutput = entity.SerializedOutput;
      Updated = entity.Updated;
      Created = entity.Created;
      Agent = entity.Agent;
      ErrorMessage = entity.ErrorMessage;
    }

    #endregion Constructors

    #region Properties

    public Activities Activity { get; set; }

    public string Agent { get; set; }

    public DateTime Created { get; set; }

    public string ErrorMessage { get; set; }

    public int Id { get; set; }

    /// <summary>
    /// Each read with a type name and payload deserializes a new object and replaces the cache, so
    /// changes made to a returned object are lost unless it is assigned back. If the type is not
    /// found, the cached object is returned, which is null after the entity constructor.
    /// </summary>
    public object Input
    {
      get
      {
        if (!string.IsNullOrEmpty(InputType))
        {
          var payload = SerializedInput;
          // InputType holds the type's full name without an assembly name, so the type is looked
          // up in every loaded assembly. A null result falls back to the cached object.
          var objectType = FindType(InputType);

          if (!string.IsNullOrEmpty(payload) && objectType != null)
          {
            var serializer = new JavaScriptSerializer();
            _inputobject = serializer.Deserialize(payload, objectType);
          }
        }

        return _inputobject;
      }
      set
      {
        _inputobject = value;
        if (_inputobject == null)
        {
          InputType = null;
          SerializedInput = null;
        }
        else
        {
          // ToString gives the full name without an assembly name, for example
          // System.Collections.Generic.List`1[System.Int32].
          InputType = _inputobject.GetType().ToString();

          var serializer = new JavaScriptSerializer();
          SerializedInput = serializer.Serialize(_inputobject);
        }
      }
    }

    public string InputType { get; set; }

    public int JobId { get; set; }

    public int JobParamId { get; set; }

    public int JobState { get; set; }

    /// <summary>
    /// Works like Input, using OutputType and SerializedOutput.
    /// </summary>
    public object Output
    {
      get
      {
        if (!string.IsNullOrEmpty(OutputType))
        {
          var payload = SerializedOutput;
          var objectType = FindType(OutputType);

          if (!string.IsNullOrEmpty(payload) && objectType != null)
          {
            var serializer = new JavaScriptSerializer();
            _outputobject = serializer.Deserialize(payload, objectType);
          }
        }

        return _outputobject;
      }
      set
      {
        _outputobject = value;
        if (_outputobject == null)
        {
          OutputType = null;
          SerializedOutput = null;
        }
        else
        {
          OutputType = _outputobject.GetType().ToString();

          var serializer = new JavaScriptSerializer();
          SerializedOutput = serializer.Serialize(_outputobject);
        }
      }
    }

    public string OutputType { get; set; }

    public string SerializedInput { get; set; }

    public string SerializedOutput { get; set; }

    public DateTime Updated { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Finds a type by its full name in this assembly, mscorlib or any other loaded assembly.
    /// </summary>
    private static Type FindType(string typeName)
    {
      // Returns null when no loaded assembly defines the name; otherwise the first match in the
      // AppDomain's assembly order wins.
      return Type.GetType(typeName)
        ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
    }

    /// <summary>
    /// Copies only the serialized input and output, so a cached object that was never serialized is
    /// not carried over.
    /// </summary>
    public JobParameterEntity ToEntity()
    {
      return new JobParameterEntity
      {
        Id = this.Id,
        JobId = this.JobId,
        JobState = this.JobState,
        JobParamId = this.JobParamId,
        Activity = this.Activity,
        InputType = this.InputType,
        SerializedInput = this.SerializedInput,
        OutputType = this.OutputType,
        SerializedOutput = this.SerializedOutput,
        Updated = this.Updated,
        Created = this.Created,
        Agent = this.Agent,
        ErrorMessage = this.ErrorMessage
      };
    }

    #endregion Methods
  }
}
