/*
 * Repository exception for an empty tag name, with constructors taking nothing, a message, a
 * message and inner exception, or serialization data for the base.
 */
using System.Runtime.Serialization;

namespace IXVARO.EdaData;

[Serializable]
public class EmptyTagNameException : EdaRepositoryException
{
    public EmptyTagNameException()
    {
    }

    public EmptyTagNameException(string message)
        : base(message)
    {
    }

    public EmptyTagNameException(string message, Exception inner)
        : base(message, inner)
    {
    }

    protected EmptyTagNameException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }
}
