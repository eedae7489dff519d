/*
 * Drives production of output files from a collection of page images. For each page it loads
 * stored annotations and applies redactions, adds a watermark and header/footer annotations, and
 * burns them in. It then adjusts color, resolution and pixel format and hands the page to a
 * ProducerWriter. Subclasses choose the encoder they pass to DoProduce and decide how annotations
 * are burned. Single-page targets are written by background tasks capped at the core count, while
 * other targets are written synchronously. The annotation controllers and the writer live for one
 * DoProduce call and are disposed in its finally block.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Imaging.CustomAnnotations;
using Imaging.CustomAnnotations.Helpers;
using Imaging.CustomAnnotations.RedactionHandlers;

using Production.Imaging.Common.Enums;
using Production.Imaging.Common.EventArguments;
using Production.Imaging.Common.Models;
using Production.Imaging.HeaderFooters;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Annotation;
using Vintasoft.Imaging.Annotation.UI;
using Vintasoft.Imaging.Codecs.Decoders;
using Vintasoft.Imaging.Codecs.Encoders;
using Vintasoft.Imaging.ImageProcessing;

using Production.Imaging.Common.Helpers;

namespace Production.Imaging.Producers
{
	internal abstract class ProducerBase
	{
		private readonly ImageCollection _imageCollection;
		private readonly ProductionOptions _options;
		private AnnotationDataController _annotationController;
		/// <summary>
		/// Upper bound on single-page write tasks running at the same time.
		/// </summary>
		private readonly int _numberOfCores;
		/// <summary>
		/// Loaded once per DoProduce and used by LoadAnnotations for every page; null when no
		/// annotation provider is set.
		/// </summary>
		private IDictionary<Guid, string> _redactionReasons;

		protected abstract void BurnAnnotations(VintasoftImage image, AnnotationDataCollection collection);

		protected TargetFileOptions TargetOptions { get; }
		protected AnnotationViewController AnnotationViewController { get; private set; }

		protected ProducerBase(ProductionOptions options, ImageCollection imageCollection)
		{
			_imageCollection = imageCollection;
			_options = options;

			_numberOfCores = SystemHelpers.GetNumberOfCores();

			TargetOptions = options.TargetFileOptions;

			// The target-resolution rendering settings are applied to the whole source collection
			// in the constructor, before any page is processed.
			RenderingSettings rs = new RenderingSettings(new Resolution((float)TargetOptions.Resolution.Horizontal, (float)TargetOptions.Resolution.Vertical));
			if (!TargetOptions.IsColor)
				rs.OptimizeImageDrawing = false;

			imageCollection.SetRenderingSettings(rs);
		}

		protected void DoProduce(EncoderBase encoder)
		{
			// Recreated on every call because the finally block disposes both controllers.
			_annotationController = new AnnotationDataController(_imageCollection);
			AnnotationViewController = new AnnotationViewController(_annotationController);

			var currentFileNumber = 1;
			ProducerWriter writer = null;
			try
			{
				_redactionReasons = _options.AnnotationDataProvider?.QueryRedactionReasons();

				HeaderFooterHandler headerFooterManager = null;
				if (_options.HeaderFooter != null)
				{
					// Checked before the writer is created, so a missing header font stops
					// production before any output file exists.
					if (_options.HeaderFooter.Font == null)
						throw new Exception("Font for Headers cannot be null");

					headerFooterManager = new HeaderFooterHandler(_options.HeaderFooter.ResizeImage, _options.HeaderFooter.Font);
				}

				var totalPages = _imageCollection.Count;
				TargetOptions.CancelToken = _options.CancelToken;
				writer = new ProducerWriter(TargetOptions, encoder, _options.ProductionResults);
				var uiList = new List<Task>();
				var currentSourcePageNumber = 0;
				foreach (var image in _imageCollection)
				{
					currentSourcePageNumber++;
					using (var annList = _annotationController.GetAnnotations(image))
					{
						// LOAD ANNOTATIONS
						LoadAnnotations(image, annList);

						// ADD WATERMARK
						if (!string.IsNullOrWhiteSpace(_options.WatermarkText))
							annList.Add(new WatermarkAnnotationData(image, _options.WatermarkText, false));

						// ADD HEADERS AND FOOTERS
						_options.HeaderFooter?.IncrementBatesNumber();

						// BURN HEADERS AND FOOTERS
						headerFooterManager?.Create(image, annList, _options.HeaderFooter.Header, _options.HeaderFooter.Footer, _options.HeaderFooter.Left, _options.HeaderFooter.Right);

						// BURN
						if (annList.Count > 0)
							BurnAnnotations(image, annList);

						image.Reload(includeAllPages: true);

						if (!TargetOptions.IsColor && TargetOptions.FileType == TargetFileTypes.Pdf)
						{
							// For non-color PDF output, pages decoded from a PDF use color-blended
							// gray conversion unless the target depth is BlackWhite; every other
							// page uses plain gray conversion.
							if (image.SourceInfo.Decoder is PdfDecoder && TargetOptions.ColorBitDepth != ProductionImagingPixelFormat.BlackWhite)
								image.ConvertToGrayUseColorBlending();
							else
								image.ConvertToGray();
						}

						if (!image.IsVectorImage)
						{
							// Need to recognize image with proper resolution. Set it one more time here just in case
							image.Resolution = new Resolution((float)TargetOptions.Resolution.Horizontal, (float)TargetOptions.Resolution.Vertical);
						}

						// Change pixelformat
						if (TargetOptions.ColorBitDepth != ProductionImagingPixelFormat.UseSourceSettings && (TargetOptions.FileType == TargetFileTypes.Tif || TargetOptions.FileType == TargetFileTypes.Jpeg))
						{
							// Only Tif and Jpeg targets with an explicit depth get here; no
							// conversion runs when the mapping yields Undefined or the page
							// already has that format.
							PixelFormat newPixelFormat = ToVintasoftPixelFormatEnum(TargetOptions.ColorBitDepth, image.PixelFormat);
							if (newPixelFormat != PixelFormat.Undefined && newPixelFormat != image.PixelFormat)
								new ChangePixelFormatCommand(newPixelFormat).ExecuteInPlace(image);
						}
						// The annotation objects are released before the page is written; anything
						// burned above is already part of the page pixels.
						annList.ClearAndDisposeItems();
					}

					if (TargetOptions.PageType == TargetFilePagesType.SinglePage)
					{
						// Single-page file names come from the 1-based source page number, e.g.
						// the third image gives GetFileName(3).
						var fileName = TargetOptions.GetFileName(currentSourcePageNumber);

						var task = writer.WriteSinglePageAsync(image, fileName, currentSourcePageNumber);
						// A task that has already faulted when it is returned has its
						// AggregateException rethrown right away.
						if (task.Exception != null)
							throw task.Exception;
						uiList.Add(task);

						// Throttle: with 4 cores, tasks are queued until 4 are pending. The loop
						// then blocks until one finishes, removes it and reports progress, so at
						// most 4 writes are in flight.
						if (uiList.Count != _numberOfCores)
							continue;

						uiList.RemoveAt(Task.WaitAny(uiList.ToArray()));
						// ReSharper disable once AccessToModifiedClosure
						_options.OnFileProductionProgress?.Invoke(new ProductionEventArgs(currentFileNumber++, totalPages));
					}
					else
					{
						var fileName = TargetOptions.FileName;
						// WriteSync picks all-pages buffering or a synchronous single-page save
						// from the target page type.
						writer.WriteSync(image, fileName, currentSourcePageNumber);

						// ReSharper disable once AccessToModifiedClosure
						_options.OnFileProductionProgress?.Invoke(new ProductionEventArgs(currentFileNumber++, totalPages));
					}
					_options.ProductionResults?.IncrementPageCount();
					// Cancellation is checked once per page, after the page has been handed to the
					// writer.
					_options.CancelToken.ThrowIfCancellationRequested();
				}

				// Drains the remaining tasks, reporting progress and counting a page as each one
				// completes.
				if (uiList.Count > 0)
					do
					{
						uiList.RemoveAt(Task.WaitAny(uiList.ToArray()));
						// ReSharper disable once AccessToModifiedClosure
						_options.OnFileProductionProgress?.Invoke(new ProductionEventArgs(currentFileNumber++, totalPages));
						_options.ProductionResults?.IncrementPageCount();
					} while (uiList.Count > 0);

				// Saves the pages the all-pages writer still buffers; without it the last batch
				// would never reach the file.
				writer.Flush();
			}
			finally
			{
				writer?.Dispose();
				_annotationController?.Dispose();
				AnnotationViewController?.Dispose();
				// The writer closes its stream first, then both annotation controllers are
				// released.
				GC.Collect();
			}
		}

		/// <summary>
		/// Pulls a page's stored annotations from the provider by image Guid and Tag. Each
		/// non-blank string is decoded from Base64 and added at the page's resolution. When the
		/// provider or its result is null, the page gets no loaded annotations and redaction is
		/// skipped.
		/// </summary>
		private void LoadAnnotations(VintasoftImage image, AnnotationDataCollection annList)
		{
			var annotations = _options.AnnotationDataProvider?.Query(image.Guid, image.Tag);
			if (annotations == null)
				return;

			foreach (var annotation in annotations)
			{
				if (string.IsNullOrWhiteSpace(annotation))
					continue;

				using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(annotation)))
				{
					annList.AddFromStream(ms, image.Resolution);
				}
			}

			// Reached only when the provider returned annotations, so pages without stored
			// annotations never need redaction reasons.
			if (_redactionReasons == null)
				throw new Exception("Redaction reasons cannot be null. Use QueryRedactionReasons method to provide reasons");

			// The last two arguments are negations: a non-color target turns on the first flag,
			// and BurnRedactionTransparent false turns on the second.
			var result = new RedactionHandler().Redact(image,
				annList,
				_redactionReasons,
				!_options.TargetFileOptions.IsColor,
				!_options.TargetFileOptions.BurnRedactionTransparent);

			// Only the Exception error stops production; other result errors are ignored
			// here.
			if (result.ErrorType == RedactionHandler.Result.ErrorTypes.Exception)
				throw new Exception(result.Exception.Message);
		}

		/// <summary>
		/// Maps the production depth setting to a PixelFormat. UseSourceSettings maps to Undefined,
		/// which DoProduce treats as "leave the page unchanged".
		/// </summary>
		private PixelFormat ToVintasoftPixelFormatEnum(ProductionImagingPixelFormat productionImagingPixelFormatEnum, PixelFormat sourcePixelFormat)
		{
			// The VintasoftImagingPixelFormat cannot exceed source pixel format.
			switch (productionImagingPixelFormatEnum)
			{
				case ProductionImagingPixelFormat.UseSourceSettings:
					return PixelFormat.Undefined;
				case ProductionImagingPixelFormat.Indexed1:
					return PixelFormat.Indexed1;
				case ProductionImagingPixelFormat.BlackWhite:
					return PixelFormat.BlackWhite;
				case ProductionImagingPixelFormat.Indexed4:
					return PixelFormat.Indexed4;
				case ProductionImagingPixelFormat.Indexed8:
					return PixelFormat.Indexed8;
				case ProductionImagingPixelFormat.Gray8:
					return PixelFormat.Gray8;
				case ProductionImagingPixelFormat.Bgr555:
					return PixelFormat.Bgr555;
				case ProductionImagingPixelFormat.Bgr565:
					return PixelFormat.Bgr565;
				case ProductionImagingPixelFormat.Gray16:
					return PixelFormat.Gray16;
				case ProductionImagingPixelFormat.Bgr24:
					return PixelFormat.Bgr24;
				case ProductionImagingPixelFormat.Bgr32:
					return PixelFormat.Bgr32;
				case ProductionImagingPixelFormat.Bgra32:
					return PixelFormat.Bgra32;
				case ProductionImagingPixelFormat.Bgr48:
					return PixelFormat.Bgr48;
				case ProductionImagingPixelFormat.Bgra64:
					return PixelFormat.Bgra64;
				case ProductionImagingPixelFormat.Max24:
					// Max24 takes the smaller underlying integer value of the source format and
					// Bgr24, so the result follows the numeric order of the PixelFormat members.
					return (PixelFormat)(Math.Min((int)sourcePixelFormat, (int)PixelFormat.Bgr24));
				default:
					// Any value not listed above stops production with an exception.
					throw new Exception("Unknown PixelFormat Value");
			}
		}
	}
}
