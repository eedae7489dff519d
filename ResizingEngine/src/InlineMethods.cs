/*
 * Converts PDF points, at 72 per inch, or TIFF pixels at a given resolution, to inches rounded to
 * two decimals.
 */
using System;

namespace ResizingEngine;

internal static class InlineMethods
{
   public static double ToPdfInches(this double dimension) => Math.Round(dimension / 72.0, 2);

   public static double ToTiffInches(this int dimension, double resolution) => Math.Round(dimension / resolution, 2);
}
