/*
 * Defines the Vintasoft OCR engine settings: a set of on/off image clean-up switches and a choice
 * between two languages.
 */
namespace EdaIntegrationContract.OCR.Vintasoft
{
    public interface IVintasoftOcrEngine : IOcrEngine
    {
        bool AutoDeskew { get; set; }
        bool AutoInvert { get; set; }
        bool AutoRotate { get; set; }
        bool ClearBorder { get; set; }
        bool Despeckle { get; set; }
        bool HalfToneRemoval { get; set; }
        bool HolePunchRemoval { get; set; }
        VintasoftLanguage Language { get; set; }
    }

    /// <summary>
    /// Numbered from 1, so default(VintasoftLanguage) is 0 and matches neither member.
    /// </summary>
    public enum VintasoftLanguage
    {
        English = 1,
        Spanish = 2
    }
}
