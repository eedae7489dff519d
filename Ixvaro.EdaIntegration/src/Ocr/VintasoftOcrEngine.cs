/*
 * Holds the Vintasoft OCR settings, including its image clean-up flags, and maps them to and from
 * the case properties. The constructor loads the stored values only when the case's engine id is
 * Vintasoft; otherwise the defaults stand, with English as the language and every flag false.
 * SaveEngineProperties writes the settings back and makes Vintasoft the case's engine. This engine
 * has no page layout or page quality settings, so those case slots are neither read nor written
 * and keep whatever values the case already had.
 */
using EdaIntegrationContract.OCR.Vintasoft;

using IXVARO.Eda;
namespace Ixvaro.EdaIntegration.Ocr
{
    public class VintasoftOcrEngine : IVintasoftOcrEngine
    {
        public EdaIntegrationContract.OCR.OcrEngineType EngineType => EdaIntegrationContract.OCR.OcrEngineType.Vintasoft;

        public bool AutoDeskew { get; set; }
        public bool AutoInvert { get; set; }
        public bool AutoRotate { get; set; }
        public bool ClearBorder { get; set; }
        public bool Despeckle { get; set; }
        public bool HalfToneRemoval { get; set; }
        public bool HolePunchRemoval { get; set; }
        public VintasoftLanguage Language { get; set; } = VintasoftLanguage.English;
        /// <summary>
        /// Set only in the constructor, and only when this engine is the active one.
        /// </summary>
        public bool Installed { get; }
        public bool IsActiveEngine { get; internal set; }

        internal VintasoftOcrEngine(CaseProperties props)
        {
            IsActiveEngine = props.OcrEngineId == IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Vintasoft;
            if (IsActiveEngine == true)
            {
                AutoDeskew = props.OcrAutoDeskew;
                // The shared integer slot is read as a flag, and only 1 means on.
                AutoRotate = (props.OcrAutoRotate == 1);
                Language = (VintasoftLanguage)props.OcrLanguage;
                AutoInvert = props.OcrAutoInvert;
                ClearBorder = props.OcrClearBorder;
                Despeckle =  props.OcrDespeckle;
                HalfToneRemoval = props.OcrHalfToneRemoval;
                HolePunchRemoval = props.OcrHolePunchRemoval;
                Installed = props.GetEdaOcrConfiguration().Installed;
            }
        }
        internal void SaveEngineProperties(CaseProperties props)
        {
            // Writing the engine id here switches the case to this engine.
            props.OcrEngineId = IXVARO.Eda.Config.EdaOcrConfiguration.OcrEngines.Vintasoft;
            props.OcrAutoDeskew = AutoDeskew;
            // Stored as 1 or 0 to match the read in the constructor.
            props.OcrAutoRotate = AutoRotate == true ? 1 : 0;
            props.OcrLanguage = (int)Language;
            props.OcrAutoInvert = AutoInvert;
            props.OcrClearBorder = ClearBorder;
            props.OcrDespeckle = Despeckle;
            props.OcrHalfToneRemoval = HalfToneRemoval;
            props.OcrHolePunchRemoval = HolePunchRemoval;
        }
    }
}
