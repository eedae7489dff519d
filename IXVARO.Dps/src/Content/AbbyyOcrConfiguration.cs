/*
 * Describes the settings of an installed OCR engine. Fixed lookup tables map setting ids to
 * display names for page quality, auto-rotation and page layout, and the language table is read
 * from XML when the object is built. The constructor resolves the install directory first, records
 * whether it exists, and only then loads languages, because the loader reads Installed to choose
 * between a LanguageConfig.xml in that directory and the embedded resource. Selected values are
 * plain integers meant to match keys of those tables.
 */
namespace IXVARO.Dps.Content
{
    using IXVARO.EdaCommon.Configuration;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.XPath;

    public class AbbyyOcrConfiguration : IOcrConfiguration
    {
        private readonly IDictionary<int, string> _autoRotateSettings;

        private readonly IDictionary<int, string> _languages;

        private readonly IDictionary<int, string> _pageLayouts;

        private readonly IDictionary<int, string> _pageQualities;

        private string _installDirectory;

        /// <summary>
        /// Installed must be set before LoadAbbyyLanguages runs, since the loader branches on it.
        /// The defaults 1, 0 and 1 are keys of the quality, rotation and layout tables (Normal,
        /// Always OFF, Auto Detect), but nothing checks that the default Language is a key of the
        /// loaded language table.
        /// </summary>
        public AbbyyOcrConfiguration()
        {
            this.Installed = Directory.Exists(this.InstallationDirectory);
            this.PageQuality = 1;
            this.AutoRotate = 0;
            this.Language = 1033;
            this.PageLayout = 1;

            this._languages = LoadAbbyyLanguages();

            this._pageQualities = new Dictionary<int, string>
            {
                { 1, "Normal" },
                { 2, "Type Writer" },
                { 3, "Dot Matrix" },
                { 4, "OCR A" },
                { 5, "OCR B" },
                { 6, "MICR" },
            };

            this._autoRotateSettings = new Dictionary<int, string>
            {
                { 0, "Always OFF" },
                { 1, "Always ON" }
            };

            this._pageLayouts = new Dictionary<int, string>
            {
                { 1, "Auto Detect" },
                { 2, "Single Column" }
            };
        }

        private string InstallationDirectory
        {
            get
            {
                // The result is cached in _installDirectory, but a null result is not cached, so
                // GetInstallDir runs again on the next read.
                return this._installDirectory ?? (this._installDirectory = this.GetInstallDir());
            }
        }

        public bool SupportsAutoDeskew
        {
            get
            {
                return false;
            }
        }

        public bool Installed { get; private set; }

        public string Name
        {
            get
            {
                return "ABBYY FineReader";
            }
        }

        public OcrEngines EngineId
        {
            get
            {
                return OcrEngines.Abbyy;
            }
        }

        public bool AutoDeskew
        {
            get
            {
                return false;
            }

            // Assignments are discarded, so AutoDeskew always reads false, in step with
            // SupportsAutoDeskew.
            set
            {
            }
        }

        public int AutoRotate { get; set; }

        public IDictionary<int, string> AutoRotateSettings
        {
            get
            {
                return this._autoRotateSettings;
            }
        }

        public int Language { get; set; }

        public IDictionary<int, string> Languages
        {
            get
            {
                return this._languages;
            }
        }

        public int PageLayout { get; set; }

        public IDictionary<int, string> PageLayouts
        {
            get
            {
                return this._pageLayouts;
            }
        }

        public int PageQuality { get; set; }

        public IDictionary<int, string> PageQualities
        {
            get
            {
                return this._pageQualities;
            }
        }

        /// <summary>
        /// Builds id-to-name pairs from the chosen XML. Languages whose Visible attribute is false
        /// are dropped unless a Setting named ShowAllLanguages has Value true; for example, a
        /// Language with ID 7 and Visible false appears only in that case. The query is lazy, so a
        /// missing attribute, a non-numeric ID or a value that bool.Parse rejects throws only at
        /// ToDictionary. ToDictionary also throws if two languages share an ID.
        /// </summary>
        private IDictionary<int, string> LoadAbbyyLanguages()
        {
            XDocument abbyyLangs;

            if (this.Installed)
            {
                var configPath = Path.Combine(this.InstallationDirectory, "LanguageConfig.xml");

                if (File.Exists(configPath))
                {
                    abbyyLangs = XDocument.Load(configPath);
                }
                else
                {
                    abbyyLangs = XDocument.Parse(Resource.ABBYYLanguages);
                }
            }
            else
            {
                abbyyLangs = XDocument.Parse(Resource.ABBYYLanguages);
            }

            var showFullSettings = abbyyLangs.XPathSelectElement("/Configuration//Settings//Setting[@Name='ShowAllLanguages']");
            // A missing setting means only visible languages are kept.
            var showFull = showFullSettings != null && bool.Parse(showFullSettings.Attribute("Value").Value);

            var langs = abbyyLangs.Descendants("Language").Select(lang => new
            {
                Name = lang.Attribute("Name").Value,
                Id = int.Parse(lang.Attribute("ID").Value),
                Visible = bool.Parse(lang.Attribute("Visible").Value)
            });

            if (!showFull)
            {
                langs = langs.Where(lang => lang.Visible);
            }

            return langs.ToDictionary(lang => lang.Id, lang => lang.Name);
        }

        /// <summary>
        /// Prefers the engine-specific configuration path when that directory exists. Otherwise it
        /// returns the system configuration's path unchecked, and the constructor then sets
        /// Installed to false if that path is absent.
        /// </summary>
        private string GetInstallDir()
        {
            var cfgSettings = new ConfigurationSettingsFactory();
            var abbyy = cfgSettings.GetIxvaroAbbyyConfig();

            if (Directory.Exists(abbyy.Engine11))
            {
                return abbyy.Engine11;
            }

            return cfgSettings.GetIxvaroSystemConfig().Engine11;
        }
    }
}
