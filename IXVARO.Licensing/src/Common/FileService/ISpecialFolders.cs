namespace IXVARO.Licensing.Common.FileService
{
    internal interface ISpecialFolders
    {
        /// <summary>
        /// Maps a known system folder to a path. CommonFilesX86 is the only folder listed.
        /// </summary>
        string GetSpecialFolder(SpecialFolder folder);
    }

    internal enum SpecialFolder
    {
        CommonFilesX86
    }
}
