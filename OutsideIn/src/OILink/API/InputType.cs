/*
 * How input is handed over: as a file, a stream or a memory-mapped file.
 */
namespace OILink.API
{
    public enum InputType
    {
        InputFile,
        InputStream,
        InputMemMap
    }
}
