/*
 * Holds one failed imaging item's details for the Log Viewer; entries are serialized to agent JSON
 * files and ordered by imaging item id when merged.
 */
using System;

namespace IXVARO.Eda.Processes.Imaging
{
    internal class LogViewerEntry : IComparable<LogViewerEntry>
    {
        public string BegDocNum { get; set; }
        public string DocExt { get; set; }
        public string DocId { get; set; }
        public string ErrorMsg { get; set; }
        public string Folder { get; set; }
        public int ImagingItemId { get; set; }
        public int IxvaroId { get; set; }
        public string Station { get; set; }

        public int CompareTo(LogViewerEntry other)
        {
            // The same instance compares equal, and a null other sorts before this entry.
            if (this == other) return 0;

            if (other == null) return 1;

            // Sort logViewer entries ascending by imagingItemId
            return ImagingItemId.CompareTo(other.ImagingItemId);
        }
    }
}
