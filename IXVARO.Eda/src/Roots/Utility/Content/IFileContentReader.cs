namespace IXVARO.Eda.Roots.Utility.Content
{
    /// <summary>
    /// Reads content from the file whose path is given.
    /// </summary>
    public interface IFileContentReader
    {
        string ReadContent(string content);
    }
}
