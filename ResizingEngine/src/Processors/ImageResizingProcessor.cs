/*
 * Shared base for the format processors. A subclass clears Dimensions, adds one entry per page in
 * page order, stores the oversize target with SetNewSize, and then asks GetNewWidth and
 * GetNewHeight for each page's target in inches. Pages not flagged oversize always aim at letter
 * size, 8.5 by 11 inches, or 11 by 8.5 when landscape. Oversize pages aim at the stored size, with
 * width and height swapped for landscape. Dimensions outlives each call, so a reused instance must
 * reset it before the next file.
 */
using System.Collections.Generic;
using System.Linq;
using VELMELIA.Logging;
using ResizingEngine.DataObjects;

namespace ResizingEngine.Processors;

internal abstract class ImageResizingProcessor : IImageResizingProcessor
{
   protected readonly IList<Dimension> Dimensions = new List<Dimension>();
   private double newHeight;
   private double newWidth;

   /// <summary>
   /// All is true on an empty list, so with no pages both this and AllPagesUndersize report true.
   /// </summary>
   protected bool AllPagesOversize => Dimensions.All(d => d.IsOversize);

   protected bool AllPagesUndersize => Dimensions.All(d => d.IsUndersize);

   protected int ResizedPageCount { get; set; }

   public abstract ResultStatus ProcessFile(ResizingOptions options);

   protected static void LogNewPageSize(double pageWidth, double pageHeight) =>
      Log.Debug($"        New width: {pageWidth} inches. New height: {pageHeight} inches.");

   protected static void LogOriginalPageSize(int index, Dimension dimension) =>
      Log.Debug($"    Page {index}: Original width: {dimension.Width} inches. Original height: {dimension.Height} " +
                $"inches.");

   protected static void LogPageCount(int count)
   {
      string pageCountStr = count == 1 ? string.Empty : "s";
      Log.Debug($"File has {count} page{pageCountStr}.");
   }

   protected double GetNewHeight(bool isLandscape, bool isOversize)
   {
      if (!isOversize)
      {
         return isLandscape ? 8.5 : 11;
      }

      return isLandscape ? newWidth : newHeight;
   }

   protected double GetNewWidth(bool isLandscape, bool isOversize)
   {
      if (!isOversize)
      {
         return isLandscape ? 11 : 8.5;
      }

      return isLandscape ? newHeight : newWidth;
   }

   protected void ResetDimensions()
   {
      Dimensions.Clear();
   }

   protected void SetNewSize(double width, double height)
   {
      newWidth  = width;
      newHeight = height;
   }
}
