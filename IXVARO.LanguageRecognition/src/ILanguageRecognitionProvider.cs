namespace IXVARO.LanguageRecognition
{
    /// <summary>
    /// LanguageRecognition provider interface. Usable via Reflection to avoid
    /// direct dependencies.
    /// </summary>
    public interface ILanguageRecognitionProvider
    {
        /// <summary>
        /// Number of maximum bytes to analyze for. Larger text/file results
        /// provide more accurate results but more slowly. A value of 0 will
        /// automatically assign 16Mb as the maximum value.
        /// </summary>
        int BytesToAnalyze { get; set; }

        /// <summary>
        /// If true will only analyze for and return common languages.
        /// Uncommon languages will be discarded.
        /// </summary>
        bool DetectCommonLanguagesOnly { get; set; }

        /// <summary>
        /// In PolyglotProvider the array holds one to five results ranked by hit count. When
        /// nothing is detected it holds a single Unknown entry with HitCount 0.
        /// </summary>
        LanguageRecognitionResult[] GetLanguagesFromFile(string fileSpec);

        /// <summary>
        /// content must not be null. Empty text returns the single Unknown entry.
        /// </summary>
        LanguageRecognitionResult[] GetLanguagesFromText(string content);

        /// <summary>
        /// Identifies the language for a given file
        /// </summary>
        string IdentifyLanguageFromFile(string fileSpec, string delimiter = ";");

        /// <summary>
        /// Identifies a language in a string of text.
        /// </summary>
        string IdentifyLanguageFromText(string content, string delimiter = ";");
    }
}
