/*
 * Resizes every image file produced for one queued item and gathers the outcome into a single
 * imaging item. Each call creates a fresh item in the resizedItem field and builds or reuses
 * resizing options held in fields. It then creates a resizing manager from those options and
 * resizes the files one by one, updating the same item after each file. The loop stops at the
 * first oversize or undersize critical error. Otherwise the item ends with the last file's state
 * and message and the sum of resized pages.
 */
namespace NearNativeImagingLib
{
    #region Using Directives

    using VELMELIA.Logging;
    using ImagingData;
    using NearNativeImagingContract;
    using NearNativeImagingContract.DataObjects;
    using ResizingEngine;
    using ResizingEngine.DataObjects;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    #endregion

    internal sealed class ResizingProvider : IResizingProvider
    {
        /// <summary>
        /// options and optionsType outlive a single call, so a later item with the same resizing
        /// type and oversize dimensions reuses the previous options.
        /// </summary>
        private ResizingOptions options;
        private ResizingTypes optionsType;
        private IImagingItem resizedItem;

        public IImagingItem ResizeImage(ProductionImagingQueueItem sourceItem)
        {
            this.InitializeResizingItem(sourceItem);
            
            this.SetResizingOptions(sourceItem);
            var resizingManager = new ResizingManager(options);

            // With no file paths the loop never runs, and the item keeps only the fields set at
            // initialization, with no resizing state or end time assigned.
            foreach (string imageFile in sourceItem.ImageFilePaths)
            {
                ResultStatus result = resizingManager.ResizeImageSync(imageFile);
                this.SetResizedItemResults(result, sourceItem.ResizingType);
                // A critical error returns at once: files after it are not resized and this file's
                // result is not logged. Other states, including ResizeJpegError, let the loop go
                // on and are overwritten by the next file.
                if (resizedItem.ResizingItemState == ResizingItemState.ResizeOversizeCriticalError ||
                    resizedItem.ResizingItemState == ResizingItemState.ResizeUndersizeCriticalError)
                {
                    return this.resizedItem;
                }
                Log.Info(result.ToString());
            }

            return this.resizedItem;
        }

        public async Task<IImagingItem> ResizeImageAsync(ProductionImagingQueueItem sourceItem, CancellationToken cancellationToken)
        {
            this.InitializeResizingItem(sourceItem);

            this.SetResizingOptions(sourceItem);
            var resizingManager = new ResizingManager(options);

            foreach (string imageFile in sourceItem.ImageFilePaths)
            {
                // If the await throws, the exception leaves the loop and the partly filled item is
                // not returned.
                ResultStatus result = await resizingManager.ResizeImageAsync(imageFile, cancellationToken);
                this.SetResizedItemResults(result, sourceItem.ResizingType);
                if (resizedItem.ResizingItemState == ResizingItemState.ResizeOversizeCriticalError ||
                    resizedItem.ResizingItemState == ResizingItemState.ResizeUndersizeCriticalError)
                {
                    return this.resizedItem;
                }
                Log.Info(result.ToString());
            }

            return this.resizedItem;
        }


        private void InitializeResizingItem(ProductionImagingQueueItem sourceItem)
        {
            // TotalPages is not set here, so the page counts added per file start from the new
            // item's default value.
            this.resizedItem = new ImagingItem
            {
                Id = sourceItem.ImagingItemId,
                ImagingSessionId = sourceItem.ImagingSessionId,
                DocumentIdentifier = sourceItem.DocumentIdentifier,
                SourceFile = sourceItem.SourceFile,
                ResizingStartTime = DateTime.UtcNow,
            };
        }

