/*
 * Converts one queued source file into image files and reports the outcome as an imaging item.
 * Each ProduceImage call first builds a fresh item in the imagedItem field from the queue entry.
 * It then maps the entry's enums and settings into production options and runs the production
 * manager synchronously or asynchronously. Finally it writes state, error text, page count, file
 * paths and end time onto that same field before returning it. Because the item lives in a field,
 * each call replaces the previous one, and the returned object is whatever the field holds when
 * the call ends.
 */
namespace NearNativeImagingLib
{
    #region Using Directives

    using VELMELIA.GenUtils.Extensions;
    using ImagingData;
    using NearNativeImagingContract;
    using NearNativeImagingContract.DataObjects;
    using Production.Imaging;
    using Production.Imaging.Common.Enums;
    using Production.Imaging.Common.Models;
    using Production.Imaging.Common.Results;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    #endregion

    internal sealed class ImagingProvider : IImagingProvider
    {
        /// <summary>
        /// Holds the item of the current call; it is replaced at the start of each call and filled
        /// in after production finishes.
        /// </summary>
        private IImagingItem imagedItem;

        public IImagingItem ProduceImage(ProductionImagingQueueItem sourceItem)
        {
            // If option mapping throws below, for example on an unmapped pixel format, the item
            // created here stays in the field but is never returned.
            this.InitializeImagingItem(sourceItem);
            ProductionOptions productionOptions = this.SetProductionOptions(sourceItem);
            ResultStatus result = new ProductionManager().ExecuteSync(productionOptions);
            // Produced file names are joined with the target path taken from the options built
            // above, not with a value read again from the queue entry.
            this.SetImagedItemResults(result, productionOptions.TargetFileOptions.Path);
            return this.imagedItem;
        }

        public async Task<IImagingItem> ProduceImageAsync(ProductionImagingQueueItem sourceItem, CancellationToken cancelationToken)
        {
            this.InitializeImagingItem(sourceItem);
            ProductionOptions productionOptions = this.SetProductionOptions(sourceItem);
            // If the await throws, the result step below is skipped and the item keeps only the
            // fields set at initialization.
            ResultStatus result = await new ProductionManager().ExecuteAsync(productionOptions, cancelationToken);
            this.SetImagedItemResults(result, productionOptions.TargetFileOptions.Path);
            return this.imagedItem;
        }
         
        /// <summary>
        /// SlidesAndNotes and SlidesAndNotesFullPage are mapped explicitly. Every other value, including unknown
        /// ones, falls back to Slides.
        /// </summary>
        private static PowerPointImagingTypes GetPowerPointImagingType(PowerPointImagingType powerPointImagingType)
        {
            switch (powerPointImagingType)
            {
                case PowerPointImagingType.SlidesAndNotesFullPage:
                    return PowerPointImagingTypes.SlidesAndNotesFullPage;

                case PowerPointImagingType.SlidesAndNotes:
                    return PowerPointImagingTypes.SlidesAndNotes;
                
                default:
                    return PowerPointImagingTypes.Slides;
            }
        }

        /// <summary>
        /// Only MultiPage produces a multi-page file. Every other format, including
        /// unknown values, produces one file per page.
        /// </summary>
        private static TargetFilePagesType GetTargetFilePagesType(ImageOutputFormat outputFormat)
        {
            switch (outputFormat)
            {
                case ImageOutputFormat.MultiPage:
                    return TargetFilePagesType.AllPages;

                case ImageOutputFormat.SinglePage: 
                default:
                    return TargetFilePagesType.SinglePage;
            }
        }

        /// <summary>
        /// Only JPEG changes the target type. Tif, pdf and any unrecognised value both produce
        /// TIFF.
        /// </summary>
        private static TargetFileTypes GetTargetFileType(ImageOutputType outputType)
        {
            switch (outputType)
            {
                case ImageOutputType.JPEG:
                    return TargetFileTypes.Jpeg;
                    
                case ImageOutputType.Tif:
                default:
                    return TargetFileTypes.Tif;
            }
        }

        private void InitializeImagingItem(ProductionImagingQueueItem sourceItem)
        {
            // StartTime is stamped here, before options are mapped and production runs, so the
            // measured span includes option setup.
            this.imagedItem = new ImagingItem
            {
                Id = sourceItem.ImagingItemId,
                ImagingSessionId = sourceItem.ImagingSessionId,
                DocumentIdentifier = sourceItem.DocumentIdentifier,
                ProducedImageFileName = sourceItem.ProducedImageFileName,
                SourceFile = sourceItem.SourceFile,
                SourceFileTypeId = sourceItem.SourceFileTypeId,
                StartTime = DateTime.UtcNow,
                TimeZoneId = sourceItem.TimeZoneId,
                Password = sourceItem.Password
            };
        }

