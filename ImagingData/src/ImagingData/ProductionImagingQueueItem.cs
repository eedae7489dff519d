/*
 * Combines a queue entry with everything needed to image its document: color, resolution, pixel
 * format, output format, type and location, PowerPoint and resizing options, timeout, time zone
 * and session details. It inherits the queue fields from ImagingQueueItem and also implements
 * INewImagingItem, whose init-only members are implemented explicitly. Each of these forwards to a
 * public or inherited property, so a value set through either view lands in one place.
 */
using System;
using System.Collections.Generic;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;

namespace ImagingData;

/// <summary>
/// This represents a complete item ready for Imaging operations
/// </summary>
public sealed class ProductionImagingQueueItem
    : ImagingQueueItem
        , INewImagingItem
{
    public ColorType ColorType { get; init; }

    /// <summary>
    /// Unlike the ToString of ImagingItem, this one also shows the queue entry Id, the
    /// ImagingItemId and the SessionName.
    /// </summary>
    public override string ToString()
        => $"Id: {this.Id} ImagingItemId: {this.ImagingItemId} DocumentIdentifier: {this.DocumentIdentifier} SourceFile: {this.SourceFile} ImagingSessionId: {this.ImagingSessionId} SessionName: {this.SessionName}";

    public string Creator { get; init; }

    public Guid DocumentIdentifier { get; set; }

    /// <summary>
    /// The public DocumentIdentifier can be reassigned at any time, but through the interface it
    /// can only be set during initialization.
    /// </summary>
    Guid INewImagingItem.DocumentIdentifier
    {
        get => DocumentIdentifier;
        init => DocumentIdentifier = value;
    }
    public int HorizontalResolution { get; init; }

    string? INewImagingItem.ProducedImageFileName
    {
        get => ProducedImageFileName;
        init => ProducedImageFileName = value;
    }

    public IList<string> ImageFilePaths { get; set; }

    /// <summary>
    /// ImagingSessionId and Password are init-only on the base class; these accessors may still
    /// assign them because an init accessor itself runs only during initialization.
    /// </summary>
    int INewImagingItem.ImagingSessionId
    {
        get => ImagingSessionId;
        init => ImagingSessionId = value;
    }

    public ImageOutputFormat OutputFormat { get; init; }

    public string OutputLocation { get; init; }

    public ImageOutputType OutputType { get; init; }

    string INewImagingItem.Password
    {
        get => Password;
        init => Password = value;
    }

    /// <summary>
    /// This list is separate from the single inherited Password that the interface exposes.
    /// </summary>
    public IList<string> Passwords { get; set; }

    public PixelFormat PixelFormat { get; init; }

    public PowerPointImagingType PowerPointType { get; init; }

    public string ProducedImageFileName { get; set; }

    public ResizingItemState ResizingState { get; set; }

    public ResizingTypes ResizingType { get; init; }

    public string SessionName { get; init; }

    string INewImagingItem.SourceFile
    {
        get => SourceFile;
        init => SourceFile = value;
    }
    public string SourceFile { get; set; }

    int INewImagingItem.SourceFileTypeId
    {
        get => SourceFileTypeId;
        init => SourceFileTypeId = value;
    }
    public int SourceFileTypeId { get; set; }

    public ImagingSessionState State { get; init; }

    public int TimeOut { get; init; }

    string INewImagingItem.TimeZoneId
    {
        get => TimeZoneId;
        init => TimeZoneId = value;
    }
    public string TimeZoneId { get; set; }

    public int VerticalResolution { get; init; }
}
