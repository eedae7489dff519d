using System;

namespace IXVARO.LanguageRecognition
{
    /// <summary>
    /// Simple class for holding language recognition results.
    /// </summary>
    public class LanguageRecognitionResult
    {
        /// <summary>
        /// Creates a new LanguageRecognitionResult class for the language specified.
        /// </summary>
        /// <param name="languageId">Specifies the language this result
        /// represents.
        /// </param>
        public LanguageRecognitionResult(KnownLanguages languageId = KnownLanguages.Unknown)
        {
            // Language is fixed here. HitCount starts at 0 and is raised once per matching block
            // by the engine.
            Language = languageId;
        }

        /// <summary>
        /// Hit count.
        /// </summary>
        public int HitCount { get; set; }

        /// <summary>
        /// Language Identifier
        /// </summary>
        public KnownLanguages Language { get; }

        /// <summary>
        /// Language Name.
        /// </summary>
        public string Name => PolyglotEngine.GetLanguageName(Language);

        /// <summary>
        /// Converts the language ID to a string
        /// </summary>
        public static string GetLanguageName(KnownLanguages languageID)
        {
            // Returns the enum member name exactly, underscores included (e.g.
            // "Chinese_Simplified"). Returns null for a value that has no member.
            return Enum.GetName(typeof(KnownLanguages), languageID);
        }
    }
}