        private void SetImagedItemResults(ResultStatus result, string imageOutputDirectory)
        {
            // Success means Success. A missing encryption password means Blocked rather than
            // Error, so password-protected files can be told apart from files that failed to
            // convert. Every other code means Error.
            this.imagedItem.ItemState = result.Error == ErrorCodes.Success ? ImagingItemState.Success :
                (result.Error == ErrorCodes.MissingEncryptionPassword ? ImagingItemState.Blocked : ImagingItemState.Fail);
            // The exception stack is kept for every non-success code, including the Blocked case
            // for a missing password.
            this.imagedItem.ErrorMessage = result.Error == ErrorCodes.Success ? string.Empty : result.ExceptionStack;

            // A null Production means no pages: TotalPages becomes 0 and FileList an empty
            // sequence rather than null.
            if (result.Production != null)
            {
                this.imagedItem.TotalPages = result.Production.TotalPages;
                // Each returned name is combined with the output directory; for example, directory
                // C:\out and name doc_1.tif give C:\out\doc_1.tif. ToList materialises the list,
                // so the query is not re-run on later reads.
                this.imagedItem.FileList = result.Production.FileList.Select(s => Path.Combine(imageOutputDirectory, s)).ToList();
            }
            else
            {
                this.imagedItem.TotalPages = 0;
                this.imagedItem.FileList = Enumerable.Empty<string>();
            }

            // EndTime is set last, after the result fields, whether production succeeded or not.
            this.imagedItem.EndTime = DateTime.UtcNow;
        }

        private ProductionOptions SetProductionOptions(ProductionImagingQueueItem item)
        {
            TargetFileTypes targetFileType = GetTargetFileType(item.OutputType);
            TargetFilePagesType targetFilePagesType = GetTargetFilePagesType(item.OutputFormat);
            // convertToGrey is true only for BlackAndWhite, and the options receive its negation,
            // so BlackAndWhite passes false and every other colour type passes true.
            bool convertToGrey = item.ColorType == ColorType.BlackAndWhite;
            // An empty password list is turned into null, so the production side sees either null
            // or at least one password.
            IList<string> passwords = item.Passwords.IsNullOrEmpty() ? null : item.Passwords;
            PowerPointImagingTypes powerPointType = GetPowerPointImagingType(item.PowerPointType);
            // The fixed false and null arguments are the same for every item; Resolution and
            // ColorBitDepth are set through the initializer after construction.
            TargetFileOptions targetOptions = new TargetFileOptions(item.OutputLocation, item.ProducedImageFileName,
                targetFileType, targetFilePagesType, !convertToGrey, item.TimeZoneId, passwords, false, null, powerPointType)
            {
                Resolution = new ImageResolution(item.HorizontalResolution, item.VerticalResolution),
                ColorBitDepth = this.ToVintasoftPixelFormatEnum(item.PixelFormat)
            };

            var productionOptions = new ProductionOptions(item.SourceFile, targetOptions);
            return productionOptions;
        }

        /// <summary>
        /// Maps each pixel format one to one onto the production enum by name. Any value not
        /// listed, such as an undefined cast integer, throws NearNativeImagingException, which
        /// stops ProduceImage before production starts.
        /// </summary>
        private ProductionImagingPixelFormat ToVintasoftPixelFormatEnum(PixelFormat nearNativePixelFormatEnum)
        {
            switch (nearNativePixelFormatEnum)
            {
                case PixelFormat.UseSourceSettings:
                    return ProductionImagingPixelFormat.UseSourceSettings;
                case PixelFormat.Indexed1:
                    return ProductionImagingPixelFormat.Indexed1;
                case PixelFormat.BlackWhite:
                    return ProductionImagingPixelFormat.BlackWhite;
                case PixelFormat.Indexed4:
                    return ProductionImagingPixelFormat.Indexed4;
                case PixelFormat.Gray8:
                    return ProductionImagingPixelFormat.Gray8;
                case PixelFormat.Indexed8:
                    return ProductionImagingPixelFormat.Indexed8;
                case PixelFormat.Gray16:
                    return ProductionImagingPixelFormat.Gray16;
                case PixelFormat.Format16bppArgb1555:
                    return ProductionImagingPixelFormat.Format16bppArgb1555;
                case PixelFormat.Bgr555:
                    return ProductionImagingPixelFormat.Bgr555;
                case PixelFormat.Bgr565:
                    return ProductionImagingPixelFormat.Bgr565;
                case PixelFormat.Bgr24:
                    return ProductionImagingPixelFormat.Bgr24;
                case PixelFormat.Bgr32:
                    return ProductionImagingPixelFormat.Bgr32;
                case PixelFormat.Bgra32:
                    return ProductionImagingPixelFormat.Bgra32;
                case PixelFormat.Format32bppPArgb:
                    return ProductionImagingPixelFormat.Format32bppPArgb;
                case PixelFormat.Bgr48:
                    return ProductionImagingPixelFormat.Bgr48;
                case PixelFormat.Bgra64:
                    return ProductionImagingPixelFormat.Bgra64;
                case PixelFormat.Format64bppPArgb:
                    return ProductionImagingPixelFormat.Format64bppPArgb;
                case PixelFormat.Max24:
                    return ProductionImagingPixelFormat.Max24;
                default:
                    throw new NearNativeImagingException("Unknown PixelFormat Value");
            }
        }
    }
}
