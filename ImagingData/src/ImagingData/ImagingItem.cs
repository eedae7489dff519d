/*
 * Describes one imaging item, adding to the new-item data an identity, imaging and resizing states
 * with their start and end times, an error message, a file list and a page count. ToString puts
 * the identifying and state fields on a single line.
 */
using System;
using System.Collections.Generic;
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;

namespace ImagingData;

public sealed class ImagingItem : NewImagingItem, IImagingItem
{
    public override string ToString()
        => $"Id: {this.Id} DocumentIdentifier: {this.DocumentIdentifier} SourceFile: {this.SourceFile} ImagingSessionId: {this.ImagingSessionId} ItemState: {this.ItemState} ResizingItemState: {this.ResizingItemState} ErrorMessage: {this.ErrorMessage}";

    /// <summary>
    /// The init-only Id of IImagingItem forwards to the public Id, so both views read and write the
    /// same value.
    /// </summary>
    int IImagingItem.Id
    {
        get => Id;
        init => Id = value;
    }

    public DateTime? EndTime { get; set; }

    public string? ErrorMessage { get; set; }

    public IEnumerable<string>? FileList { get; set; }

    public int Id { get; init; }

    public ImagingItemState ItemState { get; set; }

    public DateTime? ResizingEndTime { get; set; }

    public ResizingItemState ResizingItemState { get; set; }

    public DateTime? ResizingStartTime { get; set; }

    public DateTime? StartTime { get; set; }

    public int TotalPages { get; set; }
}
