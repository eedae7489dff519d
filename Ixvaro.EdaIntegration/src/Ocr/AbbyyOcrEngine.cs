/*
 * Holds the Abbyy OCR settings and maps them to and from the case properties. The constructor
 * loads the stored values only when the case's engine id is Abbyy; otherwise the defaults below
 * stand and Installed stays false. SaveEngineProperties writes the settings back and also makes
 * Abbyy the case's engine.
 */
using EdaIntegrationContract.OCR.Abbyy;

using IXVARO.Eda;
namespace Ixvaro.EdaIntegration.Ocr
{
    public class AbbyyOcrEngine : IAbbyyOcrEngine
    {
        public EdaIntegrationContract.OCR.OcrEngineType EngineType => EdaIntegrationContract.OCR.OcrEngineType.Abbyy;
        public bool AutoDeskew { get; set; } = true;
        public bool AutoRotate { get; set; } = true;
        public AbbyyLanguage Language { get; set; }
        public AbbyyPageLayout PageLayout { get; set; } = AbbyyPageLayout.Journal;
        public AbbyyPageQuality PageQuality { get; set; } = AbbyyPageQuality.Normal;
        /// <summary>
        /// Get-only, so it is set only in the constructor, and only when this engine is the active
        /// one.
        /// </summary>
        public bool Installed { get; }
        public bool IsActiveEngine { get; internal set; }
        
        internal AbbyyOcrEngine(CaseProperties props)
        {
            IsActiveEngine = props.OcrEngineId == IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Abbyy;
            if (IsActiveEngine == true)
            {
                AutoDeskew = props.OcrAutoDeskew;
                // The shared integer auto-rotate slot is read as a flag: 1 means on, and any other
                // value means off.
                AutoRotate = (props.OcrAutoRotate == 1);
                Language = (AbbyyLanguage)props.OcrLanguage;
                PageLayout = (AbbyyPageLayout)props.OcrPageLayout;
                PageQuality = (AbbyyPageQuality)props.OcrPageQuality;
                Installed = props.GetEdaOcrConfiguration().Installed;
            }
        }

        internal void SaveEngineProperties(CaseProperties props)
        {
            // Writing the engine id here is what switches the case over to this engine.
            props.OcrEngineId = IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Abbyy;
            props.OcrAutoDeskew = AutoDeskew;
            // Stored as 1 or 0, which matches the read in the constructor.
            props.OcrAutoRotate = AutoRotate == true ? 1 : 0;
            props.OcrLanguage = (int) Language;
            props.OcrPageLayout = (int)PageLayout;
            props.OcrPageQuality = (int) PageQuality;
        }
    }
}
