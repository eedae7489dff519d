using IXVARO.Eda.Models;
using System.Collections.Generic;
using System.Linq;
using IXVARO.EdaData.Audit;

namespace IXVARO.Eda.Reports
{
    /// <summary>
    /// An <see cref="IReport"/> implementation for reporting audit entries in a case.
    /// This implementation returns all of the <see cref="AuditEntry">Audit Entries</see> contained in the parent case.
    /// </summary>
    public class AuditLog : LogBasedReport
    {
        /// <summary>
        /// Filled on first read of Items and then reused, so audit entries added later are not
        /// picked up by the same instance.
        /// </summary>
        public IEnumerable<int> _items;

        public AuditLog(IEdaCase edaCase)
            : base(edaCase)
        {
        }

        public override IEnumerable<int> Items
        {
            get
            {
                if (_items == null)
                {
                    // ToList fixes the ids at this moment so the query does not run again on each
                    // enumeration.
                    _items = ParentCase.AuditModel.GetAllAuditEntries().Select(x => x.Id).ToList();
                }

                return _items;
            }
        }

        /// <summary>
        /// Creates the CSV header line for the log.
        /// </summary>
        public override string GetHeader()
        {
            // Each field is wrapped in quotes, with CommaQuote joining one field to the next; the
            // header must keep the same column order as the lines in GetLines.
            return QuoteChar + "AuditID" + CommaQuote +
                   "TimeStamp" + CommaQuote +
                   "UserName" + CommaQuote +
                   "Action" + CommaQuote +
                   "Type" + CommaQuote +
                   "AffectedID" + CommaQuote +
                   "AffectedDescription" + CommaQuote +
                   "Value" + CommaQuote +
                   "ValueData" + QuoteChar;
        }

        /// <summary>
        /// Gets the CSV lines for the list of the audit entry IDs provided.
        /// </summary>
        /// <param name="itemIDs">A collection of the audit entry IDs to get the lines for.</param>
        protected override IEnumerable<string> GetLines(IEnumerable<int> itemIDs)
        {
            // All entries are loaded and then filtered in memory, and Contains on a plain
            // enumerable is a linear scan for every entry.
            return ParentCase.AuditModel.GetAllAuditEntries().Where(x => itemIDs.Contains(x.Id)).OrderByDescending(x => x.Timestamp).Select(
                x =>
                QuoteChar +
                x.Id.ToString() + CommaQuote +
                x.Timestamp.ToString() + CommaQuote +
                x.UserName.Replace("\"", "\"\"") + CommaQuote +
                x.Action.ToString().Replace("\"", "\"\"") + CommaQuote +
                x.ReportingType.Replace("\"", "\"\"") + CommaQuote +
                x.AffectedId.ToString() + CommaQuote +
                x.AffectedDescription.Replace("\"", "\"\"") + CommaQuote +
                /* Show 'Enabled' and 'Disabled' instead of true and false, respectively */
                (x.Value.Equals("TRUE") ? "Enabled" : x.Value.Equals("FALSE") ? "Disabled" : x.Value.ToString()) + CommaQuote +
                x.ValueData.Replace("\"", "\"\"") + QuoteChar).ToArray();
        }
    }
}
