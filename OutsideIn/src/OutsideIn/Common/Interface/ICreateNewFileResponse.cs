/*
 * The host's answer to createNewFile: the sink, its URL, and whether to close the file on
 * completion.
 */
namespace OutsideIn.Common.Interface
{
    public interface ICreateNewFileResponse
    {
        bool CloseFileOnCompletion { get;  }

        IBasicIO getSink();

        string getUrl();
    }
}