        private void SetResizedItemResults(ResultStatus result, ResizingTypes type)
        {
            // SomePagesResized is treated the same as AllPagesResized: the item is marked complete with
            // the state for its resizing type and no error message; ResizeNotRequired is marked so. A resizing type not listed here
            // throws. Any code other than the ones named ends up as an undersize critical error.
            resizedItem.ResizingItemState =
                result.Error == ResizingErrorCodes.ResizeJpegError ? ResizingItemState.ResizeJpegError :
                result.Error == ResizingErrorCodes.ResizeNotRequired ? ResizingItemState.ResizeNotRequired :
                result.Error == ResizingErrorCodes.AllPagesResized || result.Error == ResizingErrorCodes.SomePagesResized ?
                    type == ResizingTypes.EightFiveByEleven ? ResizingItemState.DownsizedEightFiveByEleven :
                    type == ResizingTypes.ElevenBySeventeen ? ResizingItemState.DownsizedElevenBySeventeen :
                    type == ResizingTypes.KeepImageSize ? ResizingItemState.UpsizedKeepImageSize :
                    type == ResizingTypes.FitToPage ? ResizingItemState.UpsizedFitToPage :
                    type == ResizingTypes.EightFiveByElevenAndKeepImageSize ? ResizingItemState.BothEightFiveByElevenAndKeepImageSize :
                    type == ResizingTypes.ElevenBySeventeenAndKeepImageSize ? ResizingItemState.BothElevenBySeventeenAndKeepImageSize :
                    type == ResizingTypes.EightFiveByElevenAndFitToPage ? ResizingItemState.BothEightFiveByElevenAndFitToPage :
                    type == ResizingTypes.ElevenBySeventeenAndFitToPage ? ResizingItemState.BothElevenBySeventeenAndFitToPage :
                    throw new ArgumentOutOfRangeException(nameof(type)) :
                result.Error == ResizingErrorCodes.Exception ? ResizingItemState.ResizeOversizeCriticalError :
                ResizingItemState.ResizeUndersizeCriticalError;
            // The message is empty for the two resized codes, ResizeJpegError and
            // ResizeNotRequired; every other code, the two critical errors included, stores the
            // exception stack.
            resizedItem.ErrorMessage = result.Error == ResizingErrorCodes.AllPagesResized || result.Error == ResizingErrorCodes.SomePagesResized ||
                                       result.Error == ResizingErrorCodes.ResizeJpegError || result.Error == ResizingErrorCodes.ResizeNotRequired ? string.Empty : result.ExceptionStack;
            // Pages add up across files for one item; for example, two files returning 3 and 5
            // resized pages raise TotalPages by 8.
            resizedItem.TotalPages += result.ResizedPageCount;
            // ResizingEndTime is overwritten per file, so it ends as the time the last handled
            // file finished.
            resizedItem.ResizingEndTime = DateTime.UtcNow;
        }

        private void SetResizingOptions(ProductionImagingQueueItem item)
        {
            // The resizing type is passed to ResizingOptions as its integer value. A new instance
            // is built on every call, even when the stored one is then kept.
            var resizingOptions = new ResizingOptions((int)item.ResizingType);
            // The existing options are reused when the resizing type and the oversize target
            // dimensions match, which skips the log lines below.
            if (options != null && optionsType == item.ResizingType &&
                                   options.NewOversizeWidth.Equals(resizingOptions.NewOversizeWidth) &&
                                   options.NewOversizeHeight.Equals(resizingOptions.NewOversizeHeight))
            {
                return;
            }
            
            if (resizingOptions.IsProcessingOversized)
            {
                Log.Info($"Oversize images will be resized down to new maximum dimensions: {resizingOptions.NewOversizeWidth:N1} inches by {resizingOptions.NewOversizeHeight:N1} inches.");
                Log.Info($"Resolution of the resized oversize images will be {resizingOptions.TiffResolution} DPI.");
            }

            if (resizingOptions.IsProcessingUndersized)
            {
                Log.Info(resizingOptions.IsKeepImageSize
                    ? "Undersize images will be replaced with an 8.5 inch by 11 inch page, with the original image centered on the page."
                    : "Undersize images will be resized to fit an 8.5 inch by 11 inch page.");
            }

            // The stored options are replaced only after logging. optionsType is saved with them
            // so the next call can compare against it.
            options = resizingOptions;
            optionsType = item.ResizingType;
        }
    }
}
