using System;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;

namespace ImagingData
{
    /// <summary>
    /// Adds stored identity, timestamps and progress counters to the fields inherited from
    /// NewImagingSession.
    /// </summary>
    public class ImagingSession : NewImagingSession, IImagingSession
    {
        /// <summary>
        /// Explicit setter that lets contract code assign Id at initialisation.
        /// </summary>
        int IImagingSession.Id
        {
            get => Id;
            init => Id = value;
        }

        public DateTime Created { get; init; }

        public string? ErrorMessage { get; set; }

        public int Id { get; init; }

        public DateTime? LastUpdated { get; init; }

        /// <summary>
        /// The number of documents processed so far.
        /// </summary>
        public int ProcessedDocuments { get; set; }

        /// <summary>
        /// The number of pages processed so far.
        /// </summary>
        public int ProcessedPages { get; set; }

        /// <summary>
        /// The number of documents that have ben resized thus far if resizing has been configured.
        /// </summary>
        public int ResizedDocuments { get; set; }

        /// <summary>
        /// The number of pages that have been resized thus far if resizing has been configured.
        /// </summary>
        public int ResizedPages { get; set; }

        /// <summary>
        /// The time at which resizing started, if resizing has been configured.
        /// </summary>
        public DateTime? ResizingStartTime { get; set; }

        /// <summary>
        /// The time at which this imaging session started.
        /// </summary>
        public DateTime? SessionStartTime { get; init; }

        /// <summary>
        /// Init-only, so a session object never changes state after creation; a new instance
        /// carries the new state.
        /// </summary>
        public ImagingSessionState State { get; init; }

        /// <summary>
        /// The total number of documents, archives and files in archives, lists, etc. that ultimately comprise the session.
        /// </summary>
        public int TotalDocsToBeImaged { get; set; }

        /// <summary>
        /// The total number of documents to be resized, if resizing has been configured.
        /// </summary>
        public int TotalDocsToBeResized { get; set; }
    }
}
