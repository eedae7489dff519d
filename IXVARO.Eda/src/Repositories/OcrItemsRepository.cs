/*
 * Counts and queues inventory items for OCR in the case's SQL Server database by joining a shared
 * query prefix to a FROM/WHERE body picked by item category. Count methods pair a "SELECT
 * count(1)" prefix with a body builder, and the Queue methods pair the INSERT...SELECT in
 * PQI_Insert_Base with the same builder, so a count and a queue call with the same arguments
 * select the same rows. Each list of file types or exception types becomes numbered SQL parameters
 * whose names are spliced into {0}/{1} placeholders with string.Format, and the optional custodian
 * or import session filter adds both a clause and its parameter. Queue methods create a workflow,
 * tag inserted rows with its processing session id, and queue the workflow only once the insert
 * has returned.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using IXVARO.Eda.Models;
using IXVARO.Eda.Models.Management;
using IXVARO.Eda.Repositories.Objects;
using IXVARO.FileIdentification;
using IXVARO.EdaData;

namespace IXVARO.Eda.Repositories
{
    /// <summary>
    /// Fields are set only in the constructor; each method opens its own connection and disposes it
    /// before returning, so no database state is shared between calls.
    /// </summary>
    public class OcrItemsRepository
    {
        private readonly string PQI_Insert_Base;

        /// <summary>
        /// SQL predicate, fixed at construction, that decides whether an item's document counts as
        /// OCR-able; the queries that embed it must alias InventoryItems as II, ContentItems as CI
        /// and EDocuments as EDOC.
        /// </summary>
        private readonly string HasOcrableContent;

        /// <summary>
        /// Creates the workflow whose processing session id tags the rows the Queue methods insert,
        /// and queues it afterwards.
        /// </summary>
        private readonly WorkflowManager WFManager;

        /// <summary>
        /// Supplies the properties read here: the OCR content limits and the long command timeout.
        /// </summary>
        private readonly IEdaCase ParentCase;

        /// <summary>
        /// Generated once from the case connector; every method opens a fresh connection with it.
        /// </summary>
        private readonly string ConnectionString;

        public OcrItemsRepository(IEdaCase edaCase)
        {
            // Each selected item becomes one row holding its id, its ContainerId written into
            // CfgId, a process code and the session id. The CASE subquery joins the item to its
            // container and yields 1 only when the container's FileType is
            // WellKnownFileType.LotusNotesDbStorageFacility, which picks OcrByContainer. When
            // ContainerId is null or points to another type, the subquery returns no row, CASE
            // falls to ELSE, and OCR is chosen. The process values are cast to int, so the text
            // holds plain numbers. The result must hold no braces, because string.Format runs over
            // it later.
            PQI_Insert_Base = $@"
INSERT INTO [ProcessQueueItems] (InventoryId, CfgId, Process, ProcSessId)
SELECT  II.id, II.ContainerId,
    CASE (
        SELECT  TOP 1 1 
        FROM    [dbo].[InventoryItems] a
        JOIN    [InventoryItems] b ON a.[ContainerId] = b.[Id]
        WHERE   a.[Id] = II.[Id] AND b.[FileType] = {WellKnownFileType.LotusNotesDbStorageFacility}
    )
        WHEN 1 THEN {(int)IXVARO.EdaData.Processes.OcrByContainer}
        ELSE {(int)IXVARO.EdaData.Processes.OCR}
    END AS [Process],
    @ProcSessId
";

            // Assigned before HasOcrableContent below, which reads its properties.
            ParentCase = edaCase;
            ConnectionString = edaCase.Connector.GenerateConnectionString();

            WFManager = new WorkflowManager(edaCase);

            // With OcrLimitOcrWithTextAndImages on, an item qualifies only if its document has
            // images and it has either no content or content no larger than
            // OcrMaxAllowableTextSize. With a limit of 1000, sizes 800 and 1000 pass and 1200
            // fails. With the setting off, having images is enough. An item with no EDocuments row
            // leaves the EDOC columns null, so this predicate is false for it. The limit goes into
            // the SQL text as a literal and is not a parameter.
            HasOcrableContent = ParentCase.Properties.OcrLimitOcrWithTextAndImages
                ? $"(EDOC.[DocHasImages] = 1 AND (II.[ContentPresent] = 0 OR (II.[ContentPresent] = 1 AND CI.[ContentSize] <= {ParentCase.Properties.OcrMaxAllowableTextSize})))"
                : "EDOC.[DocHasImages] = 1";
        }
        /// <summary>
        /// Counts queue rows whose Process equals 1 across the whole table, with no file type or
        /// filter. A DbException returns -1, so callers must read negative values as "unknown" and
        /// not as zero; other exceptions propagate.
        /// </summary>
        public int GetCountQueuedForOcr()
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT COUNT ([Process]) FROM [ProcessQueueItems] WHERE [Process] = 1";
                        // SQL Server's COUNT yields an int, which comes back as a boxed Int32 and
                        // unboxes directly.
                        return (int)command.ExecuteScalar();
                    }
                }
            }
            catch (DbException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Counts inventory items with any non-null OcrStatus, whatever its value; a DbException
        /// returns -1.
        /// </summary>
        public int GetInventoryItemsCountWithOcrAttempted()
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT COUNT ([OcrStatus]) FROM [InventoryItems] WHERE [OcrStatus] IS NOT NULL";
                        return (int)command.ExecuteScalar();
                    }
                }
            }
            catch (DbException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Counts the rows the OCR-error body selects for the given file types and exception types,
        /// using the builder that QueueOcrErrorIdsQuery also uses. An empty file type list returns
        /// 0 without a database call, because IN () is not valid SQL. An empty exceptionTypes array
        /// renders IN () for {0}, which SQL Server rejects, so the catch returns -1. Any other
        /// DbException also returns -1.
        /// </summary>
        public int GetOcrErrorIdsCount(List<int> filteredOcrTypes, int selectedFilterValue, int selectedFilterType, EdaExceptionType[] exceptionTypes)
        {
            if (filteredOcrTypes.Count <= 0)
                return 0;

            var selectString = @"SELECT count(1) ";
            // The body leaves {0} for the exception parameters and {1} for the file type
            // parameters; both are filled below once the parameters exist.
            var query = GetOcrErrorIdsQuery(selectString, selectedFilterValue, selectedFilterType);

            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        var filteredOcrTypeIds = new List<string>();
                        // This text still holds the placeholders and is replaced by the formatted
                        // text before execution.
                        command.CommandText = query;
                        var cnt = 0;
                        // Each file type gets its own parameter. For example, [5, 9] adds
                        // @filteredidParam0=5 and @filteredidParam1=9 and later renders IN
                        // (@filteredidParam0,@filteredidParam1).
                        foreach (var theId in filteredOcrTypes)
                        {
                            var paramName = "@filteredidParam" + cnt;
                            command.Parameters.AddWithValue(paramName, theId);
                            filteredOcrTypeIds.Add(paramName);
                            cnt++;
                        }

                        var exIds = new List<string>();
                        cnt = 0;
                        // Exception types are sent as enum names through ToString, so
                        // E.ExceptionType is compared with name text, not numbers; cnt restarts at
                        // 0 because the prefix differs.
                        foreach (var theId in exceptionTypes)
                        {
                            var paramName = "@exParam" + cnt;
                            command.Parameters.AddWithValue(paramName, theId.ToString());
                            exIds.Add(paramName);
                            cnt++;
                        }

                        // Both OCR process codes are bound for the LEFT JOIN that leaves out items
                        // already queued under either process.
                        command.Parameters.AddWithValue("@OCR", IXVARO.EdaData.Processes.OCR);
                        command.Parameters.AddWithValue("@OcrByContainer", IXVARO.EdaData.Processes.OcrByContainer);
                        // Only parameter names, never the values, go into the text; any literal
                        // brace added to a builder would have to be doubled for this call to
                        // succeed.
                        command.CommandText = string.Format(query, string.Join(",", exIds), string.Join(",", filteredOcrTypeIds));
                        // These conditions match the builder's, so the parameter is added exactly
                        // when the clause that uses it was written; a value of 0 or a filter type
                        // other than 1 or 2 adds neither.
                        if (selectedFilterValue > 0 && selectedFilterType == 1)
                        {
                            command.Parameters.AddWithValue("@CustodianId", selectedFilterValue);
                        }
                        if (selectedFilterValue > 0 && selectedFilterType == 2)
                        {
                            command.Parameters.AddWithValue("@ImportSessionId", selectedFilterValue);
                        }

                        return (int)command.ExecuteScalar();
                    }
                }
            }
            catch (DbException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Counts the items that GetWithOcrIdsQuery selects; an empty list returns 0 and a
        /// DbException returns -1.
        /// </summary>
        public int GetWithOcrIdsCount(List<int> filteredOcrTypes, int selectedFilterValue, int selectedFilterType)
        {
            if (filteredOcrTypes.Count <= 0)
                return 0;

            string selectString = @"SELECT count(1)";
            var query = GetWithOcrIdsQuery(selectString, selectedFilterValue, selectedFilterType);

            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        var filteredOcrTypeIds = new List<string>();
                        var cnt = 0;
                        foreach (var theId in filteredOcrTypes)
                        {
                            var paramName = "@idParam" + cnt;
                            command.Parameters.AddWithValue(paramName, theId);
                            filteredOcrTypeIds.Add(paramName);
                            cnt++;
                        }
                        command.Parameters.AddWithValue("@OCR", IXVARO.EdaData.Processes.OCR);
                        command.Parameters.AddWithValue("@OcrByContainer", IXVARO.EdaData.Processes.OcrByContainer);
                        // This body has a single placeholder, {0}, for the file type parameters.
                        command.CommandText = string.Format(query, string.Join(",", filteredOcrTypeIds));
                        if (selectedFilterValue > 0 && selectedFilterType == 1)
                        {
                            command.Parameters.AddWithValue("@CustodianId", selectedFilterValue);
                        }
                        if (selectedFilterValue > 0 && selectedFilterType == 2)
                        {
                            command.Parameters.AddWithValue("@ImportSessionId", selectedFilterValue);
                        }
                        return (int)command.ExecuteScalar();
                    }
                }
            }
            catch (DbException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Counts the not-yet-attempted items that GetToOcrIdsQuery selects; the empty-list and
        /// error returns are the same as in the other counts.
        /// </summary>
        public int GetToOcrIdsCount(List<int> filteredOcrTypes, int selectedFilterValue, int selectedFilterType)
        {
            if (filteredOcrTypes.Count <= 0)
                return 0;

            string selectString = @"SELECT count(1)";

            var query = GetToOcrIdsQuery(selectString, selectedFilterValue, selectedFilterType);

            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        var cnt = 0;
                        var filteredOcrTypeIds = new List<string>();
                        foreach (var theId in filteredOcrTypes)
                        {
                            var paramName = "@idParam" + cnt;
                            command.Parameters.AddWithValue(paramName, theId);
                            filteredOcrTypeIds.Add(paramName);
                            cnt++;
                        }
                        command.Parameters.AddWithValue("@OCR", IXVARO.EdaData.Processes.OCR);
                        command.Parameters.AddWithValue("@OcrByContainer", IXVARO.EdaData.Processes.OcrByContainer);
                        command.CommandText = string.Format(query, string.Join(",", filteredOcrTypeIds));
                        if (selectedFilterValue > 0 && selectedFilterType == 1)
                        {
                            command.Parameters.AddWithValue("@CustodianId", selectedFilterValue);
                        }
                        if (selectedFilterValue > 0 && selectedFilterType == 2)
                        {
                            command.Parameters.AddWithValue("@ImportSessionId", selectedFilterValue);
                        }
                        return (int)command.ExecuteScalar();
                    }
                }
            }
            catch (DbException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Counts rows already queued under either OCR process for the given file types and filter;
        /// an empty list returns 0 and a DbException returns -1.
        /// </summary>
        public int GetDocumentsInQueueCount(List<int> filteredOcrTypes, int selectedFilterValue, int selectedFilterType)
        {
            if (filteredOcrTypes.Count <= 0)
                return 0;

            string selectString = @"SELECT count(1)";

            var query = GetDocumentsInQueueQuery(selectString, selectedFilterValue, selectedFilterType);

            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        var cnt = 0;
                        var filteredOcrTypeIds = new List<string>();
                        foreach (var theId in filteredOcrTypes)
                        {
                            var paramName = "@idParam" + cnt;
                            command.Parameters.AddWithValue(paramName, theId);
                            filteredOcrTypeIds.Add(paramName);
                            cnt++;
                        }
                        command.Parameters.AddWithValue("@OCR", IXVARO.EdaData.Processes.OCR);
                        command.Parameters.AddWithValue("@OcrByContainer", IXVARO.EdaData.Processes.OcrByContainer);
                        command.CommandText = string.Format(query, string.Join(",", filteredOcrTypeIds));
                        if (selectedFilterValue > 0 && selectedFilterType == 1)
                        {
                            command.Parameters.AddWithValue("@CustodianId", selectedFilterValue);
                        }
                        if (selectedFilterValue > 0 && selectedFilterType == 2)
                        {
                            command.Parameters.AddWithValue("@ImportSessionId", selectedFilterValue);
                        }
                        return (int)command.ExecuteScalar();
                    }
                }
            }
            catch (DbException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns which of the given file types occur in InventoryItems, each only once through
        /// DISTINCT, in the order the reader yields them. There is no try/catch here, so database
        /// errors reach the caller, unlike the count methods.
        /// </summary>
        public List<int> GetInventoryItemsValidOcrFileTypes(IEnumerable<int> validOcrFileTypes)
        {
            var selectStr = @"SELECT DISTINCT II.FileType FROM [InventoryItems] II WHERE [FileType] IN ({0})";

            var types = new List<int>();
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    int cnt = 0;
                    var validFileTypeIds = new List<string>();
                    foreach (var theId in validOcrFileTypes)
                    {
                        var paramName = "@idParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId);
                        validFileTypeIds.Add(paramName);
                        cnt++;
                    }

                    command.CommandText = string.Format(selectStr, string.Join(",", validFileTypeIds));
                    var reader = command.ExecuteReader();
                    // A result with no rows returns the empty list.
                    if (!reader.HasRows)
                        return types;

                    while (reader.Read())
                        types.Add(reader.GetInt32(0));

                    reader.Close();

                    return types;
                }
            }
        }

        /// <summary>
        /// Inserts queue rows for items that have a listed exception and no OCR queue row. The flow
        /// is: create the workflow, build the insert text, bind the parameters, execute with the
        /// long timeout, then queue the workflow. An empty file type list returns before anything
        /// is created. If the insert throws, the exception propagates after the workflow was
        /// created but before it is queued.
        /// </summary>
        public void QueueOcrErrorIdsQuery(ICollection<int> filteredOcrTypes, int selectedFilterValue, int selectedFilterType, IEnumerable<EdaExceptionType> exceptionTypes)
        {
            if (filteredOcrTypes.Count <= 0)
                return;

            // Created first because each inserted row needs ws.ProcessingSessionId. exceptionTypes
            // is enumerated here and again below, so it must be a sequence that can be enumerated
            // twice.
            var ws = WFManager.CreateWorkflow(DefinedWorkflowType.OCR, $"Exceptions [{string.Join(", ", exceptionTypes.Select(e => e.ToString()))}]");

            var query = GetOcrErrorIdsQuery(PQI_Insert_Base, selectedFilterValue, selectedFilterType);

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    // PQI_Insert_Base reads this session id for every inserted row.
                    command.Parameters.AddWithValue("@ProcSessId", ws.ProcessingSessionId);
                    var filteredOcrTypeIds = new List<string>();
                    var cnt = 0;
                    foreach (var theId in filteredOcrTypes)
                    {
                        var paramName = "@filteredidParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId);
                        filteredOcrTypeIds.Add(paramName);
                        cnt++;
                    }

                    var exIds = new List<string>();
                    cnt = 0;
                    foreach (var theId in exceptionTypes)
                    {
                        var paramName = "@exParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId.ToString());
                        exIds.Add(paramName);
                        cnt++;
                    }

                    command.Parameters.AddWithValue("@OCR", IXVARO.EdaData.Processes.OCR);
                    command.Parameters.AddWithValue("@OcrByContainer", IXVARO.EdaData.Processes.OcrByContainer);
                    command.CommandText = string.Format(query, string.Join(",", exIds), string.Join(",", filteredOcrTypeIds));
                    // Adds the custodian or import session parameter under the same conditions the
                    // builder used to add its clause.
                    BuildCommand(command, selectedFilterValue, selectedFilterType);
                    // One insert can cover many items, so the case's long timeout replaces the
                    // default.
                    command.CommandTimeout = ParentCase.Properties.LongCommandTimeout;
                    command.ExecuteNonQuery();
                }
            }
            // Runs only after ExecuteNonQuery returns, so the rows for this session are already
            // written when the workflow is queued.
            WFManager.QueueWorkflow(ws);
        }

        /// <summary>
        /// Follows the same flow as QueueOcrErrorIdsQuery, but the GetCannotOcrIdsQuery body also
        /// requires IsFilteredFamily = 1.
        /// </summary>
        public void QueueCannotOcrIdsQuery(ICollection<int> filteredOcrTypes, int selectedFilterValue, int selectedFilterType, IEnumerable<EdaExceptionType> exceptionTypes)
        {
            if (filteredOcrTypes.Count <= 0)
                return;

            var ws = WFManager.CreateWorkflow(DefinedWorkflowType.OCR, $"Exceptions [{string.Join(", ", exceptionTypes.Select(e => e.ToString()))}]");

            var query = GetCannotOcrIdsQuery(PQI_Insert_Base, selectedFilterValue, selectedFilterType);

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Parameters.AddWithValue("@ProcSessId", ws.ProcessingSessionId);
                    var cnt = 0;
                    var filteredOcrTypeIds = new List<string>();
                    var exIds = new List<string>();
                    foreach (var theId in filteredOcrTypes)
                    {
                        var paramName = "@filteredidParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId);
                        filteredOcrTypeIds.Add(paramName);
                        cnt++;
                    }
                    cnt = 0;
                    foreach (var theId in exceptionTypes)
                    {
                        var paramName = "@exParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId.ToString());
                        exIds.Add(paramName);
                        cnt++;
                    }

                    command.Parameters.AddWithValue("@OCR", IXVARO.EdaData.Processes.OCR);
                    command.Parameters.AddWithValue("@OcrByContainer", IXVARO.EdaData.Processes.OcrByContainer);
                    command.CommandText = string.Format(query, string.Join(",", exIds), string.Join(",", filteredOcrTypeIds));
                    BuildCommand(command, selectedFilterValue, selectedFilterType);
                    command.CommandTimeout = ParentCase.Properties.LongCommandTimeout;
                    command.ExecuteNonQuery();
                }
            }
            WFManager.QueueWorkflow(ws);
        }

        /// <summary>
        /// Queues items whose OcrStatus equals 1 that have no OCR queue row. The workflow
        /// description lists the file type ids; for example, [5, 9] gives "File types [5, 9]".
        /// </summary>
        public void QueueWithOcrIdsQuery(ICollection<int> filteredOcrTypes, int selectedFilterValue, int selectedFilterType)
        {
            if (filteredOcrTypes.Count <= 0)
                return;

            var ws = WFManager.CreateWorkflow(DefinedWorkflowType.OCR, $"File types [{string.Join(", ", filteredOcrTypes.Select(e => e.ToString()))}]");

            var query = GetWithOcrIdsQuery(PQI_Insert_Base, selectedFilterValue, selectedFilterType);
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Parameters.AddWithValue("@ProcSessId", ws.ProcessingSessionId);
                    var filteredOcrTypeIds = new List<string>();
                    var cnt = 0;
                    foreach (var theId in filteredOcrTypes)
                    {
                        var paramName = "@idParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId);
                        filteredOcrTypeIds.Add(paramName);
                        cnt++;
                    }
                    command.Parameters.AddWithValue("@OCR", IXVARO.EdaData.Processes.OCR);
                    command.Parameters.AddWithValue("@OcrByContainer", IXVARO.EdaData.Processes.OcrByContainer);
                    command.CommandText = string.Format(query, string.Join(",", filteredOcrTypeIds));
                    BuildCommand(command, selectedFilterValue, selectedFilterType);
                    command.CommandTimeout = ParentCase.Properties.LongCommandTimeout;
                    command.ExecuteNonQuery();
                }
            }
            WFManager.QueueWorkflow(ws);
        }

        /// <summary>
        /// Queues items with a null OcrStatus that pass the content, encryption and filtered-family
        /// checks and are not already queued; otherwise it follows the same flow as the other Queue
        /// methods.
        /// </summary>
        public void QueueToOcrIdsQuery(ICollection<int> filteredOcrTypes, int selectedFilterValue, int selectedFilterType)
        {
            if (filteredOcrTypes.Count <= 0)
                return;

            var ws = WFManager.CreateWorkflow(DefinedWorkflowType.OCR, $"File types [{string.Join(", ", filteredOcrTypes.Select(e => e.ToString()))}]");

            var query = GetToOcrIdsQuery(PQI_Insert_Base, selectedFilterValue, selectedFilterType);
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    command.Parameters.AddWithValue("@ProcSessId", ws.ProcessingSessionId);
                    var cnt = 0;
                    var filteredOcrTypeIds = new List<string>();
                    foreach (var theId in filteredOcrTypes)
                    {
                        var paramName = "@idParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId);
                        filteredOcrTypeIds.Add(paramName);
                        cnt++;
                    }
                    command.Parameters.AddWithValue("@OCR", IXVARO.EdaData.Processes.OCR);
                    command.Parameters.AddWithValue("@OcrByContainer", IXVARO.EdaData.Processes.OcrByContainer);
                    command.CommandText = string.Format(query, string.Join(",", filteredOcrTypeIds));
                    BuildCommand(command, selectedFilterValue, selectedFilterType);
                    command.CommandTimeout = ParentCase.Properties.LongCommandTimeout;
                    command.ExecuteNonQuery();
                }
            }
            WFManager.QueueWorkflow(ws);
        }

        /// <summary>
        /// Groups eligible items by custodian and returns the item count, name and id for each
        /// custodian, for use as filter choices. The conditions match GetToOcrIdsQuery except that
        /// OcrStatus and existing queue rows are not checked. Errors propagate, and no rows gives
        /// an empty list.
        /// </summary>
        public List<OcrFilterValue> GetCustodiansQuery(List<int> filteredOcrTypes)
        {
            var query = new StringBuilder();
            query.AppendLine("SELECT COUNT(C.Id) as FilterValueCount, C.Name as FilterValueDescription, C.Id as FilterValueId");
            query.AppendLine("FROM InventoryItems II");
            query.AppendLine("JOIN Custodians C ON C.Id = II.CustodianId");
            // The LEFT joins keep items that have no content or document row; CI.[InventoryId] IS
            // NULL then lets items without content through.
            query.AppendLine("LEFT OUTER JOIN ContentItems CI ON CI.InventoryId = II.Id");
            query.AppendLine("LEFT OUTER JOIN [EDocuments] EDOC ON EDOC.InventoryId = II.Id");
            query.AppendLine("WHERE II.[IsFilteredFamily] = 1");
            // The outer parentheses make the content alternatives a single term, so the AND
            // conditions that follow apply to every item.
            query.AppendLine("AND ((CI.[InventoryId] IS NULL OR CI.[Source] != 0) OR " + HasOcrableContent + ")");
            // An encrypted item counts only once it is decrypted.
            query.AppendLine("AND (II.Encrypted = 0 OR II.Decrypted = 1)");
            query.AppendLine("AND II.FileType in ({0})");
            // COUNT(C.Id) counts joined rows, so an item with several ContentItems or EDocuments
            // rows adds more than one.
            query.AppendLine("GROUP BY C.Id, C.Name");

            var custodians = new List<OcrFilterValue>();

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    var cnt = 0;
                    command.CommandText = query.ToString();
                    var validFileTypeIds = new List<string>();
                    foreach (var theId in filteredOcrTypes)
                    {
                        var paramName = "@idParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId);
                        validFileTypeIds.Add(paramName);
                        cnt++;
                    }

                    // The text is formatted only after every file type parameter has been bound,
                    // so each name in the IN list exists on the command.
                    command.CommandText = string.Format(query.ToString(), string.Join(",", validFileTypeIds));

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.HasRows)
                            return custodians;

                        while (reader.Read())
                        {
                            // Ordinals 0, 1 and 2 follow the SELECT list; GetString throws on a
                            // null name.
                            var custodian = new OcrFilterValue
                            {
                                FilterValueCount = reader.GetInt32(0),
                                FilterValueDescription = reader.GetString(1),
                                FilterValueId = reader.GetInt32(2)
                            };
                            custodians.Add(custodian);
                        }
                    }

                    return custodians;
                }
            }
        }

        /// <summary>
        /// Works like GetCustodiansQuery but groups by import session, which is reached through the
        /// item's source, and uses the session label as the description.
        /// </summary>
        public List<OcrFilterValue> GetImportSessionsQuery(List<int> filteredOcrTypes)
        {
            var query = new StringBuilder();
            query.AppendLine("SELECT COUNT(IMS.Id) as FilterValueCount, IMS.Label as FilterValueDescription, IMS.Id as FilterValueId");
            query.AppendLine("FROM InventoryItems II");
            query.AppendLine("JOIN Sources S ON S.Id = II.SourceId");
            query.AppendLine("JOIN ImportSessions IMS ON IMS.Id = S.ImportSessionId");
            query.AppendLine("LEFT OUTER JOIN ContentItems CI ON CI.InventoryId = II.Id");
            query.AppendLine("LEFT OUTER JOIN [EDocuments] EDOC ON EDOC.InventoryId = II.Id");
            query.AppendLine("WHERE II.[IsFilteredFamily] = 1");
            query.AppendLine("AND ((CI.[InventoryId] IS NULL OR CI.[Source] != 0) OR " + HasOcrableContent + ")");
            query.AppendLine("AND (II.Encrypted = 0 OR II.Decrypted = 1)");
            query.AppendLine("AND II.FileType in ({0})");
            query.AppendLine("GROUP BY IMS.Id, IMS.Label");

            var importSessions = new List<OcrFilterValue>();

            using (SqlConnection connection = new SqlConnection(ConnectionString))
            {
                connection.Open();

                using (SqlCommand command = connection.CreateCommand())
                {
                    var cnt = 0;
                    command.CommandText = query.ToString();
                    var validFileTypeIds = new List<string>();
                    foreach (var theId in filteredOcrTypes)
                    {
                        var paramName = "@idParam" + cnt;
                        command.Parameters.AddWithValue(paramName, theId);
                        validFileTypeIds.Add(paramName);
                        cnt++;
                    }

                    command.CommandText = string.Format(query.ToString(), string.Join(",", validFileTypeIds));
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (!reader.HasRows)
                            return importSessions;

                        while (reader.Read())
                        {
                            // Ordinals follow the SELECT list: count, label, id; GetString throws
                            // on a null label.
                            var importSession = new OcrFilterValue
                            {
                                FilterValueCount = reader.GetInt32(0),
                                FilterValueDescription = reader.GetString(1),
                                FilterValueId = reader.GetInt32(2)
                            };
                            importSessions.Add(importSession);
                        }
                    }

                    return importSessions;
                }
            }
        }

        /// <summary>
        /// Builds the body that selects items having an exception of a listed type and no OCR queue
        /// row. The placeholders are {0} for exception parameters and {1} for file type parameters.
        /// The query yields one row per matching exception, so an item with two listed exceptions
        /// appears twice. Unlike GetCannotOcrIdsQuery, it does not require IsFilteredFamily = 1.
        /// </summary>
        private string GetOcrErrorIdsQuery(string initialSelectStatement, int selectedFilterValue, int selectedFilterType)
        {
            var query = new StringBuilder();
            query.AppendLine(initialSelectStatement);
            query.AppendLine("FROM [Exceptions] E");
            query.AppendLine("JOIN [InventoryItems] II ON E.InventoryId = II.id");
            // Sources and ImportSessions are joined only for the import session filter, because
            // the clause added for it below refers to S.
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine("JOIN Sources S ON II.SourceId = S.Id");
                query.AppendLine("JOIN ImportSessions IMS ON IMS.Id = S.ImportSessionId");
            }
            // The OCR process condition sits in the join, not in the WHERE, so queue rows for
            // other processes do not hide an item; IS NULL then keeps only items with no OCR queue
            // row.
            query.AppendLine("LEFT OUTER JOIN [ProcessQueueItems] PQI ON PQI.InventoryId = II.Id AND PQI.Process IN (@OCR, @OcrByContainer)");
            query.AppendLine("WHERE PQI.InventoryId IS NULL");
            query.AppendLine("AND E.ExceptionType IN ({0})");
            query.AppendLine("AND [FILETYPE] IN ({1})");
            // Filter type 1 filters on the custodian id and type 2 on the import session id, and
            // only when the value is above zero; any other combination leaves the query
            // unfiltered.
            if (selectedFilterValue > 0 && selectedFilterType == 1)
                query.AppendLine($"AND II.[CUSTODIANID] = (@CustodianId)");
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine($"AND S.[ImportSessionId] = (@ImportSessionId)");
            }
            return query.ToString();
        }

        /// <summary>
        /// Same body as GetOcrErrorIdsQuery with an extra IsFilteredFamily = 1 condition; the
        /// placeholders are the same, {0} for exceptions and {1} for file types.
        /// </summary>
        private string GetCannotOcrIdsQuery(string initialSelectStatement, int selectedFilterValue, int selectedFilterType)
        {
            var query = new StringBuilder();
            query.AppendLine(initialSelectStatement);
            query.AppendLine("FROM [Exceptions] E");
            query.AppendLine("JOIN [InventoryItems] II on E.InventoryId = II.id");
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine("JOIN Sources S ON II.SourceId = S.Id");
                query.AppendLine("JOIN ImportSessions IMS ON IMS.Id = S.ImportSessionId");
            }
            query.AppendLine("LEFT OUTER JOIN [ProcessQueueItems] PQI ON PQI.InventoryId = II.Id AND PQI.Process IN (@OCR, @OcrByContainer)");
            query.AppendLine("WHERE PQI.InventoryId IS NULL");
            query.AppendLine("AND II.[IsFilteredFamily] = 1");
            query.AppendLine("AND E.ExceptionType IN ({0})");
            query.AppendLine("AND [FileType] IN ({1})");

            if (selectedFilterValue > 0 && selectedFilterType == 1)
                query.AppendLine($"AND II.[CustodianId] = (@CustodianId)");
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine($"AND S.[ImportSessionId] = (@ImportSessionId)");
            }
            return query.ToString();
        }

        /// <summary>
        /// Selects filtered-family items with OcrStatus = 1 and no OCR queue row. Custodians and
        /// Sources are always inner-joined, so items that lack either row are left out even with no
        /// filter set. ImportSessions is joined only for filter type 2.
        /// </summary>
        private string GetWithOcrIdsQuery(string initialSelectStatement, int selectedFilterValue, int selectedFilterType)
        {
            var query = new StringBuilder();
            query.AppendLine(initialSelectStatement);
            query.AppendLine("FROM [InventoryItems] II");
            query.AppendLine("JOIN [Custodians] C ON C.ID = II.CustodianId");
            query.AppendLine("JOIN [Sources] S ON S.ID = II.SourceId");
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine("JOIN ImportSessions IMS  ON IMS.Id = S.ImportSessionId");
            }
            query.AppendLine("LEFT OUTER JOIN [ProcessQueueItems] PQI ON PQI.InventoryId = II.Id AND PQI.Process IN (@OCR, @OcrByContainer)");
            query.AppendLine("WHERE II.[OcrStatus] = 1");
            query.AppendLine("AND II.[IsFilteredFamily] = 1");
            query.AppendLine("AND PQI.InventoryId IS NULL");
            query.AppendLine("AND [FILETYPE] IN ({0})");
            if (selectedFilterValue > 0 && selectedFilterType == 1)
            {
                query.AppendLine($"AND II.[CUSTODIANID] = (@CustodianId)");
            }
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine($"AND S.[ImportSessionId] = (@ImportSessionId)");
            }
            return query.ToString();
        }

        /// <summary>
        /// Selects filtered-family items with a null OcrStatus that pass the content and encryption
        /// checks and have no OCR queue row. Custodians is joined only for type 1, and Sources with
        /// ImportSessions only for type 2, so an unfiltered query does not drop items that lack
        /// those rows.
        /// </summary>
        private string GetToOcrIdsQuery(string initialSelectStatement, int selectedFilterValue, int selectedFilterType)
        {
            var query = new StringBuilder();
            query.AppendLine(initialSelectStatement);
            query.AppendLine("FROM [InventoryItems] II");
            if (selectedFilterValue > 0 && selectedFilterType == 1)
                query.AppendLine("JOIN [Custodians] C ON C.ID = II.CustodianId");
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine("JOIN [Sources] S ON S.ID = II.SourceId");
                query.AppendLine("JOIN ImportSessions IMS ON IMS.Id = S.ImportSessionId");
            }
            query.AppendLine("LEFT OUTER JOIN [ContentItems] CI ON CI.InventoryId = II.Id");
            query.AppendLine("LEFT OUTER JOIN [EDocuments] EDOC ON EDOC.InventoryId = II.Id");
            query.AppendLine("LEFT OUTER JOIN [ProcessQueueItems] PQI ON PQI.InventoryId = II.id AND PQI.Process IN (@OCR, @OcrByContainer)");
            query.AppendLine("WHERE II.[IsFilteredFamily] = 1");
            // HasOcrableContent depends on the CI and EDOC aliases joined above.
            query.AppendLine("AND ((CI.[InventoryId] IS NULL OR CI.[Source] != 0) OR " + HasOcrableContent + ")");
            query.AppendLine("AND II.[OcrStatus] IS NULL");
            query.AppendLine("AND (II.Encrypted = 0 OR II.Decrypted = 1)");
            query.AppendLine("AND PQI.InventoryId IS NULL");
            query.AppendLine("AND [FileType] IN ({0})");
            if (selectedFilterValue > 0 && selectedFilterType == 1)
                query.AppendLine($"AND II.[CustodianId] = (@CustodianId)");
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine($"AND S.[ImportSessionId] = (@ImportSessionId)");
            }
            return query.ToString();
        }

        /// <summary>
        /// Selects items already queued under either OCR process. The inner join yields one row per
        /// matching queue row, so count(1) counts queue rows, and an item queued under both
        /// processes adds two.
        /// </summary>
        private string GetDocumentsInQueueQuery(string initialSelectStatement, int selectedFilterValue, int selectedFilterType)
        {
            var query = new StringBuilder();
            query.AppendLine(initialSelectStatement);
            query.AppendLine("FROM [InventoryItems] II");
            query.AppendLine("JOIN [ProcessQueueItems] PQI ON PQI.InventoryId = II.ID");
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine("JOIN Sources S ON II.SourceId = S.Id");
                query.AppendLine("JOIN ImportSessions IMS ON IMS.Id = S.ImportSessionId");
            }
            query.AppendLine("WHERE PQI.[Process] IN (@OCR, @OcrByContainer)");
            query.AppendLine("AND II.[IsFilteredFamily] = 1");
            query.AppendLine("AND [FileType] IN ({0})");
            if (selectedFilterValue > 0 && selectedFilterType == 1)
                query.AppendLine($"AND II.[CustodianId] = (@CustodianId)");
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                query.AppendLine($"AND S.[ImportSessionId] = (@ImportSessionId)");
            }
            return query.ToString();
        }

        /// <summary>
        /// Adds the filter parameter for the Queue methods, using the same conditions as the body
        /// builders so that every clause finds its parameter; at most one is added because the two
        /// conditions exclude each other.
        /// </summary>
        private static void BuildCommand(SqlCommand sqlCommand, int selectedFilterValue, int selectedFilterType)
        {
            if (selectedFilterValue > 0 && selectedFilterType == 1)
            {
                sqlCommand.Parameters.AddWithValue("@CustodianId", selectedFilterValue);
            }
            if (selectedFilterValue > 0 && selectedFilterType == 2)
            {
                sqlCommand.Parameters.AddWithValue("@ImportSessionId", selectedFilterValue);
            }
        }
    }
}
