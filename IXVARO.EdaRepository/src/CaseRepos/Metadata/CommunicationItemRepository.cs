/*
 * Loads communication items with their inventory and attachment data for hashing, and writes the
 * computed hashes and thread ids back in one batch. GetCommunicationHashingItems maps rows through
 * ParseCommunicationHashingItem, which turns the attachment JSON into a list with
 * ParseJsonListOfString. UpdateCommunicationHashingItems builds a VALUES list, escaping its
 * strings with EscapeSqlLiteral, and runs one script in a transaction. GetCommunicationAttachments
 * and GetCommunicationItemForInventoryId are separate single-item reads, and every query goes
 * through the QueryExecutor given to the constructor.
 */
namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using VELMELIA.GenUtils.Extensions;
    using VELMELIA.GenUtils.Sql;
    using VELMELIA.Logging;
    using IXVARO.EdaData.Communication;
    using Newtonsoft.Json;

    internal sealed class CommunicationItemRepository : ICommunicationItemRepository
    {
        private readonly QueryExecutor Qex;

        // Constructor
        internal CommunicationItemRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public ICollection<CommunicationHashingItem> GetCommunicationHashingItems(IEnumerable<int> inventoryIds)
        {
            // When there are no ids, no query is sent and an empty list comes back.
            if(inventoryIds.IsNullOrEmpty())
            {
                return new List<CommunicationHashingItem>();
            }
            
            // The ids arrive as a table parameter, so the INNER JOINs drop any id that lacks a
            // CommunicationItems or InventoryItems row, while the LEFT JOIN keeps items without
            // content. The subquery packs the Md5Hash of each child item (Pid equal to this Id),
            // ordered by Hid, into JSON such as [{"Md5Hash":"a1"},{"Md5Hash":"b2"}], or NULL when
            // there are none.
            var comms = Qex.ReturnsCollection(ParseCommunicationHashingItem)
                .WithText(@"
SELECT 
    cmi.[InventoryId],
    cmi.[EntryId], 
    cmi.[CommunicationType], 
    ii.[CustodianId],
    ii.[Size],
    ii.[CompositeName],
    cmi.[Subject], 
    cmi.[From], 
    cmi.[To],
    cmi.[DateSent], 
    cmi.[CallDuration],
    ci.[Content],
    (
        SELECT att.[Md5Hash]
        FROM [InventoryItems] att
        WHERE att.[Pid] = ii.[Id]
        ORDER BY [Hid]
        FOR JSON PATH
    ) AS Attachments
FROM [CommunicationItems] cmi WITH (NOLOCK)
INNER JOIN @inventoryIds ids ON ids.[Value] = cmi.[InventoryId]
INNER JOIN [InventoryItems] ii WITH (NOLOCK) ON ii.[Id] = cmi.[InventoryId]
LEFT JOIN [ContentItems] ci on ci.[InventoryId] = cmi.[InventoryId];
")
                .AddIntListParameter("@inventoryIds", inventoryIds)
                .Execute();

            return comms;
        }
        
        public void UpdateCommunicationHashingItems(ICollection<CommunicationHashingItem> items, int processingSessionId)
        {
            if (items.IsNullOrEmpty()) { return; }
            var valuesBuilder = new StringBuilder();
            var first = true;
            foreach (var item in items)
            {
                // Separators go before every tuple but the first, so the list never ends with a
                // trailing comma.
                if (!first)
                {
                    valuesBuilder.AppendLine(", ");
                }
                // Each item becomes one tuple such as (42, 'h', 'm', 's', 'd', 't'), and
                // EscapeSqlLiteral doubles any quotes inside the values. A null string formats as
                // nothing, which gives '' rather than NULL.
                valuesBuilder.AppendFormat("({0}, '{1}', '{2}', '{3}', '{4}', '{5}')", item.InventoryId, EscapeSqlLiteral(item.Hash), EscapeSqlLiteral(item.Md5Hash), EscapeSqlLiteral(item.Sha1Hash), EscapeSqlLiteral(item.DailyThreadId), EscapeSqlLiteral(item.MasterThreadId));
                first = false;
            }
            var inSql = valuesBuilder.ToString();
            // Rows go into a temp table keyed on InventoryId, so a duplicate id fails the whole
            // batch. The script then sets the three hashes and DigestStatus 1 on InventoryItems
            // and the thread ids on CommunicationItems. It also sets the session id on
            // DedupeSession rows whose FamilyPid matches and whose ProcSessId is still 0, so rows
            // that already have a session keep their value.
            var finalSql = $@"
SET NOCOUNT ON;
CREATE TABLE #CommHashTemp (
    InventoryId     int          NOT NULL PRIMARY KEY,
    [Hash]          [varchar](50) NOT NULL,
    Md5Hash         [varchar](32)     NOT NULL,
    Sha1Hash        [varchar](40)     NOT NULL,
    DailyThreadId   [varchar](32)     NOT NULL,
    MasterThreadId  [varchar](32)     NOT NULL
);

INSERT INTO #CommHashTemp (InventoryId, [Hash], Md5Hash, Sha1Hash, DailyThreadId, MasterThreadId)
SELECT v.InventoryId, v.[Hash], v.Md5Hash, v.Sha1Hash, v.DailyThreadId, v.MasterThreadId
FROM (VALUES {inSql}) AS v (InventoryId, [Hash], Md5Hash, Sha1Hash, DailyThreadId, MasterThreadId);

UPDATE ii
SET
    ii.[Hash] = ht.[Hash],
    ii.[Md5Hash] = ht.[Md5Hash],
    ii.[Sha1Hash] = ht.[Sha1Hash],
    ii.[DigestStatus] = 1
FROM dbo.InventoryItems ii
INNER JOIN #CommHashTemp ht ON ht.InventoryId = ii.Id;

UPDATE ci
SET
    ci.[DailyThreadId] = ht.[DailyThreadId],
    ci.[MasterThreadId] = ht.[MasterThreadId]
FROM dbo.CommunicationItems ci
INNER JOIN #CommHashTemp ht ON ht.InventoryId = ci.InventoryId;

UPDATE ds
SET ds.ProcSessId = @ProcSessId
FROM dbo.DedupeSession ds
INNER JOIN #CommHashTemp ht ON ht.InventoryId = ds.FamilyPid
WHERE ds.ProcSessId = 0;

DROP TABLE #CommHashTemp;
";
            try {
                // The transaction makes the three updates commit together. A negative session id
                // is sent as 0, so -1 becomes 0 and 7 stays 7.
                Qex.AsTransaction().Execute(tex =>
                    tex.ReturnsNothing()
                        .WithText(finalSql)
                        .AddIntParameter("@ProcSessId", processingSessionId > -1 ? processingSessionId : 0)
                        .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                        .Execute()
                );
            } catch (Exception e) {
                // The whole generated script is logged, and then throw; rethrows the exception
                // with its original stack trace.
                Log.Error("Error running batch UPDATE SQL:\r\n" + finalSql);
                Log.Error("Error message: "+ e.ToLogMessage(20));
                throw;
            }
           
        }

        /// <summary>
        /// Doubles each single quote, so it's becomes it''s, and null stays null.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
        
        private static CommunicationHashingItem ParseCommunicationHashingItem(DbDataReader r)
        {
            // Columns are read by name, not by position. Content may be NULL from the LEFT JOIN,
            // so string.Empty is given as its fallback.
            return new CommunicationHashingItem()
            {
                InventoryId = r.GetInt32("InventoryId"),
                EntryId = r.GetString("EntryId"),
                CommunicationType = (CommunicationType)r.GetByte("CommunicationType"),
                CustodianId = r.GetInt32("CustodianId"),
                Size = r.GetInt64("Size"),
                CompositeName = r.GetString("CompositeName"),
                Subject = r.GetString("Subject"),
                From = r.GetString("From"),
                To = r.GetString("To"),
                DateSent = r.GetDateTimeNullable("DateSent"),
                Text = r.GetString("Content", string.Empty),
                CallDuration = r.GetString("CallDuration"),
                AttachmentHashes = ParseJsonListOfString(r.GetStringNullable("Attachments"))
            };
        }

        /// <summary>
        /// Returns each object's Md5Hash in order, and blank input or JSON that deserializes to
        /// null gives an empty list. FOR JSON leaves out NULL values, so a child without a hash
        /// becomes {} and shows up here as a null entry.
        /// </summary>
        private static List<string> ParseJsonListOfString(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<string>();
            }
            var wrappers = JsonConvert.DeserializeObject<List<Md5Wrapper>>(json);
            var hashes = wrappers?.Select(h => h.Md5Hash).ToList();
            if (hashes == null) { hashes = new List<string>(); }
            return hashes;
        }
        /// <summary>
        /// Mirrors the object shape that FOR JSON PATH builds from the single Md5Hash column.
        /// </summary>
        private class Md5Wrapper
        {
            public string Md5Hash { get; set; }
        }

        public ICollection<CommunicationAttachment> GetCommunicationAttachments(int inventoryId)
        {
            // Lists the direct children of inventoryId, and COALESCE keeps NativeFilePath from
            // ever being null.
            var attachments = Qex.ReturnsCollection(ParseAttachment)
                .WithText(@"
SELECT 
    COALESCE([ExtractedNativeFilePath], '') AS [NativeFilePath], 
    [FileName]
FROM [InventoryItems] ii
WHERE [Pid] = @Pid
")
                .AddIntParameter("@Pid", inventoryId)
                .Execute();
            return attachments;
        }

        private CommunicationAttachment ParseAttachment(DbDataReader reader)
        {
            return new CommunicationAttachment()
            {
                NativeFilePath = reader.GetString("NativeFilePath"),
                FileName = reader.GetString("FileName")
            };
        }

        public CommunicationItem GetCommunicationItemForInventoryId(int inventoryId)
        {
            // Reads one row by InventoryId, including the thread, contact, status and deleted
            // columns that the hashing query skips.
            var commItem = Qex.ReturnsScalar(ParseCommunicationItem)
                .WithText(@"
SELECT 
    cmi.[InventoryId],
    cmi.[EntryId], 
    cmi.[CommunicationType], 
    cmi.[Imei],
    cmi.[DailyThreadId],
    cmi.[MasterThreadId],
    cmi.[Application],
    cmi.[Subject], 
    cmi.[From], 
    cmi.[ContactFrom],
    cmi.[To],
    cmi.[ContactTo],
    cmi.[DateSent], 
    cmi.[CallDuration],
    cmi.[Status],
    cmi.[Deleted]
FROM [CommunicationItems] cmi
WHERE cmi.[InventoryId] = @InventoryId
")
                .AddIntParameter("@InventoryId", inventoryId)
                .Execute();
            return commItem;
        }

        private CommunicationItem ParseCommunicationItem(DbDataReader r)
        {
            return new CommunicationItem()
            {
                InventoryId = r.GetInt32("InventoryId"),
                EntryId = r.GetString("EntryId"),
                CommunicationType = (CommunicationType)r.GetByte("CommunicationType"),
                Imei = r.GetString("Imei"),
                DailyThreadId = r.GetString("DailyThreadId"),
                MasterThreadId = r.GetString("MasterThreadId"),
                Application = r.GetString("Application"),
                Subject = r.GetString("Subject"),
                From = r.GetString("From"),
                ContactFrom = r.GetString("ContactFrom"),
                To = r.GetString("To"),
                ContactTo = r.GetString("ContactTo"),
                DateSent = r.GetDateTimeNullable("DateSent"),
                CallDuration = r.GetString("CallDuration"),
                Status = r.GetString("Status"),
                Deleted = r.GetBoolean("Deleted")
            };
        }
    }
}
