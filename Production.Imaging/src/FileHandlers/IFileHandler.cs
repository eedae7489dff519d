namespace Production.Imaging.FileHandlers
{
    /// <summary>
    /// A file handler turns one source file into its target output.
    /// Each handler reads the source file and writes the target file set in its options.
    /// </summary>
    internal interface IFileHandler
    {
        void Execute();
    }
}
