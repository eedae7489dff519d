/*
 * Declares the item store for imaging sessions: adding new items, checking a session for pending
 * imaging or resizing work, counting its items per imaging or resizing state, finding image paths
 * for a document and saving imaging and resizing results.
 */
using NearNativeImagingContract;
using NearNativeImagingContract.DataObjects;
using System.Collections.Generic;

namespace ImagingRepository
{
    public interface IImagingItemRepository
    {
        int AddImagingItems(ICollection<INewImagingItem> imagingItems);

        bool AnyPendingImagingItems(int sessionId);

        bool AnyPendingResizingItems(int sessionId);

        ICollection<string> GetImagePaths(System.Guid documentIdentifier);

        IDictionary<ImagingItemState, int> GetItemCountByImagingState(int sessionId);

        IDictionary<ResizingItemState, int> GetItemCountByResizingState(int sessionId);

        void UpdateImagingResults(ICollection<IImagingItem> items);

        void UpdateResizingResults(ICollection<IImagingItem> items);
    }
}
