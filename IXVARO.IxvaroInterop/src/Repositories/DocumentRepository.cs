/*
 * Reads and writes document rows in tblDoc and related tables by sending SQL text through a query
 * executor built from the injected database. Document IDs can be listed all at once, by tag, from
 * a caller's list, or in keyset-paged batches sorted by Path then DocOrder, optionally with
 * attached family members. Those IDs are then passed to GetDocuments or
 * GetDocumentsWithFileFields, which send the batch as an XML list and turn each row into a
 * document built from a field collection, a page manager and a file manager made by the injected
 * factories. Tag filters first create a filtered index on the tag column if one doesn't exist.
 * Updates, family attachment, duplicate linking and EDA ID lookups each run as standalone
 * statements.
 */
namespace IXVARO.IxvaroInterop.Repositories
{
    using VELMELIA.GenUtils;
    using VELMELIA.GenUtils.Extensions;
    using VELMELIA.GenUtils.Sql;
    using VELMELIA.Logging;
    using IXVARO.IxvaroInterop.Document;
    using IXVARO.IxvaroInterop.Fields;
    using IXVARO.IxvaroInterop.Files;
    using IXVARO.IxvaroInterop.Pages;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    
    /// <summary>
    /// Every public method builds and runs its own command, so calls share no state besides the
    /// injected factories and the executor.
    /// </summary>
    internal class DocumentRepository : IDocumentRepository
    {
        private readonly IDatabase _database;
        /// <summary>
        /// Fluent query builder started from the same database; most methods use it, while insert,
        /// update and GUID lookup go through _database directly.
        /// </summary>
        private readonly QueryExecutor Qex;
        /// <summary>
        /// Builds a file manager from the document id, its Path value, its page manager, its
        /// TextFilePath field, its text state and its OcrStatus value, in the order
        /// GetIxvaroDocument passes them.
        /// </summary>
        private readonly Func<int, string, PageManager, IField<string>, TextState, string, FileManager> _getFileManager;
        /// <summary>
        /// Gives a page manager for a document id; it is used both when reading rows and when
        /// saving pages.
        /// </summary>
        private readonly Func<int, PageManager> _getPageManager;

        /// <param name="database">The database object.</param>
        public DocumentRepository(IDatabase database, Func<int, string, PageManager, IField<string>, TextState, string, FileManager> getFileManager, Func<int, PageManager> getPageManager)
        {
            // Each dependency is checked here, so a missing one fails at construction rather than
            // at the first query.
            if (database is null) throw new ArgumentNullException(nameof(database));
            _getFileManager = getFileManager ?? throw new ArgumentNullException(nameof(getFileManager));
            _getPageManager = getPageManager ?? throw new ArgumentNullException(nameof(getPageManager));

            _database = database;
            Qex = QueryStart.WithDatabase(database);
        }

