/*
 * Defines the settings the Expervision OCR engine adds to the common engine interface, with its
 * own language, layout, quality and rotation enums.
 */
namespace EdaIntegrationContract.OCR.Expervision
{
    /// <summary>
    /// Values run 0, 1, 2 in order, so AlwaysOn is also the default value.
    /// </summary>
    public enum ExpervisionAutoRotateSetting
    {
        AlwaysOn = 0,
        AlwaysOff,
        BinaryImagesOnly
    }

    /// <summary>
    /// Each value is a distinct power of two, 1 through 512, occupying its own bit; the enum
    /// carries no Flags attribute.
    /// </summary>
    public enum ExpervisionLanguage
    {
        English = 1,
        French = 2,
        German = 4,
        Italian = 8,
        Spanish = 16,
        Portuguese = 32,
        Danish = 64,
        Dutch = 128,
        Norwegian = 256,
        Swedish = 512
    }

    /// <summary>
    /// Starts at 1, so the zero default has no name.
    /// </summary>
    public enum ExpervisionPageLayout
    {
        AutoDetect = 1,
        SingleColumn = 2,
    }

    /// <summary>
    /// Each degraded member is its base member plus 64: 67 + 64 = 131 and 68 + 64 = 132.
    /// </summary>
    public enum ExpervisionPageQuality
    {
        Normal = 67,
        Normal_Degraded = 131,
        DotMatrix = 68,
        DotMatrix_Degraded = 132
    }

    public interface IExpervisionOcrEngine : IOcrEngine
    {
        bool AutoDeskew { get; set; }
        /// <summary>
        /// A three-way setting rather than the bool the Abbyy and Vintasoft engines use.
        /// </summary>
        ExpervisionAutoRotateSetting AutoRotate { get; set; }
        ExpervisionLanguage Language { get; set; }
        ExpervisionPageLayout PageLayout { get; set; }
        ExpervisionPageQuality PageQuality { get; set; }
    }
}
