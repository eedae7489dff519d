/*
 * Implements the queued-item fields as init-only properties set through an object initializer.
 */
using System;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingContract.DataObjects;

public class NewImagingItem : INewImagingItem
{
    public Guid DocumentIdentifier { get; init; }

    public int ImagingSessionId { get; init; }

    public string? Password { get; init; }

    public string? ProducedImageFileName { get; init; }

    /// <summary>
    /// The null! only silences the nullable warning; a caller that omits SourceFile leaves it null.
    /// </summary>
    public string SourceFile { get; init; } = null!;

    public int SourceFileTypeId { get; init; }

    /// <summary>
    /// Defaults to the local machine's time zone id when the caller sets none.
    /// </summary>
    public string TimeZoneId { get; init; } = TimeZoneInfo.Local.Id;
}
