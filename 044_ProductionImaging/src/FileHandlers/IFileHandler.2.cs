namespace Production.Imaging.FileHandlers
{
    /// <summary>
    /// A file handler turns one source file into its target output.
    /// </summary>
    internal interface IFileHandler
    {
        void Execute();
    }
}
