/*
 * Describes a stored session as read back: the creation settings plus created and updated times,
 * progress counters and state. Apart from the init-only Id, only ResizingStartTime,
 * TotalDocsToBeImaged and TotalDocsToBeResized are settable among its own members.
 */
using System;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingContract.DataObjects
{
    public interface IImagingSession : INewImagingSession
    {
        DateTime Created { get; }

        string? ErrorMessage { get; }

        int Id { get; init; }

        DateTime? LastUpdated { get; }

        int ProcessedDocuments { get; }

        int ProcessedPages { get; }

        int ResizedDocuments { get; }

        int ResizedPages { get; }

        DateTime? ResizingStartTime { get; set; }

        DateTime? SessionStartTime { get; }

        ImagingSessionState State { get; }

        int TotalDocsToBeImaged { get; set; }

        int TotalDocsToBeResized { get; set; }
    }
}
