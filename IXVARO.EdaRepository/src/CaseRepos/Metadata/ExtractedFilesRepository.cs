/*
 * Keeps extracted file contents in the ExtractedFiles table as a cache keyed by inventory id, with
 * a status, last-access time, download name and error message on each row. AddFileToCache works
 * inside one transaction: it inserts or resets the row with empty data and the NoCache status,
 * streams the file into FileData in chunks, and only then sets CachedOK. Most reads are scalar
 * queries. GetExtractedFileStream instead hands back a stream over an open data reader. Touch,
 * SetItemsToOldDate and PerformMaintenance all work on LastAccessed, which decides when rows are
 * deleted.
 */
using VELMELIA.GenUtils.Sql;
using IXVARO.EdaData;
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Microsoft.Data.SqlClient;
namespace IXVARO.EdaRepository.CaseRepos.Metadata
{
    internal sealed class ExtractedFilesRepository : IExtractedFilesRepository
    {
        private readonly QueryExecutor Qex;

        internal ExtractedFilesRepository(QueryExecutor qex)
        {
            Qex = qex;
        }

        public void AddFileToCache(int inventoryId, string inputFilePath, string downloadFileTitle, int bufferSize)
        {
            void action(TransactionQueryExecutor tqex)
            {
                // FileData starts as an empty binary rather than NULL because SQL Server's .WRITE
                // cannot append to a NULL value. This also wipes any data already cached for the
                // same inventory id before the new upload.
                _ = tqex.ReturnsNothing().WithText("\r\nDECLARE @CacheItemId int\r\nSELECT @CacheItemId = (SELECT Id FROM [dbo].[ExtractedFiles] WHERE InventoryId = @InventoryId)\r\n\r\nIF @CacheItemID IS NULL\r\n    BEGIN\r\n        INSERT INTO [dbo].[ExtractedFiles] ([InventoryId], [LastAccessed], [Status], [FileData])\r\n            SELECT @InventoryId, GETDATE(), @Status, @FileData\r\n    END\r\nELSE \r\n    BEGIN\r\n        UPDATE [dbo].[ExtractedFiles]\r\n            SET [FileData] = @FileData,\r\n                [Status] = @Status\r\n        WHERE [Id] = @CacheItemId\r\n    END\r\n")
                   .AddParameter("@FileData", Array.Empty<byte>(), SqlDbType.VarBinary)
                   .AddIntParameter("@InventoryId", inventoryId)
                   .AddByteParameter("@Status", (byte)DocumentCacheState.NoCache)
                   .Execute();

                // With a null offset and length, .WRITE appends @binaryUpload to the end of
                // FileData. The command is not executed here; it is handed to the upload stream
                // below, which supplies that parameter.
                var nonQueryExecutor = tqex.ReturnsNothing().WithText("\r\nUPDATE [dbo].[ExtractedFiles] \r\nSET [FileData].WRITE(@binaryUpload, null, null)\r\nWHERE [InventoryId] = @InventoryId\r\n")
                         .AddIntParameter("@InventoryId", inventoryId);

                // The using blocks dispose in reverse order, so the BufferedStream is flushed into
                // the upload stream before the file closes. Both are done before the status update
                // that follows.
                using (var binaryDataStream = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read))
                using (var binaryUploadStream = new BufferedStream(new SqlStreamUpload(nonQueryExecutor, "@binaryUpload"), bufferSize))
                {
                    binaryDataStream.CopyTo(binaryUploadStream, bufferSize);
                }

                // This runs only after the whole copy has finished. It sets CachedOK, clears any
                // earlier error message and records the download name, so the cached status never
                // marks a row whose data is still being written.
                _ = tqex.ReturnsNothing().WithText("\r\nUPDATE [dbo].[ExtractedFiles]\r\nSET [LastAccessed] = GETDATE(),\r\n    [Status] = @Status,\r\n    [ErrorMessage] = null,\r\n    [DownloadFileName] = @DownloadFileName\r\nWHERE [InventoryId] = @InventoryId\r\n")
                         .AddByteParameter("@Status", (byte)DocumentCacheState.CachedOK)
                         .AddStringParameter("@DownloadFileName", downloadFileTitle)
                         .AddIntParameter("@InventoryId", inventoryId)
                         .Execute();
            }

            Qex.AsTransaction().Execute(action);
        }

        public void DeleteItem(int inventoryId)
        {
            _ = Qex.ReturnsNothing().WithText("DELETE FROM [dbo].[ExtractedFiles] WHERE [InventoryId] = @InventoryId")
                     .AddIntParameter("@InventoryId", inventoryId)
                     .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                     .Execute();
        }

        public DocumentCacheState GetCacheState(int inventoryId)
        {
            // A SELECT without FROM always returns one row. A missing inventory id therefore
            // arrives as a NULL Status instead of no row, and ParseCacheState maps it to -1.
            return Qex.ReturnsScalar<DocumentCacheState>(ParseCacheState).WithText("SELECT ISNULL((SELECT [Status] FROM [dbo].[ExtractedFiles] WHERE [InventoryId] = @InventoryId), NULL) AS [Status]")
                     .AddIntParameter("@InventoryId", inventoryId)
                     .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                     .Execute();
        }

