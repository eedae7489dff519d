namespace IXVARO.EdaData;

/// <summary>
/// The work a queued job does; its name is written as the first field of the job's Config.
/// </summary>
public enum WorkType
{
    None,
    AllRuleFilter,
    Deduplicate,
    ExportAfterProcessing,
    ExportGeneration,
    ExportOnly,
    ExportRelated,
    ItemInventory,
    LangId,
    ReAnalyze,
    ReDedupe,
    ReExport,
    ReFilter,
    ReInventory,
    ReItemHash,
    ReItemHashE01,
    ReLanguageId,
    ReMd5,
    ReSha,
    SourceInventory,
    StartImport,
}
