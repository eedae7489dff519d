/*
 * Resizes the pages of a TIFF file in place with Aspose.Imaging: oversized pages are scaled to a
 * target page size, and undersized pages are either scaled to fit or centred unscaled on a blank
 * letter page. ProcessFile measures every frame in inches, decides early whether any work is
 * needed, picks the output resolution, then builds new frames and saves them over the original
 * path. The resolution fields are shared with the per-page resize helper, so they must be set
 * before the frame loop runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Imaging;
using Aspose.Imaging.FileFormats.Png;
using Aspose.Imaging.FileFormats.Tiff;
using Aspose.Imaging.FileFormats.Tiff.Enums;
using Aspose.Imaging.ImageOptions;
using VELMELIA.Logging;
using ResizingEngine.DataObjects;

namespace ResizingEngine.Processors;

internal class TiffResizingProcessor : ImageResizingProcessor, ITiffResizingProcessor
{
    private const double UpsizePageHeight = 11.0;
    private const double UpsizePageWidth = 8.5;

    static TiffResizingProcessor() => new License().SetLicense("Aspose.Total.NET.lic");

    private int newHorizontalResolution;
    private int newVerticalResolution;
    private readonly int targetResolution;

    public TiffResizingProcessor(int newResolution)
    {
        newHorizontalResolution = newVerticalResolution = newResolution;
        targetResolution = newResolution;
    }

    public override ResultStatus ProcessFile(ResizingOptions options)
    {
        double newOversizeWidth = options.NewOversizeWidth;
        double newOversizeHeight = options.NewOversizeHeight;
        SetNewSize(newOversizeWidth, newOversizeHeight);
        // Reset on every call because an earlier call may have replaced these fields with a source
        // file's own resolution.
        newHorizontalResolution = newVerticalResolution = targetResolution;

        ResetDimensions();

        using TiffImage tiffImage = (TiffImage)Aspose.Imaging.Image.Load(options.FilePath);

        IList<TiffFrame> tiffFrames = tiffImage.Frames;
        // Resolution is read once from the image and applied to every frame, so all pages are
        // measured in inches at the same dots per inch.
        int horizontalResolution = (int)tiffImage.HorizontalResolution, verticalResolution = (int)tiffImage.VerticalResolution;

        ResultStatus status = new(ResizingErrorCodes.AllPagesResized, "All pages were resized");
        List<TiffFrame> frames = new();

        try
        {
            foreach (TiffFrame frame in tiffFrames)
            {
                double heightInInches = frame.Height.ToTiffInches(verticalResolution);
                double widthInInches = frame.Width.ToTiffInches(horizontalResolution);

                // The letter limits apply only for the 8.5×11 types; every other type,
                // undersize-only ones included, judges pages against 11×17.
                Dimensions.Add(new(widthInInches, heightInInches, options.IsProcessingOversized && options.IsEightFiveByEleven));
            }

            LogPageCount(tiffFrames.Count);

            int i = 0;
            ResizedPageCount = 0;

            // A single page within both limits returns at once without saving; multi-page files go
            // on to the checks below.
            if ((tiffFrames.Count == 1) && Dimensions[0].DownsizeNotRequired && Dimensions[0].UpsizeNotRequired)
            {
                LogOriginalPageSize(++i, Dimensions[0]);
                Log.Debug("    File does not need to be resized.");
                status.SetStatus(ResizingErrorCodes.ResizeNotRequired, "File does not need to be resized");
                return status;
            }

            if (options.IsProcessingBoth == false)
            {
                // When only one direction is requested and every page lies on the other side of
                // the limits, no page can change, so the file is left untouched.
                if ((AllPagesUndersize && options.IsProcessingOversized) || (AllPagesOversize && options.IsProcessingUndersized))
                {
                    foreach (Dimension pageDimension in Dimensions)
                    {
                        LogOriginalPageSize(++i, pageDimension);
                    }

                    Log.Debug("    No pages need to be resized.");
                    status.SetStatus(ResizingErrorCodes.ResizeNotRequired, "No pages need to be resized");
                    return status;
                }
            }

            // Undersized processing keeps the scanned resolution when oversize processing is off
            // or any page is undersized; otherwise the image switches to the target resolution.
            // Either way the chosen values sit in the fields the resize helper multiplies by
            // inches.
            if (options.IsProcessingUndersized && (options.IsProcessingOversized == false || Dimensions.Any(d => d.IsUndersize)))
            {
                // All files that need upsizing are being preserved at their original resolution

                // For these types of files, the only resolution that we measure is what comes
                // off the scanner/file. We cannot determine the actual original document properties,
                // so those known actual properties are what we use for creating new pages

                newHorizontalResolution = horizontalResolution;
                newVerticalResolution = verticalResolution;
            }
            else
            {
                tiffImage.SetResolution(newHorizontalResolution, newVerticalResolution);
            }

            foreach (TiffFrame frame in tiffImage.Frames)
            {
                Dimension dimension = Dimensions[i];

                LogOriginalPageSize(i + 1, dimension); 
                
                bool pageResized = false;

                // Pages that are not undersized go through the scaling helper when oversize
                // processing or fit-to-page is on; undersized pages take it only for fit-to-page.
                if ((options.IsProcessingOversized || options.IsFitToPage)
                    && (!dimension.IsUndersize || (options.IsProcessingUndersized && options.IsFitToPage)))
                {
                    pageResized = ResizeOversizePageOrUndersizeFitToPage(frame, dimension);

                    if (!pageResized)
                    {
                        Log.Debug("        Page dimensions were not changed, but page resolution was modified.");
                        // Only SomePagesResized is set inside this loop, so once any page is left
                        // unchanged that code stands even if later pages are resized.
                        status.SetStatus(ResizingErrorCodes.SomePagesResized, "Some but not all pages were resized");
                    }

                    // Frames are copied so they outlive the source image, which is disposed before
                    // saving.
                    frames.Add(TiffFrame.CopyFrame(frame));
                }
                else if (options.IsKeepImageSize && dimension.IsUndersize)
                {
                    // The page width in inches chooses a portrait or landscape letter canvas, and
                    // the source resolution is kept so the image keeps its physical size.
                    frames.Add(CreateTiffFrameWithMargins(frame, dimension.Width, horizontalResolution, verticalResolution));

                    pageResized = true;
                }
                else
                {
                    Log.Debug("        Page does not need to be resized.");
                    status.SetStatus(ResizingErrorCodes.SomePagesResized, "Some but not all pages were resized");
                    frames.Add(TiffFrame.CopyFrame(frame));
                }

                if (pageResized)
                {
                    ResizedPageCount++;
                }

                i++;
            }

            status.SetPageCount(ResizedPageCount);

            // With nothing resized the file is not rewritten, and the code becomes
            // ResizeNotRequired, replacing any SomePagesResized.
            if (ResizedPageCount == 0)
            {
                Log.Debug("    No pages needed to be resized.");
                status.SetStatus(ResizingErrorCodes.ResizeNotRequired, "No pages needed to be resized");
                return status;
            }

            // The source image is released before saving because the new image overwrites the same
            // file it was loaded from.
            tiffImage.Dispose();

            using TiffImage dummyImage = new(frames.ToArray());

            dummyImage.Save(options.FilePath);

            return status;
        }
        catch (Exception e)
        {
            Log.Error($"Exception thrown during resizing: {e.ToLogMessage()}");
            status.SetException(e);
            return status;
        }
    }

    private static TiffFrame CreateTiffFrameWithMargins(RasterImage originalImage, double widthInInches, int horizontalResolution, int verticalResolution)
    {
        // A width strictly between 8.5 and 11 inches selects an 11×8.5 landscape canvas; any other
        // width gets an 8.5×11 portrait one.
        bool elevenBySeventeen = (widthInInches > UpsizePageWidth) && (widthInInches < UpsizePageHeight);
        string pageFormat = elevenBySeventeen ? "11\" x 8.5\"" : "8.5\" x 11\"";
        Log.Debug($"Creating TIFF frame as an {pageFormat} page with original image.");

        // Canvas size in pixels is inches times source dpi; at 300 dpi a portrait page is
        // 2550×3300 and a landscape one 3300×2550.
        int horiz = (int)(horizontalResolution * (elevenBySeventeen ? UpsizePageHeight : UpsizePageWidth));
        int vert = (int)(verticalResolution * (elevenBySeventeen ? UpsizePageWidth : UpsizePageHeight));
        PngImage originalPng = new(originalImage);

        int w = originalPng.Width;
        int h = originalPng.Height;

        // These offsets centre the unscaled image; a 2000×3000 image on a 2550×3300 canvas is
        // drawn at (275, 150).
        int x = (horiz - w) / 2;
        int y = (vert - h) / 2;

        //Create new Png image
        PngImage pngImage = new(horiz, vert);
        pngImage.SetResolution(horizontalResolution, verticalResolution);

        //Create and initialize Graphics for drawing.
        Graphics graphics = new(pngImage);

        //Fill Graphics object with the SolidBrush object using white color
        graphics.FillRectangle(new Aspose.Imaging.Brushes.SolidBrush(Color.White), 0, 0, horiz, vert);

        //Draw an image at a specified location
        graphics.DrawImageUnscaled(originalPng, x, y);

        //Set TiffOptions; datatype, compression, and photometric property values
        TiffOptions options = new(TiffExpectedFormat.Default)
        {
            Compression = TiffCompressions.Lzw,
            BitsPerSample = new ushort[] { 8, 8, 8 },
            Photometric = TiffPhotometrics.Rgb
        };

        return new(pngImage, options);
    }

    private bool ResizeOversizePageOrUndersizeFitToPage(Image frame, Dimension dimension)
    {
        double originalHeight, originalWidth, newHeight, newWidth;

        // A page within the limits keeps its own size as the target, so it is only resampled to
        // that size at the current resolution and reported as not resized.
        if (dimension.IsOversize || dimension.IsUndersize)
        {
            originalHeight = dimension.Height;
            originalWidth = dimension.Width;
            newHeight = GetNewHeight(dimension.IsLandscape, dimension.IsOversize);
            newWidth = GetNewWidth(dimension.IsLandscape, dimension.IsOversize);
        }
        else
        {
            originalHeight = newHeight = dimension.Height;
            originalWidth = newWidth = dimension.Width;
        }

        double origAspectRatio = originalHeight / originalWidth;
        double newAspectRatio = newHeight / newWidth;

        // If the original is taller for its width than the target, height is the binding side; an
        // 11×17 page (ratio 1.55) into an 8.5×11 target (ratio 1.29) scales height to 11 inches,
        // 8800 pixels at 800 dpi.
        bool keepWidth = (origAspectRatio > newAspectRatio);

        int desired = (int)(keepWidth ? (newHeight * newVerticalResolution) : (newWidth * newHorizontalResolution));

        if (keepWidth)
        {
            frame.ResizeHeightProportionally(desired);
        }
        else
        {
            frame.ResizeWidthProportionally(desired);
        }

        int horizontalResolution = newHorizontalResolution;
        int verticalResolution = newVerticalResolution;

        LogNewPageSize(frame.Width.ToTiffInches(horizontalResolution), frame.Height.ToTiffInches(verticalResolution));

        return dimension.IsOversize || dimension.IsUndersize;
    }
}
