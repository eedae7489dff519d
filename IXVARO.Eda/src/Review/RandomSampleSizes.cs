using System;

namespace IXVARO.Eda.Review
{
  /// <summary>
  ///   Calculations derived from:
  ///   http://www.raosoft.com/samplesize.html#dis and
  ///   http://www.raosoft.com/samplesize.html#vo
  /// </summary>
  public static class RandomSampleSizes
  {
    /// <summary>
    ///   When displaying information to the user, this method can figure out how many documents
    ///   will comprise a sample based on the settings the user has specified.
    ///   Use this with GetConfidenceInterval.
    /// </summary>
    public static int GetSampleSize(
      ConfidenceLevels confidenceLevel,
      ConfidenceIntervals confidenceInterval,
      int populationSize)
    {
      // Worked example: 95% confidence, a 5% interval and a population of 1000. Then z²·0.25 =
      // 0.9604 and I² = 0.0025, so the value is 384.15 before correction.
      double fConfidenceInterval = ConvertConfidenceInterval(confidenceInterval);
      double fZScore = GetZScore(confidenceLevel);
      // z^2 * .25
      // Should be high enough precision without using bignums
      double zSquaredQuarter = fZScore * fZScore * .25;
      // I^2
      double intervalSquared = fConfidenceInterval * fConfidenceInterval;

      // Uses a p of .5
      double value = (zSquaredQuarter / intervalSquared);
      // The finite population correction shrinks the sample for small populations. From the
      // example above, 384.15 / (1 + 383.15/1000) ≈ 277.7.
      value = value / (1 + ((value - 1) / populationSize));

      // The result is rounded up so the sample never falls below the requirement, giving 278 in
      // the example.
      return (int) Math.Ceiling(value);
    }

    /// <summary>
    ///   Calculates a confidence interval when display the results of a random sample review.
    ///   Use this with GetSampleSize
    /// </summary>
    public static double GetConfidenceInterval(
      ConfidenceLevels confidenceLevel,
      int sampleSize,
      int populationSize)
    {
      double fZScore = GetZScore(confidenceLevel);
      // Finite population factor (N − n)/(N − 1). For n = 278 and N = 1000 it is 722/999 ≈ 0.7227.
      double populationCorrection = (double) (populationSize - sampleSize) / (populationSize - 1);
      // The inverse of GetSampleSize with p = 0.5. sqrt(0.9604/278 × 0.7227) ≈ 0.050, which
      // recovers the 5% interval.
      double fConfidenceInterval = Math.Sqrt((fZScore * fZScore * .25) / sampleSize * populationCorrection);

      return fConfidenceInterval;
    }

    private static double GetZScore(ConfidenceLevels confidenceLevel)
    {
      // Only the 95% and 99% levels are supported. Any other level throws.
      switch (confidenceLevel)
      {
        case ConfidenceLevels.NinetyFive:
          // Derived source from raosoft, uses a different method for calculating this.
          return 1.95996398454005;
        case ConfidenceLevels.NinetyNine:
          // Derived source from raosoft, uses a different method for calculating this.
          return 2.5758293035489;
        default:
          throw new Exception("Unrecognized confidence level: " + confidenceLevel);
      }
    }

    /// <summary>
    ///   Converts the value of the enumeration into a usable double value.
    /// </summary>
    private static double ConvertConfidenceInterval(ConfidenceIntervals confidenceInterval)
    {
      switch (confidenceInterval)
      {
        case ConfidenceIntervals.One:
          return .01;
        case ConfidenceIntervals.Two:
          return .02;
        case ConfidenceIntervals.TwoPointFive:
          return .025;
        case ConfidenceIntervals.Five:
          return .05;
        default:
          throw new Exception("Unrecognized confidence interval: " + confidenceInterval);
      }
    }

    /// <summary>
    ///   For inexact random review sample sizes, this simply calculates the proportion of the number
    ///   of documents to sample for, and produces an integer.
    /// </summary>
    public static int GetSampleSize(double percentDocuments, int totalDocumentsToChooseFrom)
    {
      // The result is rounded up, so any non-zero share yields at least one document. For example,
      // 0.1 × 25 = 2.5 becomes 3.
      return (int) Math.Ceiling((decimal) percentDocuments * totalDocumentsToChooseFrom);
    }
  }
}