        public int GetCountOfItems()
        {
            // All rows are counted, including those logged as errors.
            return Qex.ReturnsScalar<int>().WithText("SELECT COUNT(*) FROM [dbo].[ExtractedFiles]")
               .Execute();
        }

        public string GetDownloadFileName(int inventoryId)
        {
            return Qex.ReturnsScalar<string>().WithText("SELECT [DownloadFileName] FROM [dbo].[ExtractedFiles] WHERE [InventoryId] = @InventoryId")
              .AddIntParameter("@InventoryId", inventoryId)
              .Execute();
        }

        /// <summary>
        /// Returns null when no row matches. Otherwise the caller owns the returned stream and the
        /// open reader behind it.
        /// </summary>
        public Stream GetExtractedFileStream(int inventoryId)
        {
            var connection = Qex.Database.CreateConnection();
            var command = connection.CreateCommand() as SqlCommand;

            command.CommandText = "SELECT [FileData] FROM [dbo].[ExtractedFiles] WHERE InventoryId = @InventoryId";

            _ = command.Parameters.Add("@InventoryId", SqlDbType.Int).Value = inventoryId;

            // SequentialAccess lets FileData be read progressively instead of being buffered
            // whole. CloseConnection ties the connection's lifetime to the reader.
            var reader = command.ExecuteReader(CommandBehavior.CloseConnection | CommandBehavior.SequentialAccess | CommandBehavior.SingleResult | CommandBehavior.SingleRow);

            if (reader.Read())
            {
                // Ordinal 0 is FileData, the only selected column.
                return new SqlReaderStream(reader, 0);
            }
            else
            {
                // Because of CloseConnection, disposing the reader also closes the connection.
                reader.Dispose();
                return null;
            }
        }

        public DateTime GetLastAccessedTime(int inventoryId)
        {
            return Qex.ReturnsScalar<DateTime>().WithText("SELECT [LastAccessed] FROM [dbo].[ExtractedFiles] WHERE InventoryId = @InventoryId")
                    .AddIntParameter("@InventoryId", inventoryId)
                    .Execute();
        }

        public void LogAsError(int inventoryId, string errorMessage)
        {
            // Records the failure as a new row with Error status, the message and a UTC access
            // time, and no file data.
            _ = Qex.ReturnsNothing().WithText("\r\nINSERT INTO [dbo].[ExtractedFiles] \r\n       ( [Status], [ErrorMessage], [LastAccessed], [InventoryId])\r\nVALUES ( @Status,  @ErrorMessage,  GETUTCDATE(),   @InventoryId )")
                  .AddIntParameter("@Status", (int)DocumentCacheState.Error)
                  .AddIntParameter("@InventoryId", inventoryId)
                  .AddStringParameter("@ErrorMessage", errorMessage)
                  .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                  .Execute();
        }

        public void PerformMaintenance(int numberOfDays)
        {
            // For example, numberOfDays 7 deletes every row last accessed at or before seven days
            // before the current UTC time.
            _ = Qex.ReturnsNothing().WithText("DELETE FROM [dbo].[ExtractedFiles] WHERE [LastAccessed] <= DATEADD(dd, -@Days, GETUTCDATE())")
                .AddIntParameter("@Days", numberOfDays)
                .WithTimeout(EdaCaseRepository.LongCommandTimeout)
                .Execute();
        }

        public int SetItemsToOldDate(int numberOfItems)
        {
            // numberOfItems is an int, so only a number is formatted into TOP. The chosen rows are
            // pushed back 30 days, so PerformMaintenance with 30 days or fewer will delete them.
            var sqlStatement = string.Format("\r\nUPDATE [dbo].[ExtractedFiles] \r\nSET [LastAccessed] = DATEADD(dd, -30, GETUTCDATE())\r\nWHERE [InventoryId] IN (SELECT TOP {0} [InventoryId] FROM [dbo].[ExtractedFiles])\r\n", numberOfItems.ToString());

            return Qex.ReturnsNothing().WithText(sqlStatement).Execute();
        }

        public void Touch(int inventoryId)
        {
            // Refreshing LastAccessed keeps the row out of PerformMaintenance's age cutoff.
            _ = Qex.ReturnsNothing().WithText("UPDATE [dbo].[ExtractedFiles] SET [LastAccessed] = GETUTCDATE() WHERE [InventoryId] = @InventoryId")
             .AddIntParameter("@InventoryId", inventoryId)
              .WithTimeout(EdaCaseRepository.LongCommandTimeout)
              .Execute();
        }

        /// <summary>
        /// A missing or NULL Status becomes -1. Stored statuses are bytes from 0 to 255, so -1 can
        /// never be confused with one of them.
        /// </summary>
        internal static DocumentCacheState ParseCacheState(DbDataReader r)
        {
            byte? status = r.GetByteNullable("Status");
            if (!status.HasValue)
            {
                return (DocumentCacheState)(-1);
            }
            return (DocumentCacheState)status.Value;
        }
    }
}
