namespace IXVARO.EdaData;

/// <summary>
/// Eda is 0, the default, and later members are numbered by position.
/// </summary>
public enum FileDeleteType
{
    Eda,
    Files,
    FilesAndDirectories,
    PhysicalFile,
}
