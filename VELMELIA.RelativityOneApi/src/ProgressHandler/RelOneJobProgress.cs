namespace VELMELIA.RelativityOneApi.ProgressHandler
{
    public enum JobState
    {
        Unknown,
        New,
        Configured,
        Scheduled,
        Importing,
        Paused,
        Completed,
        Failed,
        Canceled,
        Aborted
    }

    /// <summary>
    /// One progress report of an import: the phase ("Native/Metadata Importing" for the load file,
    /// "Image Load" for the image file), the job state and the counts.
    /// </summary>
    public class RelOneJobProgress
    {
        public string Phase { get; set; }
        public JobState State { get; set; }
        public long TotalItems { get; set; }
        public long ProcessedItems { get; set; }
        public long ErroredItems { get; set; }
        public double PercentComplete { get; set; }
    }
}
