namespace IXVARO.EdaData;

/// <summary>
/// AnotherSavedSearch is 0, the default, and the other members are numbered by position.
/// </summary>
public enum SavedSearchFilterType
{
    AnotherSavedSearch,
    AppFiles,
    AppFolders,
    Custodian,
    CustodianFilter,
    Export,
    ExportFilter,
    Exports,
    File,
    FileFilter,
    Folder,
    FolderFilter,
    ImportSession,
    ImportSessionFilter,
    OtherSearch,
    OtherSearchFilter,
    SearchEndDate,
    SearchStartDate,
    Tag,
    TagFilter,
    Tags,
}
