using IXVARO.Dps.Content;

namespace IXVARO.Eda.Config
{
    /// <summary>
    /// The case's view of one OCR engine configuration of the processing engine; the settings are
    /// read from and written to that configuration.
    /// </summary>
    public class EdaOcrConfiguration
    {
        /// <summary>
        /// The OCR engines, with the numbers the processing engine gives them.
        /// </summary>
        public enum OcrEngines
        {
            Expervision = 2,
            Abbyy = 4,
            Vintasoft = 8
        }

        public EdaOcrConfiguration(IOcrConfiguration ocrConfiguration)
        {
            OcrConfiguration = ocrConfiguration;
        }

        public IOcrConfiguration OcrConfiguration { get; }

        public OcrEngines EngineId => (OcrEngines)(int)OcrConfiguration.EngineId;

        public bool Installed => OcrConfiguration.Installed;

        public bool AutoDeskew { get => OcrConfiguration.AutoDeskew; set => OcrConfiguration.AutoDeskew = value; }

        public int AutoRotate { get => OcrConfiguration.AutoRotate; set => OcrConfiguration.AutoRotate = value; }

        public int Language { get => OcrConfiguration.Language; set => OcrConfiguration.Language = value; }

        public int PageLayout { get => OcrConfiguration.PageLayout; set => OcrConfiguration.PageLayout = value; }

        public int PageQuality { get => OcrConfiguration.PageQuality; set => OcrConfiguration.PageQuality = value; }

    }
}
