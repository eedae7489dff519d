/*
 * Declares an internal contract that resizes a production queue item into an imaging item, either
 * blocking or as a task taking a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using ImagingData;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingLib
{
  internal interface IResizingProvider
  {
    IImagingItem ResizeImage(ProductionImagingQueueItem sourceItem);

    Task<IImagingItem> ResizeImageAsync(ProductionImagingQueueItem sourceItem, CancellationToken cancellationToken);
  }
}
