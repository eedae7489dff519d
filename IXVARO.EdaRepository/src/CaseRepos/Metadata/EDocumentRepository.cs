/*
 * Loads document metadata rows from the EDocuments table and maps each row to an EDocument, either
 * for one inventory id or for a set of ids. Both queries select the same column list and pass
 * every row to ParseEDocument, which reads columns by name. That means the two SELECT lists and
 * the parser must change together. All database access goes through the QueryExecutor given to the
 * constructor. The single lookup runs a scalar query; the batch lookup runs a collection query
 * joined against a list parameter of ids.
 */
using IXVARO.EdaData.Inventory;
using System.Collections.Generic;
using System.Text;
using System.Data;
using VELMELIA.GenUtils.Sql;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed class EDocumentRepository : IEDocumentRepository
    {
        /// <summary>
        /// Shared by both lookups. It is only assigned in the constructor, so each repository keeps
        /// one executor for its lifetime.
        /// </summary>
        private readonly QueryExecutor Qex;

        internal EDocumentRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        /// <summary>
        /// Fetches the row whose InventoryId matches and maps it with ParseEDocument.
        /// </summary>
        public EDocument GetEDocForInventoryItem(int inventoryId)
        {
            return Qex.ReturnsScalar(ParseEDocument)
                .WithText(@"
SELECT [InventoryId], [FsRevision], [DocTitle], [DocSubject], [DocCategory], [DocKeywords], [DocComments], [DocOrganization], [DocSource], [DocApplicationName], [DocTemplate], 
    [DocAuthor], [DocLastAuthor], [DocRevision], [DocCreated], [DocLastMod], [DocLastPrint], [DateSource],
    [DocHasComments], [DocHasTrackedChanges], [DocHasHiddenRowsCols], [DocHasHiddenSheets], [DocHasHiddenSlides], [DocHasHiddenText], [DocHasSpeakerNotes], 
    [FsTitle], [FsSubject], [FsCategory], [FsKeywords], [FsComments], [FsSource], [FsAuthor], [PropXml], [DocHasImages]
FROM [dbo].[EDocuments]
WHERE [InventoryId] = @inventoryId
")
            .AddIntParameter("@inventoryId", inventoryId)
            .Execute();
        }

        /// <summary>
        /// Fetches every row whose InventoryId appears in the given ids, mapping each row with
        /// ParseEDocument.
        /// </summary>
        public ICollection<EDocument> GetEDocsForInventoryItems(IEnumerable<int> inventoryIds)
        {
            // An empty id list returns a new empty list without building or sending the query.
            if (inventoryIds.IsNullOrEmpty()) return new List<EDocument>();

            // The ids travel as one list parameter, and the INNER JOIN matches its Value column
            // against InventoryId. Ids with no EDocuments row simply produce no element in the
            // result.
            return Qex.ReturnsCollection(ParseEDocument)
                .WithText(@"
SELECT [InventoryId], [FsRevision], [DocTitle], [DocSubject], [DocCategory], [DocKeywords], [DocComments], [DocOrganization], [DocSource], [DocApplicationName], [DocTemplate], 
    [DocAuthor], [DocLastAuthor], [DocRevision], [DocCreated], [DocLastMod], [DocLastPrint], [DateSource],
    [DocHasComments], [DocHasTrackedChanges], [DocHasHiddenRowsCols], [DocHasHiddenSheets], [DocHasHiddenSlides], [DocHasHiddenText], [DocHasSpeakerNotes], 
    [FsTitle], [FsSubject], [FsCategory], [FsKeywords], [FsComments], [FsSource], [FsAuthor], [PropXml] , [DocHasImages]
FROM [dbo].[EDocuments] edoc
INNER JOIN @inventoryIds ids ON ids.[Value] = edoc.[InventoryId]
")
            .AddIntListParameter("@inventoryIds", inventoryIds)
            .Execute();
        }

        /// <summary>
        /// Builds an EDocument from the reader's current row. Because columns are looked up by
        /// name, their order in the SELECT does not matter, but every name read here must appear in
        /// both queries. The three dates, every DocHas flag except DocHasImages, and PropXml use
        /// the nullable getters. All other columns use plain getters.
        /// </summary>
        private EDocument ParseEDocument(System.Data.Common.DbDataReader r) => new EDocument
        {
            InventoryId = r.GetInt32("InventoryId"),
            FsRevision = r.GetInt32("FsRevision"),
            DocTitle = r.GetString("DocTitle"),
            DocSubject = r.GetString("DocSubject"),
            DocCategory = r.GetString("DocCategory"),
            DocKeywords = r.GetString("DocKeywords"),
            DocComments = r.GetString("DocComments"),
            DocOrganization = r.GetString("DocOrganization"),
            DocSource = r.GetString("DocSource"),
            DocApplicationName = r.GetString("DocApplicationName"),
            DocTemplate = r.GetString("DocTemplate"),
            DocAuthor = r.GetString("DocAuthor"),
            DocLastAuthor = r.GetString("DocLastAuthor"),
            DocRevision = r.GetInt32("DocRevision"),
            DocCreated = r.GetDateTimeNullable("DocCreated"),
            DocLastMod = r.GetDateTimeNullable("DocLastMod"),
            DocLastPrint = r.GetDateTimeNullable("DocLastPrint"),
            DateSource = r.GetByte("DateSource"),
            DocHasComments = r.GetBooleanNullable("DocHasComments"),
            DocHasTrackedChanges = r.GetBooleanNullable("DocHasTrackedChanges"),
            DocHasHiddenRowsCols = r.GetBooleanNullable("DocHasHiddenRowsCols"),
            DocHasHiddenSheets = r.GetBooleanNullable("DocHasHiddenSheets"),
            DocHasHiddenSlides = r.GetBooleanNullable("DocHasHiddenSlides"),
            DocHasHiddenText = r.GetBooleanNullable("DocHasHiddenText"),
            DocHasSpeakerNotes = r.GetBooleanNullable("DocHasSpeakerNotes"),
            DocHasImages = r.GetBoolean("DocHasImages"),
            FsTitle = r.GetString("FsTitle"),
            FsSubject = r.GetString("FsSubject"),
            FsCategory = r.GetString("FsCategory"),
            FsKeywords = r.GetString("FsKeywords"),
            FsComments = r.GetString("FsComments"),
            FsSource = r.GetString("FsSource"),
            FsAuthor = r.GetString("FsAuthor"),
            PropXml = r.GetStringNullable("PropXml")
        };


    }
}
