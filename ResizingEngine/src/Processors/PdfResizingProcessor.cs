/*
 * Resizes the pages of one PDF and saves the result back to its own path. Each page is measured in
 * inches into the base class's Dimensions. The file is skipped when every page falls on the side
 * the options do not process. If the first page holds vector graphics, every page is rendered to a
 * TIFF image on a page of its own, the pages are joined into one in-memory PDF, and that PDF runs
 * through the same routine again with the flattened flag set, reusing the dimensions measured from
 * the source. Otherwise each page is scaled to fit its target, redrawn as an image centered on a
 * letter page, or left alone, and the status reports which.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Aspose.Pdf.Devices;
using VELMELIA.Logging;
using ResizingEngine.DataObjects;
using System;
using System.Linq;
using Aspose.Pdf;
using Aspose.Pdf.Facades;
using Rectangle = Aspose.Pdf.Rectangle;

namespace ResizingEngine.Processors;

internal sealed class PdfResizingProcessor : ImageResizingProcessor, IPdfResizingProcessor
{
   /// <summary>
   /// Letter height and width in points: 11 and 8.5 inches at 72 points per inch.
   /// </summary>
   private const double UpsizePageHeight = 792.0;
   private const double UpsizePageWidth = 612.0;

   /// <summary>
   /// Runs once per process, before the first instance is created, so the license is set before any
   /// document is opened here.
   /// </summary>
   static PdfResizingProcessor()
   {
      var license = new Aspose.Pdf.License();
      license.SetLicense("Aspose.Total.NET.lic");
   }

   public override ResultStatus ProcessFile(ResizingOptions options)
   {
      // Dimensions is cleared first because the factory hands out one shared instance, and the
      // list would otherwise carry pages over from the previous file.
      ResetDimensions();
      using var doc = new Document(options.FilePath, true);
      return ProcessPdfDocument(doc, options, false);
   }

   /// <summary>
   /// PdfFileEditor writes the two inputs, first then second, as one PDF into outputStream; the
   /// callers rewind both inputs beforehand.
   /// </summary>
   private static void ConcatenatePdfStreams(Stream firstStream, Stream secondStream, Stream outputStream)
   {
      new PdfFileEditor().Concatenate(firstStream, secondStream, outputStream);
      firstStream.Flush();
      secondStream.Flush();
   }

   /// <summary>
   /// Writes a standalone one-page PDF for the given page into outStream; landscape is judged from
   /// the page rectangle, not from the stored Dimension.
   /// </summary>
   private static void CreateFlattenedPdfFromPage(Stream outStream, ResizingOptions options, Page page,
                                                  bool isOversize)
   {
      Log.Debug($"Flattening Page #{page!.Number}.");
      var pageRect = page.GetPageRect(true);
      bool isLandscape = pageRect!.Width > pageRect.Height;

      using var outPdf = new Document();
      using var tiffStream = new MemoryStream();
      outPdf.Pages.Add();
      // Pages kept at image size and not oversize are centered on a letter page at 300 dpi; every
      // other page becomes an uncompressed 150 dpi TIFF image filling a page of the source's size
      // with no margins.
      if (options.IsKeepImageSize && !isOversize)
      {
         CreateNewPageWithOriginalImage(page, outPdf.Pages[1], pageRect, isLandscape);
      }
      else
      {
         var resolution = new Resolution(150);
         var tiffSettings = new TiffSettings
         {
            Compression = CompressionType.None,
            Depth = ColorDepth.Default,
            Shape = isLandscape ? ShapeType.Landscape : ShapeType.Portrait
         };
         var tiffDevice = new TiffDevice(resolution, tiffSettings);
         tiffDevice.Process(page, tiffStream);
         var tiffImage = new Aspose.Pdf.Image { ImageStream = tiffStream };

         outPdf.Pages[1].PageInfo.IsLandscape = isLandscape;
         outPdf.Pages[1].PageInfo.Width = pageRect.Width;
         outPdf.Pages[1].PageInfo.Height = pageRect.Height;
         outPdf.Pages[1].PageInfo.Margin = new MarginInfo(0, 0, 0, 0);
         outPdf.Pages[1].Paragraphs.Add(tiffImage);
      }

      outPdf.Save(outStream);
   }

   /// <summary>
   /// The new page is letter size: landscape, 792 by 612 points, when the source is wider than 8.5
   /// and narrower than 11 inches, else portrait, 612 by 792. The source is rendered to a 300 dpi
   /// LZW TIFF that keeps its original size and is centered. Example: a 5 by 7 inch page, 360 by
   /// 504 points, lands on the portrait page at 126, 144 to 486, 648.
   /// </summary>
   private static void CreateNewPageWithOriginalImage(Page originalPage, Page newPage, Rectangle rect,
                                                      bool isLandscape)
   {
      double pdfInches = rect.Width.ToPdfInches();
      bool isSquare = pdfInches is > 8.5 and < 11;
      string pageSizeDescription = isSquare ? "11\" x 8.5\"" : "8.5\" x 11\"";
      Log.Debug($"Creating PDF page as an {pageSizeDescription} page with original image.");

      double height = isSquare ? UpsizePageHeight : UpsizePageWidth;
      double width = isSquare ? UpsizePageWidth : UpsizePageHeight;

      // The variable named height is passed as the upper-right x and width as the upper-right y,
      // so height here is the page's horizontal extent.
      var newPageRect = new Rectangle(0, 0, height, width, true);

      newPage.Rect = newPageRect;

      double oldTop = (width - rect.Height) / 2.0;
      double oldLeft = (height - rect.Width) / 2.0;
      var newRect = new Rectangle(oldLeft, oldTop, oldLeft + rect.Width, oldTop + rect.Height, true);
      var resolution = new Resolution(300);
      var tiffSettings = new TiffSettings
      {
         Compression = CompressionType.LZW,
         Depth = ColorDepth.Default,
         Shape = isLandscape ? ShapeType.Landscape : ShapeType.Portrait,
         SkipBlankPages = false
      };

      using var tiffStream = new MemoryStream();
      var tiffDevice = new TiffDevice(resolution, tiffSettings);
      tiffDevice.Process(originalPage, tiffStream);

      newPage.AddImage(tiffStream, newRect, null, true);
   }

   /// <summary>
   /// Builds the flattened file one page at a time: outStream holds the pages so far, inStream the
   /// next rendered page, and tempStream receives their concatenation. Before each later page, the
   /// previous result moves from tempStream back into outStream and tempStream is emptied. For
   /// three pages, p1 and p2 go into tempStream; that pair is then copied into outStream and joined
   /// with p3, so tempStream ends up holding all three.
   /// </summary>
   private ResultStatus FlattenGraphicPdf(PageCollection pages, ResizingOptions options)
   {
      Log.Debug($"Flattening pages in PDF: '{options.FilePath}'.");
      using var outStream = new MemoryStream();

      // Pages are 1-based and Dimensions is 0-based, hence pages[1] with Dimensions[0] here and
      // Dimensions[i - 1] below.
      CreateFlattenedPdfFromPage(outStream, options, pages![1], Dimensions[0].IsOversize);
      outStream.Position = 0;

      // A one-page file needs no concatenation and is processed straight from outStream.
      if (pages.Count == 1)
      {
         return ProcessPdfStream(outStream, options);
      }

      using var inStream = new MemoryStream();
      using var tempStream = new MemoryStream();

      for (int i = 2; i <= pages.Count; i++)
      {
         if (i > 2)
         {
            tempStream.Position = 0;
            outStream.SetLength(0);
            tempStream.CopyTo(outStream);
            outStream.Position = 0;
            tempStream.SetLength(0);
         }

         inStream.SetLength(0);
         CreateFlattenedPdfFromPage(inStream, options, pages[i], Dimensions[i - 1].IsOversize);
         inStream.Position = 0;
         ConcatenatePdfStreams(outStream, inStream, tempStream);
      }

      tempStream.Position = 0;
      return ProcessPdfStream(tempStream, options);
   }

   private ResultStatus ProcessPdfDocument(Document doc, ResizingOptions options, bool docWasFlattened)
   {
      double oversizeWidth = options.NewOversizeWidth;
      double oversizeHeight = options.NewOversizeHeight;
      // The oversize target is stored on every call, including the second pass over a flattened
      // document.
      SetNewSize(oversizeWidth, oversizeHeight);

      var pages = doc.Pages;
      LogPageCount(pages?.Count ?? 0);

      // A null or empty page collection is reported as not requiring a resize, before the try
      // block.
      if (pages == null || pages.Count == 0)
      {
         Log.Warning("Document has no pages to process");
         return new ResultStatus(ResizingErrorCodes.ResizeNotRequired, "Document has no pages to process");
      }

      var resultStatus = new ResultStatus(ResizingErrorCodes.AllPagesResized, "All pages were resized");
      try
      {
         // On the flattened pass the pages are not measured again; Dimensions still holds the
         // source pages in order.
         if (!docWasFlattened)
         {
            foreach (var page in pages)
            {
               var rect = page.GetPageRect(true);
               double height = rect?.Height.ToPdfInches() ?? 0;
               double width = rect?.Width.ToPdfInches() ?? 0;
               // The third Dimension argument depends only on the options, so it is the same for
               // every page of the file.
               Dimensions.Add(new Dimension(width, height,
                                            (options.IsProcessingOversized && options.IsEightFiveByEleven) ||
                                            (options.IsProcessingUndersized && !options.IsProcessingBoth)));
            }
         }

         int pageIndex = 0;
         ResizedPageCount = 0;

         // This early exit applies only on the first pass, and only when just one of oversize or
         // undersize processing is chosen. For example, processing oversized files whose pages are
         // all undersize logs each original size and returns ResizeNotRequired without saving.
         if (!docWasFlattened && !options.IsProcessingBoth &&
             ((AllPagesUndersize && options.IsProcessingOversized) ||
              (AllPagesOversize && options.IsProcessingUndersized)))
         {
            foreach (var dimension in Dimensions)
            {
               LogOriginalPageSize(++pageIndex, dimension);
            }

            Log.Debug("    No pages need to be resized.");
            resultStatus.SetStatus(ResizingErrorCodes.ResizeNotRequired, "No pages need to be resized");
            return resultStatus;
         }

         // Only the first page is tested; a hit sends the whole document through flattening, and
         // the status of the recursive pass is returned.
         if (pages.First().HasVectorGraphics())
         {
            return FlattenGraphicPdf(pages, options);
         }

         foreach (var page in pages)
         {
            // On the flattened pass with keep-image-size and no oversize processing, every page is
            // counted as resized without inspection, since flattening already placed it.
            if (docWasFlattened && options.IsKeepImageSize && !options.IsProcessingOversized)
            {
               ResizedPageCount++;
               continue;
            }

            // Dimensions is read with pageIndex before the increment, so the list gets the 0-based
            // index and the log gets the 1-based page number.
            var dimension = Dimensions[pageIndex];
            var rect = page.GetPageRect(true);
            LogOriginalPageSize(++pageIndex, dimension);
            if ((options.IsProcessingOversized && dimension.IsOversize) ||
                (options.IsFitToPage && dimension.IsUndersize))
            {
               ResizeOversizePageOrUndersizeFitToPage(page, rect!, dimension);
            }
            else if (options.IsKeepImageSize && dimension.IsUndersize)
            {
               if (docWasFlattened)
               {
                  Log.Debug("        Page was resized during flattening.");
                  ResizedPageCount++;
                  continue;
               }

               // pageIndex is now the current page's 1-based number, so the new page goes in front
               // of it; the original, pushed to pageIndex + 1, is then deleted.
               var newPage = doc.Pages.Insert(pageIndex);
               CreateNewPageWithOriginalImage(page, newPage, rect!, dimension.IsLandscape);
               doc.Pages.Delete(pageIndex + 1);
            }
            else
            {
               Log.Debug("        Page does not need to be resized.");
               // A single skipped page downgrades the status to SomePagesResized, while later
               // pages still count toward ResizedPageCount.
               resultStatus.SetStatus(ResizingErrorCodes.SomePagesResized, "Some but not all pages were resized");
               continue;
            }

            ResizedPageCount++;
         }

         resultStatus.SetPageCount(ResizedPageCount);
         // When no page changed, the file is not saved.
         if (ResizedPageCount == 0)
         {
            Log.Debug("    No pages needed to be resized.");
            resultStatus.SetStatus(ResizingErrorCodes.ResizeNotRequired, "No pages needed to be resized");
            return resultStatus;
         }

         // The result overwrites the source path, including after flattening, where doc was loaded
         // from a memory stream.
         doc.Save(options.FilePath);
      }
      catch (Exception ex)
      {
         // Failures after the page check are logged and attached to the status instead of being
         // thrown.
         Log.Error($"Exception thrown during resizing: {ex.ToLogMessage()}");
         resultStatus.SetException(ex);
      }

      return resultStatus;
   }

   private ResultStatus ProcessPdfStream(Stream? stream, ResizingOptions options)
   {
      using var doc = new Document(stream, true);
      return ProcessPdfDocument(doc, options, true);
   }

   /// <summary>
   /// Scales by the larger of the two source-to-target ratios, so both sides fit within the target.
   /// Example: a 4 by 6 inch portrait page not flagged oversize aims at 8.5 by 11. The ratios are 6
   /// / 11 = 0.545 and 4 / 8.5 = 0.471, so zoom is 0.545 and the page becomes about 7.33 by 11
   /// inches.
   /// </summary>
   private void ResizeOversizePageOrUndersizeFitToPage(Page page, Rectangle rect, Dimension dimension)
   {
      double width = GetNewWidth(dimension.IsLandscape, dimension.IsOversize);
      double height = GetNewHeight(dimension.IsLandscape, dimension.IsOversize);

      double heightZoom = dimension.Height / height;
      double widthZoom = dimension.Width / width;
      double zoom = heightZoom > widthZoom ? heightZoom : widthZoom;

      float newPageHeight = (float)(rect!.Height / zoom);
      var pageSize = new PageSize((float)(rect.Width / zoom), newPageHeight)
      {
         IsLandscape = dimension.IsLandscape
      };
      page!.Resize(pageSize);

      // The rectangle is read again after resizing, so the logged size is the one the page now
      // has.
      rect = page.GetPageRect(true);
      LogNewPageSize(rect?.Width.ToPdfInches() ?? 0, rect?.Height.ToPdfInches() ?? 0);
   }
}
