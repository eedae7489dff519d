/*
 * Gives access to the session, item, imaging queue and resizing queue repositories through one
 * object.
 */
namespace ImagingRepository
{
    public interface IRepositoryFactory
    {
        IImagingItemRepository ImagingItemRepository { get; }

        IImagingQueueItemRepository ImagingQueueItemRepository { get; }

        IImagingSessionRepository ImagingSessionRepository { get; }

        IResizingQueueItemRepository ResizingQueueItemRepository { get; }
    }
}
