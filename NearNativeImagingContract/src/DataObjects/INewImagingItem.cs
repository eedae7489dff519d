/*
 * Holds the fields given when one source file is queued for imaging; every property is init-only,
 * so none can change after construction.
 */
using System;

namespace NearNativeImagingContract.DataObjects
{
    public interface INewImagingItem
    {
        Guid DocumentIdentifier { get; init; }

        int ImagingSessionId { get; init; }

        string? Password { get; init; }

        string? ProducedImageFileName { get; init; }

        string SourceFile { get; init; }

        int SourceFileTypeId { get; init; }

        string TimeZoneId { get; init; }
    }
}
