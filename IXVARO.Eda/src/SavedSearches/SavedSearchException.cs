/*
 * Declares four exception types for saved searches: an invalid search term, an invalid search
 * name, a duplicate search term and an invalid date range. Each derives directly from Exception
 * and only forwards to its base constructors, adding no fields, so callers tell these failures
 * apart by type alone.
 */
using System;
using System.Runtime.Serialization;
using IXVARO.Eda.Data;

namespace IXVARO.Eda.SavedSearches
{
  [Serializable]
  public class InvalidSearchTermException : Exception
  {
    public InvalidSearchTermException()
    {
    }

    public InvalidSearchTermException(string message) : base(message)
    {
    }

    public InvalidSearchTermException(string message, Exception inner) : base(message, inner)
    {
    }

    /// <summary>
    /// Together with the Serializable attribute, this protected constructor lets serialization
    /// rebuild the exception from SerializationInfo. The other three types repeat the same four
    /// constructors.
    /// </summary>
    protected InvalidSearchTermException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }
  }

  [Serializable]
  public class InvalidSearchNameException : Exception
  {
    public InvalidSearchNameException()
    {
    }

    public InvalidSearchNameException(string message) : base(message)
    {
    }

    public InvalidSearchNameException(string message, Exception inner) : base(message, inner)
    {
    }

    protected InvalidSearchNameException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }
  }

  [Serializable]
  public class DuplicateSearchTermException : Exception
  {
    public DuplicateSearchTermException()
    {
    }

    public DuplicateSearchTermException(string message) : base(message)
    {
    }

    public DuplicateSearchTermException(string message, Exception inner) : base(message, inner)
    {
    }

    protected DuplicateSearchTermException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }
  }

  [Serializable]
  public class InvalidSearchdateRangeException : Exception
  {
    public InvalidSearchdateRangeException()
    {
    }

    public InvalidSearchdateRangeException(string message) : base(message)
    {
    }

    public InvalidSearchdateRangeException(string message, Exception inner) : base(message, inner)
    {
    }

    protected InvalidSearchdateRangeException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }
  }
}
