/*
 * Adapts one PolyglotEngine to the ILanguageRecognitionProvider interface by forwarding each call
 * and translating the two settings. BytesToAnalyze maps to the engine's analysis size cap, where 0
 * becomes 16Mb. DetectCommonLanguagesOnly switches the engine's filter mode between Common and
 * None.
 */
namespace IXVARO.LanguageRecognition
{
    public class PolyglotProvider : ILanguageRecognitionProvider
    {
        /// <summary>
        /// Each provider owns its own engine, so settings changed here carry over to every later
        /// call on this instance.
        /// </summary>
        private readonly PolyglotEngine _engine = new PolyglotEngine();

        public int BytesToAnalyze
        {
            get { return _engine.MaximumAnalysisSizeBytes; }
            set { _engine.MaximumAnalysisSizeBytes = value; }
        }

        public bool DetectCommonLanguagesOnly
        {
            get
            {
                // Only Common mode reads as true, so a Custom filter mode reports false.
                if (_engine.FilterMode == LanguageFilteringModes.Common)
                    return true;
                return false;
            }
            set
            {
                // Setting false always selects None, which also replaces a Custom filter mode.
                if (value == true)
                    _engine.FilterMode = LanguageFilteringModes.Common;
                else
                    _engine.FilterMode = LanguageFilteringModes.None;
            }
        }

        public string IdentifyLanguageFromFile(string fileSpec, string delimiter = ";")
        {
            return _engine.IdentifyLanguageFromFile(fileSpec, delimiter);
        }

        public string IdentifyLanguageFromText(string content, string delimiter = ";")
        {
            return _engine.IdentifyLanguageFromText(content, delimiter);
        }
        public LanguageRecognitionResult[] GetLanguagesFromFile(string fileSpec)
        {
            return _engine.GetLanguagesFromFile(fileSpec);
        }

        public LanguageRecognitionResult[] GetLanguagesFromText(string content)
        {
            return _engine.GetLanguagesFromText(content);
        }
    }
}
