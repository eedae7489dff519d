/*
 * Maps an Activities value to the license it needs, using three switch extensions that must agree.
 * IsLicenseRequired returns true for exactly the ten activities that GetLicenseProcess maps to
 * something other than None. NeedCasePropertiesToDetermineLicenseProcess returns true for exactly
 * the five whose branch reads caseProperties. Adding an activity means updating every switch it
 * applies to.
 */
using IXVARO.Eda.Config;
using IXVARO.EdaData;

namespace IXVARO.Eda.Services.Licensing
{
    public static class LicensingExtensions
    {
        public static LicenseProcess GetLicenseProcess(this Activities activity, CaseProperties caseProperties)
        {
            switch (activity)
            {
                case Activities.Processing:
                case Activities.Loading:
                case Activities.AgentProcessing:
                    // Turbo import switches these three activities to IxvaroImportAgent; otherwise
                    // they use Agent.
                    return !caseProperties.IsTurboImportProcessing ? LicenseProcess.Agent : LicenseProcess.IxvaroImportAgent;
                case Activities.ImageTextOCR:
                case Activities.OCRRender:
                    // Any engine other than Abbyy gets OcrExpervision.
                    return caseProperties.OcrEngineId == EdaOcrConfiguration.OcrEngines.Abbyy ? LicenseProcess.OcrAbbyy : LicenseProcess.OcrExpervision;
                // The analytics and imaging branches never read caseProperties, so a null argument
                // works for them.
                case Activities.Analytics:
                case Activities.AnalysisSearchListCluster:
                    return LicenseProcess.Analytics;
                case Activities.Imaging:
                case Activities.IxvaroImaging:
                case Activities.IxvaroImagingManager:
                    return LicenseProcess.IxvaroImagingAgent;
                default:
                    // Unlisted activities need no license, which matches IsLicenseRequired
                    // returning false for them.
                    return LicenseProcess.None;
            }            
        }

        public static bool IsLicenseRequired(this Activities activity)
        {
            switch (activity)
            {
                case Activities.Processing:
                case Activities.Loading:
                case Activities.ImageTextOCR:
                case Activities.Analytics:
                case Activities.AnalysisSearchListCluster:
                case Activities.AgentProcessing:
                case Activities.OCRRender:
                case Activities.Imaging:
                case Activities.IxvaroImaging:
                case Activities.IxvaroImagingManager:
                    return true;
                default:
                    return false;
            }
        }

        public static bool NeedCasePropertiesToDetermineLicenseProcess(this Activities activity)
        {
            switch (activity)
            {
                case Activities.Processing:
                case Activities.Loading:
                case Activities.ImageTextOCR:
                case Activities.AgentProcessing:
                case Activities.OCRRender:
                    return true;
                default:
                    return false;
            }
        }
    }
}
