namespace IXVARO.EdaData;

public enum SourceType
{
    Folder,
    File,
    Files,
    FileFolder,
    Directory,
    LooseFile,
    LooseFiles,
    CollectionFile,
    ForensicImage,
    FromLPF,
}
