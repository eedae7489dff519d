/*
 * Defines the settings the Abbyy OCR engine adds to the common engine interface: recognition
 * language, page layout, page quality and two automatic image corrections. Every enum member has
 * an explicit value, so casting to int gives that value regardless of declaration order.
 */
namespace EdaIntegrationContract.OCR.Abbyy
{
    /// <summary>
    /// SystemDefault is 0 and is therefore also the value of default(AbbyyLanguage); the other
    /// members carry fixed hexadecimal codes.
    /// </summary>
    public enum AbbyyLanguage
    {
        SystemDefault = 0,
        ChinesePRC = 0x0804,
        ChineseTaiwan = 0x0404,
        Czech = 0x0405,
        Danish = 0x0406,
        Dutch = 0x0413,
        English = 0x0409,
        Finnish = 0x040b,
        French = 0x040c,
        German = 0x0407,
        Greek = 0x0408,
        Hebrew = 0x040d,
        Hungarian = 0x040e,
        Italian = 0x0410,
        Japanese = 0x0411,
        Korean = 0x0412,
        Latin = 0x0604,
        Norwegian = 0x0414,
        Polish = 0x0415,
        PortugueseBrazilian = 0x0416,
        PortugueseStandard = 0x0816,
        Romanian = 0x0418,
        Russian = 0x0419,
        Spanish = 0x040a,
        Swedish = 0x041d,
        Thai = 0x041e,
    }

    /// <summary>
    /// Numbering starts at 1, so default(AbbyyPageLayout), which is 0, matches no named member.
    /// </summary>
    public enum AbbyyPageLayout
    {
        AutoDetect = 1,
        SingleColumn = 2,
        Journal = 3
    }

    /// <summary>
    /// Also numbered from 1, so an uninitialised value is 0 and has no name here.
    /// </summary>
    public enum AbbyyPageQuality
    {
        Normal = 1,
        TypeWriter = 2,
        DotMatrix = 3,
        OCR_A = 4,
        OCR_B = 5,
        Micr = 6
    }

    /// <summary>
    /// AutoRotate is a plain on/off switch here, unlike the three-way Expervision setting.
    /// </summary>
    public interface IAbbyyOcrEngine : IOcrEngine
    {
        bool AutoDeskew { get; set; }
        bool AutoRotate { get; set; }
        AbbyyLanguage Language { get; set; }
        AbbyyPageLayout PageLayout { get; set; }
        AbbyyPageQuality PageQuality { get; set; }
    }
}
