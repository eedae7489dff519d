/*
 * Declares two exception types, one for an invalid search filter and one for a directory entry
 * that cannot be found. Each follows the usual four-constructor exception pattern with no extra
 * data, and the protected SerializationInfo constructors let these Serializable types be rebuilt
 * when deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace IXVARO.Eda.SavedSearches
{
  [Serializable]
  public class InvalidSearchFilterException : Exception
  {
    public InvalidSearchFilterException()
    {
    }

    public InvalidSearchFilterException(string message) : base(message)
    {
    }

    public InvalidSearchFilterException(string message, Exception inner) : base(message,
                                                                                      inner)
    {
    }

    protected InvalidSearchFilterException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }
  }

  [Serializable]
  public class DirectoryEntryNotFoundException : Exception
  {
    public DirectoryEntryNotFoundException()
    {
    }

    public DirectoryEntryNotFoundException(string message) : base(message)
    {
    }

    public DirectoryEntryNotFoundException(string message, Exception inner) : base(message, inner)
    {
    }

    protected DirectoryEntryNotFoundException(
      SerializationInfo info,
      StreamingContext context) : base(info, context)
    {
    }
  }
}
