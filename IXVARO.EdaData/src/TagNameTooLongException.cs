/*
 * Repository exception for a tag name that is too long, with empty, message, message and inner
 * exception, and protected serialization constructors.
 */
using System.Runtime.Serialization;

namespace IXVARO.EdaData;

[Serializable]
public class TagNameTooLongException : EdaRepositoryException
{
    public TagNameTooLongException()
    {
    }

    public TagNameTooLongException(string message)
        : base(message)
    {
    }

    public TagNameTooLongException(string message, Exception inner)
        : base(message, inner)
    {
    }

    protected TagNameTooLongException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }
}
