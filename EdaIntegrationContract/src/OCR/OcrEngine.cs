/*
 * Defines the members every OCR engine shares and the enum naming the three engine kinds.
 */
using EdaIntegrationContract.OCR.Abbyy;

namespace EdaIntegrationContract.OCR
{
    public interface IOcrEngine
    {
        OcrEngineType EngineType { get; }
        bool Installed { get; }
        bool IsActiveEngine { get; }
    }

    /// <summary>
    /// Members are numbered 0 to 2 in order, one for each of the three engine interfaces that
    /// extend IOcrEngine.
    /// </summary>
    public enum OcrEngineType
    {
        Abbyy,
        Expervision,
        Vintasoft
    }
}
