using ImagingData;

namespace ImagingData.Status
{
    /// <summary>
    /// This class is the view-model for Session Status in real-time (to the extent that real-time can be achieved due to user polling, which is the default mechanism).
    /// </summary>
    public sealed class SessionStatus
        : ImagingSession
            , NearNativeImagingContract.Status.ISessionStatus
    {
        /// <summary>
        /// Re-declared because SessionStatus implements ISessionStatus, which brings
        /// IImagingSession with it; it writes the same Id.
        /// </summary>
        int NearNativeImagingContract.DataObjects.IImagingSession.Id
        {
            get => Id;
            init => Id = value;
        }
        /// <summary>
        /// Count of errors in the session, kept beside the progress counters inherited from
        /// ImagingSession.
        /// </summary>
        public int Errors { get; set; }

        /// <summary>
        /// The rate at which pages are being processed in pages-per-second.
        /// </summary>
        public double PageThroughput { get; set; }

        /// <summary>
        /// The time remaining in seconds.
        /// </summary>
        public double TimeRemainingInSeconds { get; set; }
    }
}