        public void AttachDocument(int parentId, int childId)
        {
            // The parent keeps a non-zero AttachPID, and only 0 is replaced by its own Id; OUTPUT
            // returns the resulting value. For example, parent 10 with AttachPID 0 becomes 10 and
            // returns 10, while parent 12 already attached under 10 keeps and returns 10, so the
            // child joins family 10 instead of nesting under 12.
            var attachPid = Qex.ReturnsScalar<int>().WithText(@"
UPDATE [tblDoc] 
SET [AttachPID] = CASE WHEN [AttachPID] = 0 THEN [Id] ELSE [AttachPID] END 
OUTPUT INSERTED.AttachPID WHERE [Id] = @parentId 
")
            .AddIntParameter("@parentId", parentId)
            .Execute();

            // The child takes the family head returned by the first statement, so the two updates
            // must run in this order; AttachLvl 1 marks it as an attachment.
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [tblDoc] 
SET [AttachPID] = @attachPid, 
    [AttachLvl] = 1 
WHERE [Id] = @childId
")
             .AddIntParameter("@childId", childId)
             .AddIntParameter("@attachPid", attachPid)
             .Execute();
        }

        public IEnumerable<int> GetAllDocumentIds()
        {
            return Qex.ReturnsCollection<int>()
             .WithText("SELECT [id] FROM [tblDoc] WITH (NOLOCK) ORDER BY [id]")
             .Execute();
        }

        public IEnumerable<int> GetDocIdsWithTag(string tagName, bool tagValue = true, bool includeFamily = true)
        {
            try
            {
                // The filtered index is created before the query runs. The tag name goes into the
                // SQL as an escaped bracketed column, and the tag value is sent as a 0 or 1 byte
                // parameter.
                CreateTagIndexIfNotExists(tagName, tagValue);
                var queryText = $@"
                    SELECT [id]
                    FROM [dbo].[tblDoc] WITH (NOLOCK)
                    WHERE [{QuoteName(tagName)}] = @tagValue
                        {(includeFamily ? "" : " AND [AttachLvl] = 0")}
                    ORDER BY [Path], [DocOrder]";

                return Qex.ReturnsCollection<int>()
                        .WithText(queryText)
                        .WithTimeout(300)
                        .AddByteParameter("@tagValue", tagValue ? (byte)1 : (byte)0)
                        .Execute();
            }
            catch (SqlException ex) when (ex.Number == 207) // 207=Invalid column name error
            {
                // A tag column that tblDoc lacks yields no IDs instead of an exception. The index
                // creation also names the column, so error 207 can come from either statement.
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Pages through all documents without a tag filter by passing null for both tag arguments.
        /// </summary>
        public IEnumerable<int> GetDocBatchIds(int batchSize, string lastPath, int lastDocOrder, bool includeFamily = true)
        {
            return GetDocBatchIdsCore(batchSize, lastPath, lastDocOrder, includeFamily, null, null);
        }

        public IEnumerable<int> GetDocBatchIdsWithTag(int batchSize, string lastPath, int lastDocOrder, string tagName, bool tagValue = true, bool includeFamily = true)
        {
            try
            {
                // Same index preparation as GetDocIdsWithTag before the tagged page is fetched.
                CreateTagIndexIfNotExists(tagName, tagValue);
                return GetDocBatchIdsCore(batchSize, lastPath, lastDocOrder, includeFamily, tagName, tagValue);
            }
            catch (SqlException ex) when (ex.Number == 207) // 207=Invalid column name error
            {
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Keyset paging: rows sort by Path then DocOrder, and each call returns only rows after
        /// the (lastPath, lastDocOrder) pair. To get the next page, the caller passes the Path and
        /// DocOrder of the last row it received. Rows with a NULL Path never satisfy the
        /// comparisons, so they are never returned.
        /// </summary>
        private IEnumerable<int> GetDocBatchIdsCore(int batchSize, string lastPath, int lastDocOrder, bool includeFamily, string tagName, bool? tagValue)
        {
            // The tag filter applies only when both a name and a value are given.
            var tagOnlyRows = !string.IsNullOrEmpty(tagName) && tagValue.HasValue;
            // The clause ends in AND so it can sit directly before the key condition, or it can be
            // empty.
            var tagClause = tagOnlyRows ? $"[{QuoteName(tagName)}] = @tagValue AND " : string.Empty;
            string queryText;

            if (!includeFamily)
            {
                // Only top-level rows are paged here, so a page holds at most batchSize IDs.
                queryText = $@"
                    SELECT TOP (@batchSize) [id]
                    FROM [dbo].[tblDoc] WITH (NOLOCK)
                    WHERE {tagClause} ([Path] > @lastPath
                           OR ([Path] = @lastPath AND [DocOrder] > @lastDocOrder))
                        AND [AttachLvl] = 0 -- only return parent docs
                    ORDER BY [Path], [DocOrder]";
            }
            else
            {
                // The seed takes batchSize rows after the key, then adds every row whose AttachPID
                // equals the family head of the last seed row. That head is the row's AttachPID,
                // or its own id when AttachPID is 0. With batchSize 3, if the third row is parent
                // 40 and attachments 41 and 42 sort later, the page returns the three seed rows
                // plus 41 and 42. UNION drops the repeat of 40, but the page can still exceed
                // batchSize. The tag clause also filters the added rows.
                queryText = $@"
                    WITH seed AS
                    (
                        SELECT TOP (@batchSize) [id], [AttachPID], [Path], [DocOrder]
                        FROM [dbo].[tblDoc] WITH (NOLOCK)
                        WHERE {tagClause} ([Path] > @lastPath
                            OR ([Path] = @lastPath AND [DocOrder] > @lastDocOrder))
                        ORDER BY [Path], [DocOrder]
                    )
                    SELECT [id]
                    FROM
                    (
                        SELECT [id], [Path], [DocOrder]
                        FROM seed

                        UNION

                        SELECT d.[id], d.[Path], d.[DocOrder]
                        FROM [dbo].[tblDoc] d WITH (NOLOCK)
                        WHERE {tagClause} d.[AttachPID] = (SELECT TOP (1) IIF([AttachPID] <> 0, [AttachPID], [id])
                                                          FROM seed
                                                          ORDER BY [Path] DESC, [DocOrder] DESC)
                    ) x
                    ORDER BY [Path], [DocOrder]";
            }

            // A null lastPath is sent as an empty string, so the first page starts from rows whose
            // Path sorts above empty, plus empty-path rows after lastDocOrder.
            var qe = Qex.ReturnsCollection<int>()
                        .WithText(queryText)
                        .WithTimeout(300) // 5 minutes
                        .AddIntParameter("@batchSize", batchSize)
                        .AddStringParameter("@lastPath", lastPath ?? string.Empty)
                        .AddIntParameter("@lastDocOrder", lastDocOrder);
            // @tagValue is added only when the SQL refers to it.
            if (tagOnlyRows)
            {
                qe = qe.AddByteParameter("@tagValue", tagValue.Value ? (byte)1 : (byte)0);
            }
            return qe.Execute();
        }

        /// <summary>
        /// Creates a nonclustered index on id, filtered to rows whose tag column equals 1 or 0 and
        /// named after the tag and value. For example, tag Responsive with true gives
        /// IX_tblDoc_Responsive_1, so each tag and value pair gets its own index.
        /// </summary>
        private void CreateTagIndexIfNotExists(string tagName, bool tagValue = true)
        {
            // With no tag name there is nothing to index; GetDocumentCounts relies on this when it
            // is called without a tag.
            if (string.IsNullOrEmpty(tagName)) return;
            byte byteTag = tagValue ? (byte)1 : (byte)0;
            var indexName = $"IX_tblDoc_{tagName}_{byteTag}";
            var queryText = $@"
                IF NOT EXISTS (SELECT * FROM sys.indexes  
                               WHERE name = '{indexName.Replace("'", "''")}'
                               AND object_id = OBJECT_ID('dbo.tblDoc')) 
                    CREATE NONCLUSTERED INDEX [{QuoteName(indexName)}] ON [dbo].[tblDoc] ([id]) 
                    WHERE [{QuoteName(tagName)}] = {byteTag};
                ";
            Qex.ReturnsNothing()
                .WithText(queryText)
                .WithTimeout(300) // 5 minutes
                .Execute();
        }

        /// <summary>
        /// Doubles closing brackets so a name can sit inside brackets the caller adds; for example
        /// a]b becomes a]]b, giving [a]]b]. Null stays null.
        /// </summary>
        private static string QuoteName(string name)
        {
            return name?.Replace("]", "]]");
        }

        public DocumentCounts GetDocumentCounts(string tagName = null, bool tagValue = true, bool includeFamily = true)
        {
            // The tag value is written into the SQL as 1 or 0 rather than sent as a parameter.
            // Each helper returns an empty string when its filter is off, which leaves WHERE 1 = 1
            // valid.
            string Tag(string tableAlias) => string.IsNullOrEmpty(tagName) ? string.Empty : $"AND {tableAlias}.[{QuoteName(tagName)}] = {(tagValue ? 1 : 0)}";
            string Family(string tableAlias) => includeFamily ? string.Empty : $"AND {tableAlias}.[AttachLvl] = 0";

            CreateTagIndexIfNotExists(tagName, tagValue);

            var imageDocFileCountIsStraight = string.IsNullOrEmpty(tagName) && includeFamily;

            string imageDocFileCountQuery = imageDocFileCountIsStraight ?
                // We aren't filtering by a tag or family, so we can simply count the number of PageFilename's.
                @"SELECT COUNT(p.[ID])
                    FROM [dbo].[tblPage] p WITH (NOLOCK)
                    WHERE p.[PageFilename] IS NOT NULL" :

                @$"SELECT COUNT(p.[ID])
                     FROM [dbo].[tblPage] p WITH (NOLOCK)
                     INNER JOIN [dbo].[tblDoc] d2 WITH (NOLOCK) ON d2.[ID] = p.[ID]
                     WHERE p.[PageFilename] IS NOT NULL {Tag("d2")} {Family("d2")}";

            // Each COUNT(CASE ...) counts only the rows where its condition holds, because CASE
            // with no ELSE yields NULL and COUNT skips NULLs. imgfc is a nested count of tblPage
            // rows that have a filename, joined to tblDoc on p.[ID] = d2.[ID].
            var queryText = $@"
                SELECT COUNT(*) AS tc,
                       COUNT(CASE WHEN d.[TextXStatus] = 'C' THEN 1 END) AS xc,
                       COUNT(CASE WHEN d.[OCRStatus] = 'C' THEN 1 END) AS ocrc,
                       COUNT(CASE WHEN d.[_PS_NATIVEX] = 1 THEN 1 END) AS nc,
                       COUNT(CASE WHEN d.[PgCount] > 0 THEN 1 END) AS imgdc,
                       ({imageDocFileCountQuery}) AS imgfc
                FROM [dbo].[tblDoc] d WITH (NOLOCK)
                WHERE 1 = 1 {Tag("d")} {Family("d")}";
            // The single result row is parsed by the column aliases set above.
            return Qex.ReturnsScalar<DocumentCounts>(ParseDocumentCounts)
                    .WithText(queryText)
                    .WithTimeout(300) // 5 minutes
                    .Execute();
        }

        /// <summary>
        /// These aliases must match the SELECT in GetDocumentCounts; each is read as Int32, which
        /// matches COUNT's int result.
        /// </summary>
        private static DocumentCounts ParseDocumentCounts(DbDataReader r)
        {
            return new DocumentCounts
            {
                TotalDocCount = r.GetInt32("tc"),
                TextCount = r.GetInt32("xc"),
                OCRCount = r.GetInt32("ocrc"),
                ImageDocCount = r.GetInt32("imgdc"),
                ImageFileCount = r.GetInt32("imgfc"),
                NativeCount = r.GetInt32("nc"),
            };
        }

        public IList<FolderDocumentCount> GetFolderDocumentCounts()
        {
            // NULL paths are grouped and reported under the literal text (NULL); unlike the other
            // reads, this query has no NOLOCK hint.
            var fdc = Qex.ReturnsCollection<FolderDocumentCount>(ParseFolderDocumentCount)
                         .WithText(@"
                SELECT
                    COALESCE([Path], '(NULL)') AS [Path],
                    COUNT(*) AS DocCount
                FROM [dbo].[tblDoc]
                GROUP BY COALESCE([Path], '(NULL)')
                ORDER BY [Path];
                ")
                        .WithTimeout(300) // 5 minutes
                        .Execute();
            return fdc;
        }

        FolderDocumentCount ParseFolderDocumentCount(DbDataReader reader)
        {
            return new FolderDocumentCount
            {
                Path = reader.GetString("Path"),
                DocumentCount = reader.GetInt32("DocCount"),
            };
        }

        public IEnumerable<int> GetDocIdsByList(IEnumerable<int> docIdList, bool includeFamily = true)
        {
            // Null or empty input returns no IDs and runs no query.
            if (docIdList.IsNullOrEmpty()) return Array.Empty<int>();
            // IDs come back in Path, DocOrder order rather than input order, and IDs not found in
            // tblDoc drop out. With family, every row sharing a non-zero AttachPID with a listed
            // row is added, so listing one attachment also brings in its parent and siblings.
            // UNION removes duplicates.
            return Qex.ReturnsCollection<int>()
                      .WithText(!includeFamily ? @"
                SELECT t.[id]
                FROM @docidlist did
                JOIN [dbo].[tblDoc] t WITH (NOLOCK) ON t.[id] = did.[Value]
                ORDER BY t.[Path], t.[DocOrder]" :
                @"
                WITH src AS
                (
                    SELECT t.[id], t.[AttachPID], t.[Path], t.[DocOrder]
                    FROM @docidlist did
                    JOIN [dbo].[tblDoc] t WITH (NOLOCK) ON t.[id] = did.[Value]
                )
                SELECT [id]
                FROM
                (
                    SELECT [id], [Path], [DocOrder]
                    FROM src

                    UNION

                    SELECT [id], [Path], [DocOrder]
                    FROM [dbo].[tblDoc] WITH (NOLOCK)
                    WHERE [AttachPID] IN (SELECT [AttachPID] FROM src WHERE [AttachPID] <> 0)
                ) x
                ORDER BY [Path], [DocOrder]")
                        // Supply list of doc IDs
                        .AddIntListParameter("@docidlist", docIdList)
                        .Execute();
        }

        public IList<ConcreteIxvaroDocument> GetDocuments(int[] batch, Func<FieldCollection> getFieldCollection)
        {
            // An empty batch returns an empty list, and neither query is built.
            if (batch.Length == 0)
            {
                return new List<ConcreteIxvaroDocument>();
            }

            // Extended properties are loaded first in a separate query, so each row's mapper can
            // look them up by id.
            var extendedProps = GetExtendedProperties(batch, getFieldCollection);

            // getFieldCollection is called for the query text, for the extended properties and
            // once per row in MapFields. The collection returned for a row is the one stored in
            // that row's document.
            return Qex.ReturnsCollection<ConcreteIxvaroDocument>(r =>
            {
                return GetIxvaroDocument(r, getFieldCollection, extendedProps);
            })
            .WithText(ConstructDocumentSelectQuery(getFieldCollection))
            .AddParameter("@xmlInput", BuildXmlIntegerList(batch), System.Data.SqlDbType.Xml)
            .WithEstimatedNumberReturnedRows(batch.Length)
            .Execute();
        }

        /// <summary>
        /// Returns values keyed by (document id, upper-cased field name), only for fields flagged
        /// as extended; if there are none, no query runs.
        /// </summary>
        private Dictionary<Tuple<int, string>, string> GetExtendedProperties(int[] batch, Func<FieldCollection> getFieldCollection)
        {
            var fieldCollection = getFieldCollection();
            if (fieldCollection.ConcreteFields.All(x => !x.IsExtended()))
            {
                return new Dictionary<Tuple<int, string>, string>();
            }

            // Reads by position in the order of the SELECT list: DocID, field name, value.
            static Tuple<int, string, string> parser(System.Data.Common.DbDataReader r)
            {
                var docId = r.GetInt32(0);
                var fieldName = r.GetString(1);
                var value = r.GetString(2);
                return new Tuple<int, string, string>(docId, fieldName, value);
            }

            // Field names are upper-cased to match GetExtendedPropertyValue. ToDictionary needs
            // each (DocID, name) pair to be unique after that.
            var props = Qex.ReturnsCollection<Tuple<int, string, string>>(parser)
                .WithText(@"
SELECT p.DocID, f.Name, p.Value 
FROM tblExtendedProps p JOIN tblFields f ON p.FieldID = f.ID
WHERE p.DocID IN (
    SELECT l.v.value('@i', 'int') 
    FROM @xmlInput.nodes('list/v') AS l(v)
)
")
                .AddParameter("@xmlInput", BuildXmlIntegerList(batch), System.Data.SqlDbType.Xml)
                .WithEstimatedNumberReturnedRows(batch.Length)
                .Execute()
                .ToDictionary(x => Tuple.Create(x.Item1, x.Item2.ToUpperInvariant()), y => y.Item3);
        
            return props;
        }


        private ConcreteIxvaroDocument GetIxvaroDocument(DbDataReader reader, Func<FieldCollection> getFieldCollection, Dictionary<Tuple<int, string>, string> extendedProps)
        {
            // Column 0 is the id, because the select queries put id first.
            int id = reader.GetInt32(0);

            FieldCollection fields = MapFields(reader, getFieldCollection, extendedProps);

            PageManager pageManager = _getPageManager(id);

            // The text state has to be derived before the file manager is built, since the file
            // manager takes it as an argument.
            var textState = GetTextState(fields);

            // Requires the collection to hold Path, TextFilePath and OcrStatus, with TextFilePath
            // being a MemoField; Path and OcrStatus values are converted with ToString, so they
            // are expected to be non-null.
            FileManager fileManager = _getFileManager(id, fields["Path"].Value.ToString(), pageManager, (MemoField)fields["TextFilePath"], textState, fields["OcrStatus"].Value.ToString());

            ConcreteIxvaroDocument doc = new(id, fields, fileManager, pageManager);
            return doc;
        }

        private static TextState GetTextState(FieldCollection fields)
        {
            // Falls back to Unknown when the field is absent, null, or doesn't parse.
            // Enum.TryParse accepts a member name or a numeric string.
            if (fields.TryGetValue("TextState", out IField textStateField)
                && textStateField.Value is not null
                && Enum.TryParse(textStateField.Value.ToString(), out TextState textState))
            {
                return textState;
            }

            return TextState.Unknown;
        }

        // method that inserts a doc into the database
        public int InsertDocument(IxvaroDocument doc)
        {
            // The builder creates the whole statement from the document's fields, and its scalar
            // result is returned as an int.
            DocumentInsertQueryBuilder queryBuilder = new DocumentInsertQueryBuilder(doc.Fields);
            return _database.ExecuteScalar<int>(queryBuilder.Query);
        }

        public FilePathInformation GetNativeFilePathInfoForDocument(int docId)
        {
            // Reads the first row's NativeFile and DocExt by position; either one may be null.
            return Qex.ReturnsScalar<FilePathInformation>(r => new FilePathInformation
            {
                NativeFilePath = r.GetStringNullable(0),
                DocExtension = r.GetStringNullable(1),
            })
            .WithText("SELECT [NativeFile], [DocExt] FROM [tblDoc] WHERE [ID] = @id")
            .AddIntParameter("@id", docId)
            .Execute();
        }

        public void UpdateDocOrderForDocumentsInSession(int sessionId)
        {
            // First, check if CorrectDocOrder exists
            if (Qex.ReturnsScalar<int>().WithText(@"SELECT ISNULL(OBJECT_ID('dbo.CorrectDocOrder', 'P'), 0)")
                   .Execute() == 0)
            {
                // If the CorrectDocOrder procedure doesn't exist, nothing is done.
                return;
            }

            // Get distinct folder paths for this session
            var paths = Qex.ReturnsCollection<string>().WithText(@"
SELECT [Path]
FROM [dbo].[tblDoc] WITH (NOLOCK)
WHERE [EdSessionID] = @sessionId
GROUP BY [Path]
")
                .WithTimeout(0)
                .AddIntParameter("@sessionId", sessionId)
                .Execute();

            // Call CorrectDocOrder stored procedure for each distinct path
            var queryText = @"CorrectDocOrder";

            // The procedure runs once for each distinct Path found in the session, one call per
            // path.
            foreach (var path in paths)
            {
                Qex.ReturnsNothing().WithText(queryText).WithCommandType(System.Data.CommandType.StoredProcedure)
                .WithTimeout(0)
                .AddStringParameter("@Path", path)
                .Execute();
            }
        }

        public void UpdateDocument(ConcreteIxvaroDocument doc, bool updatePages = true)
        {
            // The builder is created first because UpdatePages changes its parameters in place,
            // and those changes must happen before the query runs.
            DocumentUpdateQueryBuilder spec = new DocumentUpdateQueryBuilder(doc.Id, doc.Fields, updatePages);
            if (updatePages)
            {
                UpdatePages(doc, spec);
            }
            _database.ExecuteNonQuery(spec.Query);
        }

        /// <summary>
        /// Sets the parent and every row attached to it to use the parent as duplicate id, with
        /// status P.
        /// </summary>
        public void UpdateIxvaroParentDupFamily(int ixvaroParentDupId)
        {
            // Update both family members and parent doc to have [_DupID] as parent ID, and [DupStatus] as Parent
            Qex.ReturnsNothing()
                .WithText(@"
UPDATE [dbo].[tblDoc] 
SET [_DupID] = @IxvaroParentDupId, [DupStatus] = @DupStatus
WHERE [ID] = @IxvaroParentDupId OR [AttachPid] = @IxvaroParentDupId
")
                .AddIntParameter("@IxvaroParentDupId", ixvaroParentDupId)
                .AddStringParameter("@DupStatus", "P")
                .Execute();
        }
        private void UpdatePages(ConcreteIxvaroDocument doc, DocumentUpdateQueryBuilder spec)
        {
            int pageCount = doc.Pages?.Count ?? 0;
            if (pageCount > 0)
            {
                // Pages are saved only when the document has some.
                SavePages(doc);
            }

            // Set pagecount
            foreach (var param in spec.Query.Parameters.Where(x => x.ParameterName == "@pgCount"))
            {
                param.Value = pageCount;

                // Set ocr status to signify we have images for this document to view in the viewer
                if (pageCount > 0)
                {
                    foreach (var param2 in spec.Query.Parameters.Where(x => x.ParameterName == "@OcrStatus"))
                    {
                        param2.Value = "Y";
                    }
                }
            }
        }

        /// <summary>
        /// Maps each EDA id to the largest tblDoc ID with that EdaID in sessions of the given job
        /// GUID. Ids that appear in edaDelDocMap are looked up under their mapped id, and the
        /// results are then re-keyed back to the original id.
        /// </summary>
        public IDictionary<int, int> GetEdaIdLookup(IEnumerable<int> edaIds, string edaCaseGuid, IDictionary<int, int> edaDelDocMap)
        {
            var lookupIdList = new List<int>();
            foreach (var id in edaIds)
            {
                // For example, input 5 with the map {5 -> 9} queries 9.
                var lookupId = edaDelDocMap.ContainsKey(id) ? edaDelDocMap[id] : id;
                lookupIdList.Add(lookupId);
            }

            static KeyValuePair<int, int> Parser(System.Data.Common.DbDataReader r)
            {
                var key = r.GetInt32("Key");
                var val = r.GetInt32("Value");
                return new KeyValuePair<int, int>(key, val);
            }

            // MAX keeps the largest document ID when an EDA id has more than one row in the job.
            var edaIdLookup = Qex.ReturnsCollection(Parser)
                   .WithText(@"
SELECT EdaID as [Key], MAX(doc.ID) AS [Value]
FROM [dbo].[tblDoc] doc WITH (NOLOCK)
JOIN @lookupIdList idList ON idList.[Value] = doc.EdaID
JOIN [dbo].[tblEDSessions] s WITH (NOLOCK) ON doc.EDSessionID = s.ID 
WHERE s.JobGuid = @edaCaseGuid
GROUP BY EdaID")
                   .WithTimeout(0)
                   .AddStringParameter("@edaCaseGuid", edaCaseGuid)
                   .AddIntListParameter("@lookupIdList", lookupIdList)
                   .WithEstimatedNumberReturnedRows(lookupIdList.Count)
                   .Execute()
                   .ToDictionary(x => x.Key, y => y.Value);

            // Replace the EDA Ids with the real EDA Ids instead of the deleted EDA Ids
            foreach (var key in edaDelDocMap.Keys)
            {
                // Continuing the example, if 9 was found with document 120, the entry 9 -> 120 is
                // replaced by 5 -> 120. If two keys map to the same id, only the first gets
                // re-keyed, because the mapped entry is removed after use.
                var mappedEdaId = edaDelDocMap[key];
                if (edaIdLookup.ContainsKey(mappedEdaId))
                {
                    var docId = edaIdLookup[mappedEdaId];
                    edaIdLookup.Remove(mappedEdaId);
                    edaIdLookup.Add(key, docId);
                }
            }

            return edaIdLookup; // edaid : lawid
        }

        public void DeleteExtendedProperties(ConcreteIxvaroDocument doc)
        {
            Qex.ReturnsNothing()
                .WithText("DELETE FROM [tblExtendedProps] WHERE [DocID] = @ID")
                .AddIntParameter("@ID", doc.Id)
                .Execute();
        }

        public void UpdateError(int ixvaroId, string errorMessage)
        {
            Qex.ReturnsNothing()
                .WithText("UPDATE [tblDoc] SET [ErrorMsg] = @errorMsg WHERE [ID] = @ID")
                .AddIntParameter("@ID", ixvaroId)
                .AddStringParameter("@errorMsg", errorMessage)
                .Execute();
        }

        public int GetMaxDocOrder()
        {
            // ISNULL makes an empty table return 0.
            return Qex.ReturnsScalar<int>()
                       .WithText("SELECT ISNULL(MAX([DocOrder]), 0) FROM [tblDoc]")
                       .Execute();
        }

        public int GetDocumentId(int edaDocumentId)
        {
            // When several rows share an EdaID, the highest ID is returned.
            var docId = Qex.ReturnsScalar<int>()
                           .WithText("SELECT TOP 1 ID FROM [dbo].[tblDoc] WITH (NOLOCK) WHERE EdaID = @id ORDER BY ID DESC")
                           .AddIntParameter("@id", edaDocumentId)
                           .Execute();
            // A result of 0 is reported to callers as -1.
            if (docId == 0)
            {
                return -1;
            }

            return docId;
        }

        public int GetDocumentId(Guid docGuid)
        {
            // The parser returns -1 for a null ID. The GUID is matched against its default
            // ToString form, which is lowercase with hyphens.
            var q = new Query<int>("SELECT ID FROM [dbo].[tblDoc] WITH (NOLOCK) WHERE [_GUID] = @guid")
            {
                Parser = (reader) => reader.GetInt32(0, -1)
            };
            q.AddStringParameter("@guid", docGuid.ToString());
            return _database.ExecuteScalar<int>(q);
        }

        /// <summary>
        /// Builds &lt;list&gt;&lt;v p="0" i="ID"/&gt;...&lt;/list&gt;, where p is the position in
        /// the array; for example, {7, 3} gives &lt;list&gt;&lt;v p="0" i="7"/&gt;&lt;v p="1"
        /// i="3"/&gt;&lt;/list&gt;.
        /// </summary>
        private static string BuildXmlIntegerList(int[] ints)
        {
            var sb = new StringBuilder();
            sb.Append("<list>");
            var cnt = 0;
            foreach (var i in ints)
            {
                sb.Append(@"<v p=""" + (cnt++).ToString() + @""" i=""" + i.ToString() + @"""/>");
            }

            sb.Append("</list>");
            return sb.ToString();
        }

        /// <summary>
        /// Constructs a select query for the document. The SQL is dependant on the provided collection of 
        /// fields because the list of fields being returned is unknown at compile time.
        /// The columns are qualified with [tblDoc] because the query also joins the XML doc which
        /// contains a column called ID also.
        /// </summary>
        /// <returns></returns>
        private static string ConstructDocumentSelectQuery(Func<FieldCollection> getFieldCollection)
        {
            // SQL Server is happy to make a list of just the raw column names, such as "ID, Name, Surname".
            // The document definition, however, looks like "d.[ID], d.[Name], d.[Surname].
            // Having retrieved the column names from the collection of fields, the columns are converted to qualified ones.

            var fields = getFieldCollection();
            // Extended fields are left out because their values come from tblExtendedProps, not
            // from tblDoc columns.
            var concreteFields = fields.ConcreteFields.Where(x => !x.IsExtended());
            var columnNames = concreteFields.Select(x => x.Name);
            // id is put first so column 0 is always the id that GetIxvaroDocument and MapFields
            // read by position.
            var columnNamesWithId = columnNames.Prepend("id");
            var qualifiedColumns = columnNamesWithId.Select(x => "d.[" + x + "]");
            var cols = String.Join(", ", qualifiedColumns);

            // The join on the XML list both limits rows to the batch and orders them by position.
            // An ID that appears twice in the batch returns its row twice.
            var qText = @"
SELECT " + cols + @"
FROM [tblDoc] d
INNER JOIN
(
    SELECT l.v.value('@i', 'int') AS [id],
           l.v.value('@p', 'int') AS [ordinal]
    FROM @xmlInput.nodes('list/v') AS l(v)
) inputIds ON d.[id] = inputIds.[id]
ORDER BY inputIds.[ordinal]";

            return qText;
        }

        /// <summary>
        /// Constructs a select query for the document. The SQL is dependant on the provided collection of 
        /// fields because the list of fields being returned is unknown at compile time.
        /// The columns are qualified with [tblDoc] because the query also joins the XML doc which
        /// contains a column called ID also.
        /// </summary>
        /// <returns></returns>
        private static string ConstructDocumentFilesSelectQuery(Func<FieldCollection> getFilesFieldCollection, bool isIxvaroId)
        {
            // SQL Server is happy to make a list of just the raw column names, such as "ID, Name, Surname".
            // The document definition, however, looks like "d.[ID], d.[Name], d.[Surname].
            // Having retrieved the column names from the collection of fields, the columns are converted to qualified ones.

            var fields = getFilesFieldCollection();
            var concreteFields = fields.ConcreteFields.Where(x => !x.IsExtended());
            var columnNames = concreteFields.Select(x => x.Name);
            var columnNamesWithId = columnNames.Prepend("id");
            var qualifiedColumns = columnNamesWithId.Select(x => "[tblDoc].[" + x + "]");
            // TextState and IndexPath are taken from the text-index queue and index tables instead
            // of tblDoc.
            var cols = string.Join(", ", qualifiedColumns)
                .Replace("[tblDoc].[TextState]", "[tblTextIndexQueue].[TextState]")
                .Replace("[tblDoc].[IndexPath]", "[tblTextIndexes].[Path] AS [IndexPath]");

            // Without those tables, NULL placeholders keep the same column names, so MapFields
            // still finds them and sets them to null.
            var colNoJoin = cols.Replace("[tblTextIndexQueue].[TextState]", " NULL AS [TextState] ").Replace("[tblTextIndexes].[Path] AS [IndexPath]", " NULL AS [IndexPath] ");

            // isIxvaroId chooses whether the input list holds document IDs or EdaIds.
            var idCol = isIxvaroId ? " [tblDoc].[id] " : "  [tblDoc].[EdaId] ";

            // The IF decides at run time which SELECT runs, based on whether tblTextIndexQueue
            // exists. The LEFT JOINs keep documents that have no queue entry. Unlike GetDocuments,
            // these rows are not sorted by batch position.
            var qText = $@"IF EXISTS  (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'tblTextIndexQueue') 
                  SELECT {cols} FROM [tblDoc] WITH (NOLOCK) 
                    LEFT JOIN [tblTextIndexQueue] WITH (NOLOCK) ON [tblDoc].ID = [tblTextIndexQueue].DocId 
                    LEFT JOIN [tblTextIndexes] WITH (NOLOCK) ON [tblTextIndexQueue].IndexId = [tblTextIndexes].ID 
                    WHERE {idCol} IN (
                   SELECT l.v.value('@i', 'int') FROM @xmlInput.nodes('list/v') AS l(v))
                  ELSE 
                  SELECT {colNoJoin} FROM [tblDoc] WITH (NOLOCK) WHERE {idCol} IN(
                  SELECT l.v.value('@i', 'int') FROM @xmlInput.nodes('list/v') AS l(v))";
            return qText;
        }

        /// <summary>
        /// Converts DBNull to null; GetOrdinal throws if the column is missing, and MapFields
        /// catches that.
        /// </summary>
        private static object GetValue(DbDataReader reader, string name)
        {
            var ordinal = reader.GetOrdinal(name);

            if (reader.IsDBNull(ordinal))
            {
                return null;
            }
            else
            {
                return reader.GetValue(ordinal);
            }
        }

        private static FieldCollection MapFields(DbDataReader reader, Func<FieldCollection> getFields, Dictionary<Tuple<int, string>, string> extendedProps)
        {
            var id = reader.GetInt32(0);
            FieldCollection fieldsToBeMapped = getFields();

            // Any exception while reading a field is logged, and that field is left null instead
            // of failing the whole document.
            foreach (IField field in fieldsToBeMapped.ConcreteFields)
            {
                try
                {
                    field.Value = field.IsExtended() ? GetExtendedPropertyValue(id, field.Name, extendedProps) : GetValue(reader, field.Name);
                }
                catch
                {
                    Log.Warning($"Value for field [{field.Name}] was not valid. Using <null>.");
                    field.Value = null;
                }
            }

            return fieldsToBeMapped;
        }

        private static string GetExtendedPropertyValue(int id, string name, Dictionary<Tuple<int, string>, string> extendedProps)
        {
            // Upper-casing matches the keys built in GetExtendedProperties; a missing pair gives
            // null.
            name = name.ToUpperInvariant();
            extendedProps.TryGetValue(Tuple.Create(id, name), out string value);
            return value;
        }

        private void SavePages(ConcreteIxvaroDocument doc)
        {
            PageManager pageManager = _getPageManager(doc.Id);
            pageManager.SavePages(doc);
        }

        /// <summary>
        /// Works like GetDocuments, with isIxvaroId choosing whether the batch is matched on id or
        /// EdaId.
        /// </summary>
        public IList<ConcreteIxvaroDocument> GetDocumentsWithFileFields(int[] batch, Func<FieldCollection> getDocFilesFieldCollection, bool isIxvaroId)
        {
            if (batch.Length == 0)
            {
                return new List<ConcreteIxvaroDocument>();
            }

            // Extended properties aren't loaded here. Looking one up in a null dictionary throws,
            // so MapFields catches it and any extended field ends up null.
            Dictionary<Tuple<int, string>, string> extendedProps = null;
            var qText = ConstructDocumentFilesSelectQuery(getDocFilesFieldCollection, isIxvaroId);
            var docs = Qex.ReturnsCollection<ConcreteIxvaroDocument>(r =>
            {
                return GetIxvaroDocument(r, getDocFilesFieldCollection, extendedProps);
            })
            .WithText(qText)
            .AddParameter("@xmlInput", BuildXmlIntegerList(batch), System.Data.SqlDbType.Xml)
            .WithEstimatedNumberReturnedRows(batch.Length)
            .Execute();
            return docs;
        }

        /// <summary>
        /// Update parent documents with their corresponding dupe ID.
        /// </summary>
        public void UpdateEdaDupeId()
        {
            // Finds parent duplicates in InventoryItems (DedupStatus 1) that are their own family
            // head and whose tblDoc row still uses its EdaID as _DupID. Every item with the same
            // Hash marks its whole family, and all members of those families get _DupID set to
            // that parent's tblDoc ID.
            Qex.ReturnsNothing()
                .WithText(@"
-- Get [FamilyPid] of Eda parent dupes and their IXVARO ID
;WITH EdaParentDupes([FamilyPid], [IxvaroParentDupId], [Hash]) AS
(
    SELECT ii.[FamilyPid], d.[ID] AS [IxvaroParentDupId], ii.[Hash]
    FROM [InventoryItems] ii
    JOIN [tblDoc] d ON d.EdaID = ii.Id
    WHERE ii.[DedupStatus] = @DedupStatus -- Parent Dupes
        AND ii.[Id] = ii.[FamilyPid]
        AND d.[EdaID] = d.[_DupID] -- Parent Dupes that are using EdaID as _DupID
)
-- Get [FamilyPid] of Eda parent dupes and their child dupes
,EdaFamilyDupes([FamilyPid], [IxvaroParentDupId]) AS
(
    SELECT ii.[FamilyPid], pd.[IxvaroParentDupId]
    FROM [InventoryItems] ii
    JOIN [EdaParentDupes] pd ON pd.[Hash] = ii.[Hash]
)
-- Get [EdaId] of all parent and child dupe family members
,EdaDupes([EdaId], [IxvaroParentDupId]) AS
(
    SELECT ii.[Id] AS [EdaId], fd.[IxvaroParentDupId]
    FROM [InventoryItems] ii
    JOIN [EdaFamilyDupes] fd ON fd.[FamilyPid] = ii.[FamilyPid]
)
UPDATE d
SET d.[_DupID] = ed.[IxvaroParentDupId]
FROM [tblDoc] d
JOIN [EdaDupes] ed ON ed.[EdaId] = d.[EdaID]
")
        .AddIntParameter("@DedupStatus", 1)
        .Execute();
        }
    }
}
