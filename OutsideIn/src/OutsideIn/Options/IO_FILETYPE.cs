/*
 * Ways input can be supplied: by name, as a stream, as a memory-mapped file, or as a
 * transformation request.
 */
namespace OutsideIn.Options
{
    enum IO_FILETYPE
    {
        None = 0,
        Name = 1,
        Stream = 2,
        MemMapFile = 3,
        TransformationRequest = 4
    }
}
