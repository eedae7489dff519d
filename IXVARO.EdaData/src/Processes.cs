namespace IXVARO.EdaData;

/// <summary>
/// The process codes of [dbo].[ProcessQueueItems].[Process]. Codes the SQL compares with keep
/// its numbers: OCR is counted as [Process] = 1, and an export's populate rows are deleted as
/// [Process] IN (512, 1024); the rest are numbered in turn. A code queued under one name and
/// read under another carries both names.
/// </summary>
public enum Processes
{
    OCR = 1,
    OcrByContainer = 2,
    LanguageIdentification = 3,
    CommunicationHashing = 4,
    DocumentDelete = 5,
    EDLCompatibility = 6,
    EDLCompatibilityByContainer = 7,
    EmailHashing = 8,
    ExportProcess = 9,
    FileCache = 10,
    FileCache32 = 11,
    FileExtraction = 12,
    FileExtraction32 = 13,
    FilePath = 14,
    Image = 15,
    Local = 16,
    MD5 = 17,
    OcrContainers = OcrByContainer,
    PopulateCaseMap = PopulateIxvaroDirect,
    PopulateDalmemex = ExportToPriviDor,
    PopulateIxvaro = 21,
    PopulateLANROZO = 22,
    Rehash = 23,
    SHA = 24,
    Indexing = 25,
    NsfMessageProcessing = 26,
    NsfIndexing = 27,
    FileClassify = 28,
    SourceClassifier = 29,
    ArchiveBuilder = 30,
    FinalizeHashSets = 31,
    PopulateIxvaroDirect = 512,
    ExportToPriviDor = 1024,
}
