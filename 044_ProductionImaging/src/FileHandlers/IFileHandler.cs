namespace Production.Imaging.FileHandlers
{
    /// <summary>
    /// Each handler reads the source file and writes the target file set in its options.
    /// </summary>
    internal interface IFileHandler
    {
        void Execute();
    }
}
