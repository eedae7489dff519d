namespace IXVARO.EdaData;

/// <summary>
/// Container is 0. _32Bit and x32bit are separate members with separate values.
/// </summary>
public enum ProcessType
{
    Container,
    Content,
    Directory,
    MemoryExtraction,
    Preview,
    Process,
    Search,
    Snake,
    _32Bit,
    _64Bit,
    x32bit,
    x64bit,
}
