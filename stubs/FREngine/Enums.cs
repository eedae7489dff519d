// Stand-in for the ABBYY FineReader Engine interop: the enumerations 069 uses.
namespace FREngine
{
    public enum BlockTypeEnum
    {
        BT_Text,
        BT_Table,
        BT_RasterPicture,
        BT_Barcode,
        BT_Checkmark,
        BT_CheckmarkGroup,
        BT_VectorPicture,
        BT_Separator,
        BT_SeparatorGroup,
        BT_AutoAnalysis
    }

    public enum FileExportFormatEnum
    {
        FEF_RTF,
        FEF_HTMLVersion10Defaults,
        FEF_HTMLUnicodeDefaults,
        FEF_HTMLUTF8Defaults,
        FEF_XLS,
        FEF_PDF,
        FEF_TextVersion10Defaults,
        FEF_TextUnicodeDefaults,
        FEF_DOCX,
        FEF_XML
    }

    public enum HTMLSynthesisModeEnum
    {
        HSM_PageLayout,
        HSM_FlexibleLayout,
        HSM_Simple
    }

    public enum FontEmbeddingModeEnum
    {
        FEM_Auto,
        FEM_Embed,
        FEM_Subset,
        FEM_DoNotEmbed
    }

    public enum GeometryCorrectionModeEnum
    {
        GCM_Correct,
        GCM_DontCorrect,
        GCM_Auto
    }

    // The enumerations below have embedded copies in 069 (src/FREngine/ExportFormatEnum.cs),
    // same members in the same order.
    public enum OrientationDetectionModeEnum
    {
        ODM_Fast,
        ODM_Normal,
        ODM_Thorough
    }

    public enum PDFAComplianceModeEnum
    {
        PCM_None,
        PCM_Pdfa_1a,
        PCM_Pdfa_1b,
        PCM_Pdfa_2a,
        PCM_Pdfa_2u,
        PCM_Pdfa_3a,
        PCM_Pdfa_3u
    }

    public enum PDFExportModeEnum
    {
        PEM_TextWithPictures,
        PEM_TextOnImage,
        PEM_ImageOnText,
        PEM_ImageOnly,
        PEM_TextOnly
    }

    public enum PDFExportScenarioEnum
    {
        PES_MaxQuality,
        PES_Balanced,
        PES_MinSize,
        PES_MaxSpeed
    }

    public enum PDFMRCModeEnum
    {
        MRC_Auto,
        MRC_Always,
        MRC_Disable
    }

    public enum RTFPageSynthesisModeEnum
    {
        PSM_RTFPlainText,
        PSM_RTFFormatParagraphs,
        PSM_RTFExactCopy,
        PSM_RTFEditableCopy
    }

    public enum ResolutionCorrectionModeEnum
    {
        RCM_Correct,
        RCM_DontCorrect,
        RCM_Auto
    }

    public enum TextEncodingTypeEnum
    {
        TET_Simple,
        TET_UTF8,
        TET_UTF16,
        TET_Auto
    }

    public enum ThreeStatePropertyValueEnum
    {
        TSPV_Yes,
        TSPV_No,
        TSPV_Auto
    }
}
