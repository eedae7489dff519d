/*
 * Holds one row of the Log Viewer report as settable text and integer fields. Rows sort by
 * ImagingItemId, so a sorted list follows imaging item order.
 */
using System;

namespace IXVARO.Eda.Processes.Resizing
{
    /// <summary>
    /// <para>Container class for a single row in the Log Viewer report.</para>
    /// </summary>
    class LogViewerEntry : IComparable<LogViewerEntry>
    {

        #region Properties

        public string BegDocNum { get; set; }

        public string DocExt { get; set; }

        public string DocId { get; set; }

        public string ErrorMsg { get; set; }

        public string Folder { get; set; }

        public int ImagingItemId { get; set; }

        public int IxvaroId { get; set; }

        public string Station { get; set; }

        #endregion

        #region IComparable<LogViewerEntry>

        /// <inheritdoc />
        public int CompareTo(LogViewerEntry other)
        {
            int result;

            // The same instance compares as 0, and a null other yields 1, so null sorts before any
            // entry.
            if (System.Object.ReferenceEquals(this, other)) return 0;
            else if (other is null) result = 1;
            else
            {
                // Only ImagingItemId decides the order, so two rows with the same id compare as 0
                // even when their other fields differ.
                result = ImagingItemId.CompareTo(other.ImagingItemId);
            }
            return result;
        }

        #endregion

    }
}
