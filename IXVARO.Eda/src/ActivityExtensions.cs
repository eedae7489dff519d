using IXVARO.Eda.Util;
using IXVARO.EdaData;
using System.Linq;

namespace IXVARO.Eda
{
    public static class ActivityExtensions
    {
        /// <summary>
        /// Returns true if the process type supports 64-bit technology.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static bool Is64BitCapable(this Activities activity)
        {
            // False makes MyProcessType choose a 32-bit process.
            switch (activity)
            {
                case (Activities.AddMetadataFields):
                case (Activities.MediaTranscribing):
                case (Activities.ExportingProductionSet):
                case (Activities.IndexingCompacting):
                case (Activities.IndexingRebuilding):
                case (Activities.ImportMetadata):
                    return false;
                case (Activities.ImportingFiles): // DPS has already been initialized on the GUI; redundant initialize will throw exceptions
                case (Activities.TranscriptImport):
                case (Activities.PostAnalysis): // DPS has already been initialized on the GUI while adding metadata; redundant initialize will throw exceptions
                    return true;
                // for Outlook activities, we need to check to see if Outlook can be accessed before determining the process type.
                case (Activities.FolderTagging):
                case (Activities.ParsingMailStore):
                case (Activities.CreatingMailItems):
                    // Mail activities follow the bitness of the installed Outlook.
                    return OutlookInspector.Is64Bit;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns true if this is one of the included analysis activity types.
        /// Filtering out specialized analysis activities from needing to check analysis services.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static bool IsAnalysisActivityType(this Activities activity)
        {
            // Only these activities count as analysis activities; other analysis-like activities
            // are left out of the analysis-services check.
            return (activity == Activities.Analysis ||
                activity == Activities.ImportingFiles ||
                activity == Activities.AddMetadataFields ||
                activity == Activities.TranscriptImport ||
                activity == Activities.PostAnalysis ||
                activity == Activities.ParsingMailStore);
        }

        public static bool IsSingleAgentActivity(this Activities activity)
        {
            // Returning false means the activity is not single-agent; every activity not listed
            // returns true.
            switch (activity)
            {
                case (Activities.Analysis):
                case (Activities.ImportingFiles):
                case (Activities.AddMetadataFields):
                case (Activities.CentrixLinkAdd):
                case (Activities.ContentManagerSetAgent):
                case (Activities.FolderTagging):
                case (Activities.ImportingCaseData):
                case (Activities.IndexingCompacting):
                case (Activities.IndexingRebuilding):
                case (Activities.MediaTranscribing):
                case (Activities.ParsingMailStore):
                case (Activities.ProductionConsolidation):
                case (Activities.ProductionData):
                case (Activities.ProductionImages):
                case (Activities.ProductionLiveExport):
                case (Activities.ProductionNative):
                case (Activities.ProductionPdf):
                case (Activities.ProductionQC):
                case (Activities.ProductionRollback):
                case (Activities.ProductionSentenceCheck):
                case (Activities.ProductionStamping):
                case (Activities.ProductionText):
                case (Activities.ProductionTiff):
                case (Activities.ReconstructColorImages):
                case (Activities.ReconstructCompoundFiles):
                case (Activities.RelativityLoadFilesExport):
                case (Activities.TextSearchIndexedSearching):
                case (Activities.TranscriptImport):
                case (Activities.ImportMetadata):
                case (Activities.PostAnalysis):
                case (Activities.PreLoadingTextImages):
                case (Activities.CreatingMailItems):
                    return false;
                default:
                    return true;

            }
        }

        /// <summary>
        /// Gets the type of the process.
        /// </summary>
        /// <param name="activity">The activity.</param>
        public static ProcessType MyProcessType(this Activities activity)
        {
            // Anything not 64-bit capable runs as a 32-bit process.
            if (!activity.Is64BitCapable())
                return ProcessType.x32bit;

            return ProcessType.x64bit;
        }
    }
}
