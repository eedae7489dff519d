/*
 * Extends the fields given when an item is queued with the progress fields an imaging run fills
 * in: start and end times for imaging and resizing, both states, an error message, the output file
 * list and the page count.
 */
using System;
using System.Collections.Generic;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingContract.DataObjects
{
    public interface IImagingItem : INewImagingItem
    {
        DateTime? EndTime { get; set; }

        string? ErrorMessage { get; set; }

        IEnumerable<string>? FileList { get; set; }

        /// <summary>
        /// Id is init-only, so it is fixed once the object is built, while the state, timing and
        /// page fields stay settable for later updates.
        /// </summary>
        int Id { get; init; }

        ImagingItemState ItemState { get; set; }

        DateTime? ResizingEndTime { get; set; }

        ResizingItemState ResizingItemState { get; set; }

        DateTime? ResizingStartTime { get; set; }

        DateTime? StartTime { get; set; }

        int TotalPages { get; set; }
    }
}
