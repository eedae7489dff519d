namespace IXVARO.Dps.Content
{
    // The option values the OCR configurations offer. Each value is the one the engine in 069
    // takes for that setting (ExperVision's RTK constants, Vintasoft's own values), so the
    // configuration's numbers pass straight through OcrContentProvider.SetOcrConfiguration.

    public enum AutoRotateOption
    {
        AlwaysOff = 0,
        AlwaysOn = 1,
        BinaryImagesOnly = 2
    }

    public enum PageLayoutOption
    {
        AutoDetect = 1,
        SingleColumn = 2
    }

    public enum PageQualityType
    {
        Normal = 0x43,
        DotMatrix = 0x44,
        Normalx2 = 0x83,
        DotMatrixx2 = 0x84
    }

    public enum ExpervisionAllowedLanguages
    {
        English = 0x1,
        French = 0x2,
        German = 0x4,
        Italian = 0x8,
        Spanish = 0x10,
        Portugese = 0x20,
        Danish = 0x40,
        Dutch = 0x80,
        Norwegian = 0x100,
        Swedish = 0x200
    }

    public enum VintasoftAllowedLanguages
    {
        English = 1,
        Spanish = 2
    }

    public enum VintasoftAllowedPageQualities
    {
        Normal = 1
    }
}
