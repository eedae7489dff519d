namespace IXVARO.Licensing.Common.FileService
{
    internal interface IFileReader
    {
        /// <summary>
        /// Reads the whole file as text, so callers do not touch File directly.
        /// </summary>
        string ReadAllText(string path);
    }
}
