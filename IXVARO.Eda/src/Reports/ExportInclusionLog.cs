/*
 * Builds a CSV log of the inventory items that the case's active export includes, with an extra
 * column that flags items recorded with export errors. Items asks the export items model for the
 * inclusion IDs, passing the export ID, the export's attachments setting and the filters' ignored
 * container file types. GetLines loads report data for those IDs and formats each row through
 * CreateLogString. The export ID and the set of error IDs are each fetched once, on first access,
 * and then cached for the life of the instance.
 */
using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Reports
{
    public class ExportInclusionLog : LogBasedReport
    {
        /// <summary>
        /// Collection of inventory IDs that have issues during export. This is evaluated on first access, that way it is smart when the
        /// report isn't included anywhere.
        /// </summary>
        private ICollection<int> _exportItemsWithErrors;

        /// <summary>
        /// -1 means the ID has not been looked up yet; 0 is stored when there is no active export,
        /// so the lookup runs only once.
        /// </summary>
        private int _exportID = -1;

        public ExportInclusionLog(IEdaCase edaCase) : base(edaCase)
        {
        }

        public override IEnumerable<int> Items
        {
            get
            {
                // The active export is read again on each access; with none, an empty list is
                // returned and the inclusion query is never called.
                var activeExport = EdaCase.ExportModel.GetActiveExport();
                if (activeExport == null)
                {
                    return new List<int>();
                }
                var includeAttachments = activeExport.GetExportConfig().IncludeAttachments;

                // ExportID comes from the cached value set on first access, while
                // includeAttachments comes from the export just read.
                return EdaCase.ExportItemsModel.GetInventoryIdsForExportInclusionLog(ExportID, includeAttachments, ParentCase.FiltersModel.Filters.IgnoredContainerFileTypes);
            }
        }

        private int ExportID
        {
            get
            {
                if (_exportID == -1)
                {
                    var activePublish = EdaCase.ExportModel.GetActiveExport();
                    _exportID = activePublish == null ? 0 : activePublish.ID;
                }
                return _exportID;
            }
        }

        private ICollection<int> ExportItemsWithErrors
        {
            get
            {
                // Loaded once on first use and then reused for the lookup of every row in
                // CreateLogString.
                if (_exportItemsWithErrors == null)
                {
                    _exportItemsWithErrors = EdaCase.ExportItemsModel.GetInventoryIdsForExportItemsWithErrors(ExportID);
                }

                return _exportItemsWithErrors;
            }
        }

        /// <summary>
        /// Creates the CSV header line for the log.
        /// </summary>
        public override string GetHeader()
        {
            // Six quoted columns, in the same order that CreateLogString writes them.
            return QuoteChar +
                   "InventoryItemID" + CommaQuote +
                   "Custodian" + CommaQuote +
                   "Folder" + CommaQuote +
                   "FileName" + CommaQuote +
                   "CompositeUri" + CommaQuote +
                   "Error" + QuoteChar;
        }

        /// <summary>
        /// Gets the CSV lines for the list of the inventory IDs provided.
        /// </summary>
        /// <param name="itemIDs">A collection of the inventory IDs to get the lines for.</param>
        protected override IEnumerable<string> GetLines(IEnumerable<int> itemIDs)
        {
            var data = ParentCase.InventoryItemReportsModel.GetLogReportDataForIDs(itemIDs);

            return data.Select(x => CreateLogString(x));
        }

        private string CreateLogString(InventoryLogReportData reportData)
        {
            var custodianName = reportData.CustodianName.Replace("\"", "\"\"");
            // The Folder column keeps SourceInput only up to the first '?', so "a/b?x=1" becomes
            // "a/b"; quotes are doubled so they stay inside the quoted CSV field.
            var fileSource = reportData.SourceInput.IndexOf('?') > -1 ? reportData.SourceInput.Substring(0, reportData.SourceInput.IndexOf('?')).Replace("\"", "\"\"") : reportData.SourceInput.Replace("\"", "\"\"");
            var filename = reportData.Filename.Replace("\"", "\"\"");
            var compositeUri = reportData.CompositeUri.Replace("\"", "\"\"");
            // Writes "Y" in the Error column when the item ID is in the error set, and leaves the
            // field empty otherwise.
            var hasError = ExportItemsWithErrors.Contains(reportData.InventoryId) ? "Y" : string.Empty;

            return $"{QuoteChar}{reportData.InventoryId}{CommaQuote}{custodianName}{CommaQuote}{fileSource}{CommaQuote}{filename}{CommaQuote}{compositeUri}{CommaQuote}{hasError}{QuoteChar}";
        }
    }
}
