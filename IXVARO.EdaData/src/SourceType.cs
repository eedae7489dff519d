namespace IXVARO.EdaData;

/// <summary>
/// Folder is 0, so an unset source type reads as Folder.
/// </summary>
public enum SourceType
{
    Folder,
    Files,
    CollectionFile,
    ForensicImage,
    FromLPF,
}
