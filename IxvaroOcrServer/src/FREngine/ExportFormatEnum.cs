/*
 * Declares local copies of the engine's enumerations for orientation detection, PDF/A compliance,
 * PDF export mode and scenario, MRC use, RTF page synthesis, resolution correction, text encoding
 * and three-state settings. Each TypeIdentifier gives one scope GUID plus a full type name. The
 * runtime uses that pair to treat the copy as the same type as the one of that name in the
 * engine's type library.
 */
using System.Runtime.Remoting;
using System.Runtime.InteropServices;

#pragma warning disable CS0108

namespace FREngine
{
    /// <summary>
    /// No member here has an explicit value, so each enum numbers from zero in declared order.
    /// Inserting or reordering a member changes the number sent to the engine.
    /// </summary>
    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.OrientationDetectionModeEnum")]
    public enum OrientationDetectionModeEnum
    {
        ODM_Fast,
        ODM_Normal,
        ODM_Thorough
    }

    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.PDFAComplianceModeEnum")]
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

    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.PDFExportModeEnum")]
    public enum PDFExportModeEnum
    {
        PEM_TextWithPictures,
        PEM_TextOnImage,
        PEM_ImageOnText,
        PEM_ImageOnly,
        PEM_TextOnly
    }

    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.PDFExportScenarioEnum")]
    public enum PDFExportScenarioEnum
    {
        PES_MaxQuality,
        PES_Balanced,
        PES_MinSize,
        PES_MaxSpeed
    }

    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.PDFMRCModeEnum")]
    public enum PDFMRCModeEnum
    {
        MRC_Auto,
        MRC_Always,
        MRC_Disable
    }

    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.RTFPageSynthesisModeEnum")]
    public enum RTFPageSynthesisModeEnum
    {
        PSM_RTFPlainText,
        PSM_RTFFormatParagraphs,
        PSM_RTFExactCopy,
        PSM_RTFEditableCopy
    }

    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.ResolutionCorrectionModeEnum")]
    public enum ResolutionCorrectionModeEnum
    {
        RCM_Correct,
        RCM_DontCorrect,
        RCM_Auto
    }

    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.TextEncodingTypeEnum")]
    public enum TextEncodingTypeEnum
    {
        TET_Simple,
        TET_UTF8,
        TET_UTF16,
        TET_Auto
    }

    [TypeIdentifier("11000000-0000-1056-976e-008048d53ae3", "FREngine.ThreeStatePropertyValueEnum")]
    public enum ThreeStatePropertyValueEnum
    {
        /// <summary>
        /// TSPV_Yes is 0 and TSPV_No is 1, so a default or zeroed field reads as Yes.
        /// </summary>
        TSPV_Yes,
        TSPV_No,
        TSPV_Auto
    }
}
