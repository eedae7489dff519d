namespace IXVARO.PstMsgProcessor
{
    /// <summary>
    /// Fixed sizes of the compound-file structures that MSG files are written in (version 3).
    /// </summary>
    public static class Sizes
    {
        public const int SectorSize = 512;

        public const int DirectoryEntrySize = 128;
    }
}
