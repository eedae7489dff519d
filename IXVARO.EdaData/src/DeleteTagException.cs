/*
 * Repository exception type for tag deletion errors, built from a message only.
 */
namespace IXVARO.EdaData;

[Serializable]
public class DeleteTagException : EdaRepositoryException
{
    public DeleteTagException(string message) : base(message) { }
}
