namespace IXVARO.EdaData;

/// <summary>
/// Small enums of the metadata tables, brought in with "using static".
/// </summary>
public static class MetadataEnums
{
    /// <summary>
    /// Which items an OCR filter picks: all, those waiting for OCR, or those already OCRed.
    /// </summary>
    public enum FilterOcrStatus : byte
    {
        All = 0,
        PendingOCR = 1,
        AlreadyOCR = 2,
    }
}
