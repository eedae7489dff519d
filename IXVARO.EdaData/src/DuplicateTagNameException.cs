/*
 * Repository exception for a duplicate tag name, with the usual constructors: empty, message,
 * message plus inner exception, and a protected serialization constructor.
 */
using System.Runtime.Serialization;

namespace IXVARO.EdaData;

[Serializable]
public class DuplicateTagNameException : EdaRepositoryException
{
    public DuplicateTagNameException()
    {
    }

    public DuplicateTagNameException(string message)
        : base(message)
    {
    }

    public DuplicateTagNameException(string message, Exception inner)
        : base(message, inner)
    {
    }

    protected DuplicateTagNameException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }
}
