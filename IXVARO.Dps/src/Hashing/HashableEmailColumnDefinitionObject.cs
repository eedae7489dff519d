/*
 * Describes one hashable email column: the table and column it comes from, its display name, the
 * property it maps to, and its position in the sort order.
 */
using System.Diagnostics;

namespace IXVARO.Dps.Hashing
{
    [DebuggerDisplay("{TableColumnName, nq} Sort:{SortOrder}")]
    public sealed class HashableEmailColumnDefinitionObject
    {
        public string ColumnName { get; set; }
        public string DisplayName { get; set; }
        public string PropertyName { get; set; }
        public int SortOrder { get; set; }

        /// <summary>
        /// Joins table and column with a dot, for example "Email.Subject".
        /// </summary>
        public string TableColumnName { get { return TableName + "." + ColumnName; } }

        public string TableName { get; set; }

        /// <summary>
        /// The table name "CalculatedValue" marks a value that has no column of its own in a real
        /// table.
        /// </summary>
        public bool IsCalculatedValue()
        {
            return TableName == "CalculatedValue";
        }
    }
}
