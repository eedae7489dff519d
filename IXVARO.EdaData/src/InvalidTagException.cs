/*
 * Repository exception for an invalid tag, carrying only a message.
 */
namespace IXVARO.EdaData;

[Serializable]
public class InvalidTagException : EdaRepositoryException
{
    public InvalidTagException(string message) : base(message) { }
}
