namespace IXVARO.EdaData;

/// <summary>
/// The kinds of workflow the engine starts; a processing session stores the name as its SessionType.
/// </summary>
public enum DefinedWorkflowType
{
    Analysis,
    BatcheClipsAnalysisWorkflow,
    BatcheclipCreateWorkflow,
    DalveVan,
    Deduplication,
    DocumentDelete,
    DocumentIxvaroDelete,
    Eda,
    Export,
    Export_ExportQueueing,
    Export_IXVARO,
    Export_LoadFile,
    ExtractAndIndexWorkflow,
    ExtractMetadataWorkflow,
    FileExtraction,
    ITextExtraction,
    Import,
    ImportAndAnalyze,
    ImportOnly,
    Indexing,
    MaintenancePurge,
    NearDuplicateDetection,
    OCR,
    PriviDor,
    Rebuild,
    SearchWorkflow,
    Supplement,
    TextClassifier,
    TurboImport,
}
