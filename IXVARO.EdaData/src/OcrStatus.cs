namespace IXVARO.EdaData;

/// <summary>
/// Values of InventoryItems.[OcrStatus]: 1 once the item went through OCR (the SQL selects
/// OCRed items as [OcrStatus] = 1); Failed keeps a failing item from being queued again.
/// </summary>
public enum OcrStatus : byte
{
    None = 0,
    Complete = 1,
    Failed = 2,
}
