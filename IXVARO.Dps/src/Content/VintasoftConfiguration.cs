/*
 * Describes the VintaSoft OCR engine's options, with a smaller choice than ExperVision: two
 * languages, one page quality and two auto-rotate settings. Installed is always true, with no file
 * check. Option values are enum values cast to int, so a selected dictionary key can be stored
 * straight into the matching property.
 */
using System.Collections.Generic;

namespace IXVARO.Dps.Content
{
    internal class VintasoftConfiguration : IOcrConfiguration
    {
        private readonly IDictionary<int, string> _autoRotateSettings;
        private readonly IDictionary<int, string> _languages;
        private readonly IDictionary<int, string> _pageLayouts;
        private readonly IDictionary<int, string> _pageQualities;

        /// <summary>
        /// AutoDeskew is not set here, so it starts false even though SupportsAutoDeskew reports
        /// true. The default rotation is off, unlike ExperVision's binary-only default.
        /// </summary>
        public VintasoftConfiguration()
        {
            PageQuality = (int) VintasoftAllowedPageQualities.Normal;
            AutoRotate = (int) AutoRotateOption.AlwaysOff;
            Language = (int) VintasoftAllowedLanguages.English;
            PageLayout = (int) PageLayoutOption.AutoDetect;

            _languages = new Dictionary<int, string>
            {
                {(int) VintasoftAllowedLanguages.English, "English"},
                {(int) VintasoftAllowedLanguages.Spanish, "Spanish"}
            };

            // Only one quality is offered, so this is the only value a caller choosing from the
            // dictionary can set.
            _pageQualities = new Dictionary<int, string>
            {
                {(int) VintasoftAllowedPageQualities.Normal, "Normal"}
            };

            // Only off and on are listed; there is no binary-images-only option for this engine.
            _autoRotateSettings = new Dictionary<int, string>
            {
                {(int) AutoRotateOption.AlwaysOff, "OFF"},
                {(int) AutoRotateOption.AlwaysOn, "ON"}
            };

            _pageLayouts = new Dictionary<int, string>
            {
                {(int) PageLayoutOption.AutoDetect, "Auto Detect"},
                {(int) PageLayoutOption.SingleColumn, "Single Column"}
            };
        }

        public bool AutoDeskew { get; set; }

        public int AutoRotate { get; set; }

        public IDictionary<int, string> AutoRotateSettings => _autoRotateSettings;

        public OcrEngines EngineId => OcrEngines.Vintasoft;

        /// <summary>
        /// Always reports true, unlike ExperVision, which checks for its engine file.
        /// </summary>
        public bool Installed => true;

        public int Language { get; set; }

        public IDictionary<int, string> Languages => _languages;

        public string Name => "VintaSoft Imaging";

        public int PageLayout { get; set; }

        public IDictionary<int, string> PageLayouts => _pageLayouts;
        public IDictionary<int, string> PageQualities => _pageQualities;

        public int PageQuality { get; set; }

        public bool SupportsAutoDeskew => true;
    }
}
