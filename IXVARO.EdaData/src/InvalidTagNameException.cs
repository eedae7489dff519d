/*
 * Repository exception for an invalid tag name, offering empty, message, message with inner
 * exception, and protected serialization constructors.
 */
using System.Runtime.Serialization;

namespace IXVARO.EdaData;

[Serializable]
public class InvalidTagNameException : EdaRepositoryException
{
    public InvalidTagNameException()
    {
    }

    public InvalidTagNameException(string message)
        : base(message)
    {
    }

    public InvalidTagNameException(string message, Exception inner)
        : base(message, inner)
    {
    }

    protected InvalidTagNameException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }
}
