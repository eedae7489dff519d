/*
 * Repository exception for exceeding the tag limit, with empty, message, message plus inner
 * exception, and protected serialization constructors.
 */
using System.Runtime.Serialization;

namespace IXVARO.EdaData;

[Serializable]
public class MaxTagsExceededException : EdaRepositoryException
{
    public MaxTagsExceededException()
    {
    }

    public MaxTagsExceededException(string message)
        : base(message)
    {
    }

    public MaxTagsExceededException(string message, Exception inner)
        : base(message, inner)
    {
    }

    protected MaxTagsExceededException(SerializationInfo info, StreamingContext context)
        : base(info, context) { }
}
