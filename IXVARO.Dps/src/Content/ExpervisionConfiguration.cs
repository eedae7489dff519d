/*
 * Describes the ExperVision OCR engine's options. It holds the values currently chosen and the
 * display names for each option. The install check runs once, in the constructor, by looking for
 * an engine file under the configured engine directory, so later installs or removals are not seen
 * by this instance. Option values are stored as ints keyed from the enums, so callers can show a
 * dictionary's names and store the chosen key back into the matching property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXVARO.EdaCommon.Configuration;

namespace IXVARO.Dps.Content
{
    public class ExpervisionConfiguration : IOcrConfiguration
    {
        private readonly IDictionary<int, string> _autoRotateSettings;
        private readonly bool _installed;
        private readonly IDictionary<int, string> _languages;
        private readonly IDictionary<int, string> _pageLayouts;
        private readonly IDictionary<int, string> _pageQualities;

        public ExpervisionConfiguration()
        {
            // Stored once here; Installed returns this cached result and never checks the disk
            // again.
            _installed = IsExpervisionInstalled();

            // Defaults: deskew on, rotation only for binary images, English, automatic layout,
            // normal quality. Each default is also a key in the matching name dictionary below.
            AutoDeskew = true;
            AutoRotate = (int) AutoRotateOption.BinaryImagesOnly;
            Language = (int) ExpervisionAllowedLanguages.English;
            PageLayout = (int) PageLayoutOption.AutoDetect;
            PageQuality = (int) PageQualityType.Normal;

            // Keys are the enum values cast to int, the same form the int properties use, so a
            // selected key can be assigned straight to AutoRotate.
            _autoRotateSettings = new Dictionary<int, string>
            {
                {(int) AutoRotateOption.AlwaysOff, "Always OFF"},
                {(int) AutoRotateOption.AlwaysOn, "Always ON"},
                {(int) AutoRotateOption.BinaryImagesOnly, "Binary Images Only"}
            };

            _languages = new Dictionary<int, string>
            {
                {(int) ExpervisionAllowedLanguages.English, "English"},
                {(int) ExpervisionAllowedLanguages.Danish, "Danish"},
                {(int) ExpervisionAllowedLanguages.Dutch, "Dutch"},
                {(int) ExpervisionAllowedLanguages.French, "French"},
                {(int) ExpervisionAllowedLanguages.German, "German"},
                {(int) ExpervisionAllowedLanguages.Italian, "Italian"},
                {(int) ExpervisionAllowedLanguages.Norwegian, "Norwegian"},
                {(int) ExpervisionAllowedLanguages.Portugese, "Portugese"},
                {(int) ExpervisionAllowedLanguages.Spanish, "Spanish"},
                {(int) ExpervisionAllowedLanguages.Swedish, "Swedish"}
            };

            _pageLayouts = new Dictionary<int, string>
            {
                {(int) PageLayoutOption.AutoDetect, "Auto Detect"},
                {(int) PageLayoutOption.SingleColumn, "Single Column"}
            };

            // The "x2" quality values are shown to users as the degraded variants.
            _pageQualities = new Dictionary<int, string>
            {
                {(int) PageQualityType.Normal, "Normal"},
                {(int) PageQualityType.Normalx2, "Normal (Degraded)"},
                {(int) PageQualityType.DotMatrix, "Dot Matrix"},
                {(int) PageQualityType.DotMatrixx2, "Dot Matrix (Degraded)"}
            };
        }

        public bool SupportsAutoDeskew => true;

        public bool Installed => _installed;

        public string Name => "ExperVision OpenRTK";

        public OcrEngines EngineId => OcrEngines.Expervision;

        public bool AutoDeskew { get; set; }

        public int AutoRotate { get; set; }

        public IDictionary<int, string> AutoRotateSettings => _autoRotateSettings;

        public int Language { get; set; }

        public IDictionary<int, string> Languages => _languages;

        public int PageLayout { get; set; }

        public IDictionary<int, string> PageLayouts => _pageLayouts;

        public int PageQuality { get; set; }

        public IDictionary<int, string> PageQualities => _pageQualities;

        /// <summary>
        /// Joins the engine directory from the system configuration with the file name, and reports
        /// only whether that file exists.
        /// </summary>
        private static bool IsExpervisionInstalled()
        {
            var configFac = new ConfigurationSettingsFactory();

            return File.Exists(Path.Combine(configFac.GetIxvaroSystemConfig().Engine, "rtk.db"));
        }
    }
}
