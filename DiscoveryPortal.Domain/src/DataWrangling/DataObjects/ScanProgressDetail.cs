namespace DiscoveryPortal.Domain.DataWrangling.DataObjects
{
    using System;
    using DiscoveryPortal.Common;

    /// <summary>
    /// Immutable snapshot of one document's scan, repair and backup progress; later progress is
    /// reported by creating a new instance with changed values, since every property is init-only.
    /// </summary>
    public sealed record ScanProgressDetail
    {
        /// <summary>
        /// Gets or sets if backup has completed.
        /// </summary>
        public bool BackupCompleted { get; init; } = false;

        /// <summary>
        /// Gets a string for console display that shows the progress of the <see cref="CurrentActivity"/>.
        /// </summary>
        public string ActivityDisplayString => this.CurrentActivity + "; " + this.CurrentSubActivity;

        /// <summary>
        /// Gets or sets the current activity.
        /// </summary>
        public string CurrentActivity { get; init; }

        /// <summary>
        /// Ordinal of the scan in the current run; it defaults to zero, and nothing here checks it
        /// against a total.
        /// </summary>
        public int CurrentScanNumber { get; init; }

        /// <summary>
        /// Gets or sets the current sub-activity.
        /// </summary>
        public string CurrentSubActivity { get; init; }

        /// <summary>
        /// Gets or sets the elapsed scan time.
        /// </summary>
        public TimeSpan ElapsedTime { get; init; } = new TimeSpan(0);

        /// <summary>
        /// Derived from FilePath on each read, so it always tracks the path set at construction;
        /// FilePath has no default and may be null.
        /// </summary>
        public string FileName => PathUtils.GetFileName(this.FilePath);

        /// <summary>
        /// Gets or sets the full file name path of the file being scanned.
        /// </summary>
        public string FilePath { get; init; }

        /// <summary>
        /// Gets or sets the (extended scanning) log file size.
        /// </summary>
        public long LogFileSize { get; init; } = 0;

        /// <summary>
        /// Gets or sets the original file size.
        /// </summary>
        public long OriginalFileSize { get; init; }

        /// <summary>
        /// Gets or sets if the corruption was repaired.
        /// </summary>
        public bool Repaired { get; init; } = false;

        /// <summary>
        /// Gets or sets the post-repair size of the file (in bytes).
        /// </summary>
        public long RepairedFileSize { get; init; }

        /// <summary>
        /// Gets or sets if current document is being repaired.
        /// </summary>
        public bool Repairing { get; init; } = false;

        /// <summary>
        /// Gets or sets if the scan was cancelled.
        /// </summary>
        public bool ScanCancelled { get; init; } = false;

        /// <summary>
        /// Gets or sets if the scan has completed.
        /// </summary>
        public bool ScanCompleted { get; init; } = false;

        /// <summary>
        /// Gets or sets the scan started flag.
        /// </summary>
        public bool ScanStarted { get; init; } = false;

        /// <summary>
        /// Single-line diagnostic summary. Sizes use the N0 format, so 1234567 prints as "1,234,567
        /// bytes" under an en-US culture; the separator follows the current culture. Null activity
        /// strings render as empty text, leaving "; " in the display string.
        /// </summary>
        public override string ToString()
        {
            return $"FilePath: '{this.FilePath}'; ElapsedTime: {this.ElapsedTime}; CurrentScanNumber: {this.CurrentScanNumber}; ActivityDisplayString: '{this.ActivityDisplayString}'; ScanStarted: {this.ScanStarted}; Repairing: {this.Repairing}; Repaired: {this.Repaired}; BackupCompleted: {this.BackupCompleted}; Scan Completed: {this.ScanCompleted}; Scan Cancelled: {this.ScanCancelled}: OriginalFilesSize: {this.OriginalFileSize:N0} bytes; RepairedFileSize: {this.RepairedFileSize:N0} bytes; LogFileSize: {this.LogFileSize:N0} bytes.";
        }
    }
}
