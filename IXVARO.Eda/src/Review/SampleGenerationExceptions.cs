/*
 * Defines a base exception for review sample generation and a subtype for duplicate sample names,
 * so callers can catch either level.
 */
using System;

namespace IXVARO.Eda.Review
{
  [Serializable]
  public class ReviewSampleGenerationException : Exception
  {
    public ReviewSampleGenerationException(string message) : base(message)
    {
    }
  }

  [Serializable]
  public class DuplicateReviewSampleNameException : ReviewSampleGenerationException
  {
    public DuplicateReviewSampleNameException(string message) : base(message)
    {
    }
  }
}
