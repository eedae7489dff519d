/*
 * Holds the Expervision OCR settings and maps them to and from the case properties. The
 * constructor loads the stored values only when the case's engine id is Expervision; otherwise the
 * defaults stand, for example English, and Installed stays false. SaveEngineProperties writes
 * every setting back and makes Expervision the case's engine.
 */
using EdaIntegrationContract.OCR.Expervision;

using IXVARO.Eda;
using IXVARO.Eda.Config;
namespace Ixvaro.EdaIntegration.Ocr
{
    public class ExpervisionOcrEngine : IExpervisionOcrEngine
    {
        public EdaIntegrationContract.OCR.OcrEngineType EngineType => EdaIntegrationContract.OCR.OcrEngineType.Expervision;
        public bool AutoDeskew { get; set; }
        public ExpervisionAutoRotateSetting AutoRotate { get; set; }
        public ExpervisionLanguage Language { get; set; } = ExpervisionLanguage.English;
        public ExpervisionPageLayout PageLayout { get; set; }
        public ExpervisionPageQuality PageQuality { get; set; }
        public bool Installed { get; }
        public bool IsActiveEngine { get; internal set; }
      
        internal ExpervisionOcrEngine(CaseProperties props)
        {
            IsActiveEngine = props.OcrEngineId == IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Expervision;
            if (IsActiveEngine == true)
            {
                AutoDeskew = props.OcrAutoDeskew;
                // Unlike the other two engines, auto-rotate here is an enum setting, so the
                // integer slot is cast directly instead of being compared with 1.
                AutoRotate = (ExpervisionAutoRotateSetting)props.OcrAutoRotate;
                Language =  (ExpervisionLanguage)props.OcrLanguage;
                PageLayout =  (ExpervisionPageLayout)props.OcrPageLayout;
                PageQuality = (ExpervisionPageQuality)props.OcrPageQuality;
                Installed = props.GetEdaOcrConfiguration().Installed;
            }
        }

        internal void SaveEngineProperties(CaseProperties props)
        {
            // Writing the engine id is what makes this the case's active engine.
            props.OcrEngineId = IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Expervision;
            props.OcrAutoDeskew = AutoDeskew;
            // The enum's numeric value goes back into the same slot the constructor casts from.
            props.OcrAutoRotate = (int) AutoRotate;
            props.OcrLanguage = (int) Language;
            props.OcrPageLayout = (int)PageLayout;
            props.OcrPageQuality = (int) PageQuality;
        }
    }
}
