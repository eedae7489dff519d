/*
 * Abstract base of the repository exceptions, letting callers catch them as one type; its
 * protected constructors forward message, inner exception or serialization data to
 * ApplicationException.
 */
using System.Runtime.Serialization;

namespace IXVARO.EdaData;

public abstract class EdaRepositoryException : ApplicationException
{
    protected EdaRepositoryException()
    {
    }

    protected EdaRepositoryException(string message)
        : base(message)
    {
    }

    protected EdaRepositoryException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    protected EdaRepositoryException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
