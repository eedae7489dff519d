/*
 * Three reader contracts that map a content string to a string; ITypedContentReader also takes a
 * flag saying whether the content is on disk.
 */
namespace IXVARO.Eda.Roots.Utility.Content
{
    public interface IContentReader
    {
        string ReadContent(string content);
    }

    public interface IStringContentReader
    {
        string ReadContent(string content);
    }

    public interface ITypedContentReader
    {
        string ReadContent(string content, bool isOnDisk);
    }
}
