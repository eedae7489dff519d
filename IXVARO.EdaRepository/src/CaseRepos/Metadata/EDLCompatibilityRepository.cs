using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData.Inventory;

namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    /// <summary>
    /// Each method checks IsMgmtConnector first and throws if the connector targets the wrong
    /// database. Only ChangeIxvaroCaseListingToTI needs the mgmt database; every other method needs
    /// the case database.
    /// </summary>
    public sealed class EDLCompatibilityRepository
    {
        public EDLCompatibilityRepository(DbConnector dbConnector, bool isMgmtConnector = false)
        {
            Qex = QueryStart.WithDatabase(dbConnector);
            IsMgmtConnector = isMgmtConnector;
        }
        private readonly bool IsMgmtConnector = false;
        private readonly QueryExecutor Qex;

        /// <summary>
        /// Written straight into the SQL text by ChangeIxvaroCaseListingToTI, which is sound only
        /// because it is an int constant.
        /// </summary>
        private const int EquationProcessingEngine = 2;

        /// <summary>
        /// When added to the query, this keeps only items whose family has a filter row for the
        /// given processing session. It relies on the alias II being used in the FROM clause.
        /// </summary>
        private const string ProcessingSessionFilterJoin = "JOIN [dbo].[InventoryItemFilters] IIF ON II.[Id] = IIF.[FamilyPid] AND IIF.[ProcSessId] = @ProcSessId";

        /// <summary>
        /// Add document ids to this column on table [EDLCompatibilityValues]
        /// </summary>
        /// <param name="inventoryId"></param>
        /// <param name="docId"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public int AddTblDocFileMatchingValues(int inventoryId, int docId)
        {
            if (IsMgmtConnector)
            {
                throw new Exception("Must be connected to case database");
            }
            // Updates every row with this InventoryId, or none if no row exists yet. The method
            // returns whatever Execute gives back from a ReturnsNothing query.
            var result = Qex.ReturnsNothing()
              .WithText(@"UPDATE [dbo].[EDLCompatibilityValues] 
                             SET [DocId] = @docId
                             WHERE [InventoryId] = @inventoryId")
              .AddIntParameter("@inventoryId", inventoryId)
              .AddIntParameter("@docId", docId)
              .Execute();

            return result;
        }

        /// <summary>
        /// Add eDL compatibility values to the EDLCompatibilityValues table
        /// </summary>
        /// <param name="edlCompatInfo"> The EDL compatibility info object containing the values to be added</param>
        /// <param name="invItem">Inventory item from the InventoryItems table</param>
        /// <returns>
        /// The Edl compatibility id of the newly added row
        /// </returns>
        /// <exception cref="Exception"></exception>
        public int AddEDLCompValues(EDLCompatInfo edlCompatInfo, InventoryItemEDLCompatInfo invItem)
        {
            if (IsMgmtConnector)
            {
                throw new Exception("Must be connected to case database");
            }
            // SourceFile is built as Path, a backslash, then CompositeName. For example, "C:\In"
            // and "a.msg" give "C:\In\a.msg". A Path that already ends in a backslash produces a
            // doubled one.
            var edlCompId = Qex.ReturnsScalar<int>()
                .WithText(@"
INSERT INTO [dbo].[EDLCompatibilityValues] (
    [InventoryId],
    [CustodianId],
    [MD5Hash],
    [SHA1Hash],
    [HashString],
    [CompositeFileName],
    [SourceFile],
    [ConversationIndex],
    [InternetMessageId]
)
VALUES (
    @inventoryId,
    @custodianId,
    @md5Hash,
    @sha1Hash,
    @hashString,
    @compositeName,
    @sourceFile,
    @conversationIndex,
    @intMsgId
)
")
                .AddIntParameter("@inventoryId", edlCompatInfo.InventoryId)
                .AddIntParameter("@custodianId", edlCompatInfo.CustodianId)
                .AddStringParameter("@md5Hash", edlCompatInfo.MD5Hash)
                .AddStringParameter("@sha1Hash", edlCompatInfo.SHA1Hash)
                .AddStringParameter("@hashString", edlCompatInfo.HashString)
                .AddStringParameter("@compositeName", invItem.CompositeName)
                .AddStringParameter("@sourceFile", invItem.Path + "\\" + invItem.CompositeName)
                .AddStringParameter("@conversationIndex", invItem.ConversationIndex)
                .AddStringParameter("@intMsgId", invItem.IntMsgId)
                .Execute();

            return edlCompId;
        }

        /// <summary>
        /// Changes the [ProcessingEngine] on [TblCases] of the mgmt database to the value for a Converted eDL case
        /// </summary>
        /// <param name="ixvaroCaseName">The name of the case as listed in the [CaseName] column in table [TblCases] in the mgmt database</param>
        /// <exception cref="Exception"></exception>
        public void ChangeIxvaroCaseListingToTI(string ixvaroCaseName)
        {
            if (!IsMgmtConnector)
            {
                throw new Exception("Must be connected to mgmt database");
            }
            // Every case with this name is updated. A name that matches nothing changes no rows
            // and raises no error.
            var sql = @$"
           UPDATE [dbo].[TblCases] 
              SET [ProcessingEngine] = {EquationProcessingEngine}
            WHERE [CaseName] = @caseName";
            Qex.ReturnsNothing()
                .WithText(sql)
                .AddStringParameter("@caseName", ixvaroCaseName)
                .Execute();
        }

        public string GetExtractedNativeFilePath(int inventoryId)
        {
            if (IsMgmtConnector)
            {
                throw new Exception("Must be connected to case database");
            }
            var sql = "SELECT [ExtractedNativeFilePath] FROM [dbo].[InventoryItems] WHERE [Id] = @inventoryId";
            return Qex.ReturnsScalar<string>()
                .WithText(sql)
                .AddIntParameter("@inventoryId", inventoryId)
                .Execute();
        }

        /// <summary>
        /// AttachLvl = 0 selects documents that are not attachments.
        /// </summary>
        public ICollection<int> GetTopLevelIXVAROItems()
        {
            if (IsMgmtConnector)
            {
                throw new Exception("Must be connected to case database");
            }

            return Qex.ReturnsCollection<int>()
                .WithText(@"
            SELECT [ID] 
              FROM [dbo].[tblDoc]
             WHERE [AttachLvl] = 0")
                .Execute();
        }

        /// <summary>
        /// A NULL Description becomes an empty string, while Name is read with no default. Rows
        /// come back ordered by ID.
        /// </summary>
        public IEnumerable<Tuple<int, string, string>> GetIXVAROCustodians()
        {
            if (IsMgmtConnector)
            {
                throw new Exception("Must be connected to case database");
            }

            return Qex.ReturnsCollection(reader => new Tuple<int, string, string>
            (
                reader.GetInt32("ID"), reader.GetString("Name"), reader.GetString("Description", string.Empty)
            ))
                .WithText("SELECT [ID], [Name], [Description] FROM [dbo].[tblCustodians] ORDER BY [ID]")
                .Execute();
        }

        /// <summary>
        /// Sets the [ConvFromEDLoader] column of tblDoc to 1 (true) so the IXVARO Processing service doesn't mess with the load file
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void UpdateTblDocConvFlag()
        {
            if (IsMgmtConnector)
            {
                throw new Exception("Must be connected to case database");
            }
            // No WHERE clause, so every tblDoc row in the case is flagged.
            Qex.ReturnsNothing()
              .WithText(@"
            UPDATE [dbo].[tblDoc]
               SET [ConvFromEDLoader] = 1")
              .Execute();

        }

        /// <summary>
        /// Gets all container ids that have the given FileCat value,
        /// optionally restricted to the families of a processing session.
        /// </summary>
        /// <param name="procSessId">Processing session id; values above 0 restrict the result to that session</param>
        /// <param name="fileCat">BEGIN or END FileCat value</param>
        /// <returns>Collection of container ids that have a FileCat section marker value.</returns>
        public ICollection<int> GetContainersIds(int procSessId, int fileCat)
        {
            if (IsMgmtConnector)
            {
                throw new Exception("Must be connected to case database");
            }

            // The join and the @ProcSessId parameter are added together, under the same procSessId
            // > 0 test. Zero or a negative value returns containers across the whole case.
            var selectExcludingAlias = procSessId > 0
                ? ProcessingSessionFilterJoin
                : string.Empty;

            var sql = $@"
            SELECT DISTINCT II.[ContainerId]
            FROM [InventoryItems] II
            {selectExcludingAlias}
            WHERE II.[FileCat] = @fileCat
            ";

            return Qex.ReturnsCollection<int>()
                .WithText(sql)
                .AddIntParameter("@fileCat", fileCat)
                .If(procSessId > 0, c => c.AddIntParameter("@ProcSessId", procSessId))
                .Execute();
        }

    }

    /// <summary>
    /// Class containing object properties for the EDL compatibility values.
    /// </summary>
    public class EDLCompatInfo
    {
        public string HashString { get; set; }
        public int InventoryId { get; set; }
        public int CustodianId { get; set; }
        public string MD5Hash { get; set; }
        public string SHA1Hash { get; set; }
    }
}
