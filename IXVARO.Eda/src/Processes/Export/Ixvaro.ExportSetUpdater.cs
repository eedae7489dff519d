/*
 * Records export progress in the ExportItems table, always matching rows by export id and
 * inventory item id. Most methods build a SqlCommand and run it through the inherited
 * ExecuteNonQuery; the batch method uses the Qex builder instead. The detailed DocumentProcessed
 * overload builds its UPDATE text from the export type and the behavior flags, then adds
 * parameters under the same tests, so the SQL and the parameter list must change together. Only
 * that overload and DocumentErrored delete ExportQueueItems rows, and they pick those rows
 * differently.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using IXVARO.EdaData;
using IXVARO.EdaData.Exports;
using IXVARO.Eda.Data;
using IXVARO.Eda.Models;

namespace IXVARO.Eda.Processes.Export
{
    public class ExportSetUpdater : DataManagerBase
    {
        public ExportSetUpdater(IEdaCase edaCase) 
            : base(edaCase)
        {

        }

        /* This looks for the record in the ExportItems table with the given exportId (Used for uniqueing) and
         * sets the IsExported flag to check, and sets the exported date when the item has no errors.
         */
        public void DocumentProcessed(int exportId, int inventoryId)
        {
            // Only the ExportItems row changes here; no queue entry is deleted. Because the CASE
            // has no ELSE, a row whose ErrorCount is not zero gets ExportDate set to NULL, which
            // clears any date stored earlier.
            using (var command = new SqlCommand(@"
            UPDATE [dbo].[ExportItems] SET 
                [IsExported]=1,
                [ExportDate]=CASE [ErrorCount] WHEN 0 THEN GETUTCDATE() END
            WHERE [ExportId]=@exportId AND [InventoryItemID]=@inventoryId"))
            {
                command.Parameters.AddWithValue("@exportId", exportId);
                command.Parameters.AddWithValue("@inventoryId", inventoryId);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Batch form of the two-argument DocumentProcessed. The ids go in as a table-valued
        /// parameter that is joined to ExportItems, so one statement flags every matching row. Ids
        /// with no row in this export are ignored, duplicate ids just set the same values again,
        /// and an empty list updates nothing.
        /// </summary>
        public void DocumentsProcessed(int exportId, IList<int> inventoryIds)
        {
            Qex.ReturnsNothing().WithText(@"
UPDATE EI 
SET EI.[IsExported]=1,
    EI.[ExportDate]=CASE [ErrorCount] WHEN 0 THEN GETUTCDATE() END
FROM [dbo].[ExportItems] EI 
    JOIN @Ids [ids] ON EI.[ExportId]=@exportId AND EI.[InventoryItemID] = [ids].[Value]
")
                .AddIntParameter("@exportId", exportId)
                .AddIntListParameter("@Ids", inventoryIds)
                .Execute();
        }

        /// <summary>
        /// Stores the outcome of exporting one document and deletes its queue row in the same
        /// command. ForceOverwrite is always reset to 0, so a forced re-export applies only once.
        /// </summary>
        public void DocumentProcessed(IXVARO.EdaData.Exports.Export export, ExportDocument doc, int exportQueueId, ExportSetReaderBase.ExportBehaviors fieldCategories)
        {
            var sql = @"
            UPDATE [dbo].[ExportItems] SET 
                [ExportPath]=@exportPath,
                [ForceOverwrite]=0,
                [WriteToTarget]=@writeToTarget,
                [ExportNativeFileTitle]=@exportNativeFileTitle,
                [NativeFileSize]=@nativeFileSize,
                [ExportTextFileTitle]=@exportTextFileTitle,
                [SourceFile]=@sourceFile,
                [TextHash]=@textHash";

            // Legacy and Flexible exports leave IsExported and ExportDate untouched here. Every
            // other type is marked exported in the same statement, with ExportDate NULL when
            // ErrorCount is not zero.
            switch (export.Type)
            {
                case ExportType.Legacy:
                case ExportType.Flexible:
                    break;
                default:
                    sql += @",[IsExported]=1
                         ,[ExportDate]=CASE [ErrorCount] WHEN 0 THEN GETUTCDATE() END";
                    break;
            }

            // Each flag that is set adds one column. For example, AttachmentFields|LanguageFields
            // appends AttachData and LangData but not DupData, and the parameter blocks below
            // follow the same tests.
            if (fieldCategories.HasFlag(ExportSetReaderBase.ExportBehaviors.AttachmentFields))
            {
                sql += ",[AttachData]=@attachData";
            }
            if (fieldCategories.HasFlag(ExportSetReaderBase.ExportBehaviors.DuplicateFields))
            {
                sql += ",[DupData]=@dupData";
            }
            if (fieldCategories.HasFlag(ExportSetReaderBase.ExportBehaviors.LanguageFields))
            {
                sql += ",[LangData]=@langData";
            }

            // This DELETE is keyed on the queue row's own Id. DocumentErrored instead deletes by
            // export and inventory id.
            sql += @"
            WHERE [ExportId]=@exportId AND [InventoryItemID]=@inventoryId;
            DELETE FROM [dbo].[ExportQueueItems] WHERE [Id]=@queueId";

            using (var command = new SqlCommand(sql))
            {
                command.Parameters.AddWithValue("@queueId", exportQueueId);
                command.Parameters.AddWithValue("@exportId", export.ID);
                command.Parameters.AddWithValue("@inventoryId", doc.EdaId);

                command.Parameters.AddWithValue("@writeToTarget", doc.WriteToTarget);
                // Explicit types and sizes give a fixed declared length, here 260, rather than one
                // inferred from each value.
                command.Parameters.Add(new SqlParameter {
                    ParameterName = "@exportPath", 
                    SqlDbType = SqlDbType.NVarChar, 
                    Size = 260, 
                    Value = doc.ExportSubDirectory
                });
                // When the native file was not exported, an empty string is stored instead of the
                // document's title. The text file title below follows the same rule with
                // TextFileExported.
                command.Parameters.Add(new SqlParameter {
                    ParameterName = "@exportNativeFileTitle", 
                    SqlDbType = SqlDbType.NVarChar, 
                    Size = 512, 
                    Value = doc.NativeFileExported ? doc.ExportNativeFileTitle : ""
                });
                command.Parameters.AddWithValue("@nativeFileSize", doc.ExportNativeFileSize);
                command.Parameters.Add(new SqlParameter { 
                    ParameterName = "@exportTextFileTitle", 
                    SqlDbType = SqlDbType.NVarChar, 
                    Size = 512,
                    Value = doc.TextFileExported ? doc.ExportTextFileTitle : "" 
                });
                // Size -1 declares NVARCHAR(MAX), so source file values of any length are sent
                // whole.
                command.Parameters.Add(new SqlParameter { 
                    ParameterName = "@sourceFile", 
                    SqlDbType = SqlDbType.NVarChar, 
                    Size = -1, 
                    Value = doc.SourceFile 
                });
                command.Parameters.Add(new SqlParameter { 
                    ParameterName = "@textHash", 
                    SqlDbType = SqlDbType.VarChar, 
                    Size = 50, 
                    Value = doc.TextHash 
                });

                // AttachData is rebuilt from the document's attachment fields and written back to
                // doc. The caller's object then holds the same serialized string that is stored.
                if (fieldCategories.HasFlag(ExportSetReaderBase.ExportBehaviors.AttachmentFields))
                {
                    doc.AttachData = new AttachRecord
                    {
                        AttachNames = doc.Attach,
                        AttachNumbers = doc.AttachList,
                        AttachParent = doc.AttachParent,
                        AttachRange = doc.AttachRange
                    }.ToString();
                    command.Parameters.Add(new SqlParameter {
                        ParameterName = "@attachData",
                        SqlDbType = SqlDbType.NVarChar,
                        Size = -1,
                        Value = doc.AttachData
                    });
                }
                if (fieldCategories.HasFlag(ExportSetReaderBase.ExportBehaviors.DuplicateFields))
                {
                    // Starts from the record parsed from the current doc.DupData and overwrites
                    // the duplicate fields listed below. The reserialized string is stored back on
                    // doc before it is sent.
                    var dupeRec = DupeRecord.ParseDupData(doc.DupData);
                    dupeRec.HasDuplicate = doc.HasDuplicate;
                    dupeRec.DupParentId = doc.DupId;
                    dupeRec.DupParentName = doc.DupParentName;
                    dupeRec.DupParentPath = doc.DupParentPath;
                    dupeRec.DupCustodianNames = doc.DupCustNames;
                    dupeRec.DupCustodianPaths = doc.DupCustPaths;
                    doc.DupData = dupeRec.ToString();
                    command.Parameters.Add(new SqlParameter {
                        ParameterName = "@dupData",
                        SqlDbType = SqlDbType.NVarChar,
                        Size = -1,
                        Value = doc.DupData
                    });
                }
                if (fieldCategories.HasFlag(ExportSetReaderBase.ExportBehaviors.LanguageFields))
                {
                    // Languages is sent just as it is on the document, with none of the record
                    // conversion used for the attachment and duplicate data.
                    command.Parameters.Add(new SqlParameter {
                        ParameterName = "@langData",
                        SqlDbType = SqlDbType.NVarChar,
                        Size = -1,
                        Value = doc.Languages
                    });
                }

                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// ExportDate is left as it was, unlike on the success paths. The queue delete matches on
        /// ExportId and InventoryId, so every queue row for that pair is removed, not just a single
        /// queue Id.
        /// </summary>
        public void DocumentErrored(int exportId, int inventoryId)
        {
            //We set the ErrorCount=1, IsExported=1 to identify that something bad happened here even though it was exported,
            //and remove the item from the export queue.
            //It's possible the Errored types have a value of "ErrorCount" that is >1, so we try to negate that as well.

            using (var command = new SqlCommand(@"
                    UPDATE [dbo].[ExportItems] 
                    SET [ErrorCount]=1, [IsExported]=1 
                    WHERE [ExportId]=@exportId AND [InventoryItemID]=@inventoryId;

                    DELETE FROM [dbo].[ExportQueueItems] 
                    WHERE [ExportId]=@exportId AND [InventoryId]=@inventoryId;
                "))
            {
                command.Parameters.AddWithValue("@exportId", exportId);
                command.Parameters.AddWithValue("@inventoryId", inventoryId);
                ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Replaces DupData for one export item with the given string exactly as passed. No other
        /// column changes and no queue row is touched, so the export state stays as it was.
        /// </summary>
        public void UpdateDupData(int exportId, int inventoryId, string dupData)
        {
            using (var command = new SqlCommand(@"
                UPDATE [dbo].[ExportItems] 
                SET [DupData]=@dupData
                WHERE [ExportId]=@exportId AND [InventoryItemID]=@inventoryId;
                "))
            {
                command.Parameters.AddWithValue("@exportId", exportId);
                command.Parameters.AddWithValue("@inventoryId", inventoryId);
                command.Parameters.AddWithValue("@dupData", dupData);
                ExecuteNonQuery(command);
            }
        }
    }
}
