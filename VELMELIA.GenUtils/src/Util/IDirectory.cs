namespace VELMELIA.GenUtils.Util
{
    /// <summary>
    /// Folder access that callers can substitute; DirectoryImpl forwards to System.IO.
    /// </summary>
    public interface IDirectory
    {
        void CreateDirectory(string directory);

        void DeleteRecursive(string directory);

        bool Exists(string directory);

        void MarkAsHidden(string directory);
    }
}
