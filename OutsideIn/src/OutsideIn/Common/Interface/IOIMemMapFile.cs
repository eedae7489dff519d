/*
 * Names a memory-mapped file by its file name, its size and the name of its mapping handle.
 */
namespace OutsideIn.Common.Interface
{
    public interface IOIMemMapFile
    {
        string Filename { get; }

        long FileSize { get; }

        string MemoryMappedHandleName { get; }
    }
}
