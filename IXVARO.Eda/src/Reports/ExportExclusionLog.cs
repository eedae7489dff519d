using IXVARO.Eda.Models;
using IXVARO.EdaData.Exports;
using IXVARO.EdaData.Inventory;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Reports
{
    /// <summary>
    /// An <see cref="IReport"/> implementation of a Filtered Inventory Log Report, for the documents in the current case's active export which were excluded from the export, through its filtering.
    /// </summary>
    public class ExportExclusionLog : LogBasedReport
    {
        public ExportExclusionLog(IEdaCase edaCase)
            : base(edaCase)
        {

        }

        /// <summary>
        /// Recomputed on every read, since this property does not cache its result.
        /// </summary>
        public override IEnumerable<int> Items
        {
            get
            {
                var filteredIDs = EdaCase.InventoryItemReportsModel.GetInventoryIdsExcludingFileTypes(ParentCase.FiltersModel.Filters.IgnoredContainerFileTypes);    // get filtered docs including container/edocs so we can drill down from email into attachments (on the export)
                var activeExport = EdaCase.ExportModel.GetActiveExport();
                // With no active export, attachments are treated as not included and export id 0
                // is used.
                var includeAttachments = activeExport?.GetExportConfig().IncludeAttachments ?? false;
                var exportItemIDs = EdaCase.ExportItemsModel.GetInventoryIdsForExportExclusionLog(activeExport?.ID ?? 0, includeAttachments);           // get export items including/not including attachments depending upon what was specified during export creation

                // Gives the filtered documents that are not in the export, with duplicates
                // removed; the result is lazy and runs when enumerated.
                var query = filteredIDs.Except(exportItemIDs);


                return query;
            }
        }

        /// <summary>
        /// Creates the CSV header line for the log.
        /// </summary>
        public override string GetHeader()
        {
            return QuoteChar +
                   "InventoryItemID" + CommaQuote +
                   "Custodian" + CommaQuote +
                   "Folder" + CommaQuote +
                   "FileName" + CommaQuote +
                   "CompositeUri" + QuoteChar;
        }

        /// <summary>
        /// Lines follow the order of the report data rather than the order of the ids passed in.
        /// </summary>
        protected override IEnumerable<string> GetLines(IEnumerable<int> itemIDs)
        {
            var data = ParentCase.InventoryItemReportsModel.GetLogReportDataForIDs(itemIDs);

            return data.Select(x => CreateLogString(x));
        }

        private string CreateLogString(InventoryLogReportData reportData)
        {
            var custodianName = reportData.CustodianName.Replace("\"", "\"\"");
            // Anything from the first '?' onward is removed, for example "C:\a.pst?x=1" becomes
            // "C:\a.pst".
            var fileSource = reportData.SourceInput.IndexOf('?') > -1
                                 ? reportData.SourceInput.Substring(0, reportData.SourceInput.IndexOf('?')).Replace("\"", "\"\"")
                                 : reportData.SourceInput.Replace("\"", "\"\"");
            var filename = reportData.Filename.Replace("\"", "\"\"");
            var compositeUri = reportData.CompositeUri.Replace("\"", "\"\"");

            // The field order must match GetHeader.
            return $"{QuoteChar}{reportData.InventoryId}{CommaQuote}{custodianName}{CommaQuote}{fileSource}{CommaQuote}{filename}{CommaQuote}{compositeUri}{QuoteChar}";
        }
    }
}
