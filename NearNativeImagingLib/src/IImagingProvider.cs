/*
 * Declares an internal contract that produces an imaging item from a production queue item, either
 * directly or as a cancellable task.
 */
using System.Threading;
using System.Threading.Tasks;
using ImagingData;
using NearNativeImagingContract.DataObjects;

namespace NearNativeImagingLib
{
  internal interface IImagingProvider
  {
    IImagingItem ProduceImage(ProductionImagingQueueItem sourceItem);

    Task<IImagingItem> ProduceImageAsync(ProductionImagingQueueItem sourceItem, CancellationToken cancelationToken);
  }
}
