using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace IXVARO.LanguageRecognition
{
    /// <summary>
    /// Polyglot Language Engine Wrapper that detects language from a given
    /// plain text string or file.
    /// </summary>
    public class PolyglotEngine
    {
        /// <summary>
        /// The default is 1024 * 1024. Limits are compared against string Length, so they count
        /// characters, not encoded bytes.
        /// </summary>
        private int _maximumAnalysisSizeBytes = 1048576;
        /// <summary>
        /// At most this many languages are returned, ranked by hit count.
        /// </summary>
        private int _maximumLanguages = 5;
        private KnownLanguages[] _commonLanguages;

        /// <summary>
        /// Analysis block size. Text is analyzed from the start of the text in blocks
        /// until complete, or until the maximum size is reached.
        /// Increase or decrease the block size to adjust accuracy.
        /// </summary>
        public int AnalysisBlockSizeBytes { get; set; } = 2048;

        /// <summary>
        /// Built on first read and cached. Callers get the cached array itself, so changing its
        /// elements changes Common filtering for this engine.
        /// </summary>
        public KnownLanguages[] CommonLanguages
        {
            get
            {
                if (_commonLanguages == null)
                {
                    _commonLanguages = new KnownLanguages[]
                    {
                        KnownLanguages.Arabic,
                        KnownLanguages.Bengali,
                        KnownLanguages.Chinese,
                        KnownLanguages.Chinese_Simplified,
                        KnownLanguages.Chinese_Traditional,
                        KnownLanguages.Czech,
                        KnownLanguages.Danish,
                        KnownLanguages.Dutch,
                        KnownLanguages.English,
                        KnownLanguages.Finnish,
                        KnownLanguages.French,
                        KnownLanguages.German,
                        KnownLanguages.Greek,
                        KnownLanguages.Hebrew,
                        KnownLanguages.Hindi,
                        KnownLanguages.Hungarian,
                        KnownLanguages.Italian,
                        KnownLanguages.Japanese,
                        KnownLanguages.Korean,
                        KnownLanguages.Latin,
                        KnownLanguages.Norwegian,
                        KnownLanguages.Norwegian_Bokmal,
                        KnownLanguages.Norwegian_Nynorsk,
                        KnownLanguages.Polish,
                        KnownLanguages.Portuguese,
                        KnownLanguages.Russian,
                        KnownLanguages.Spanish,
                        KnownLanguages.Swedish
                    };
                }
                return _commonLanguages;
            }
        }

        /// <summary>
        /// Defaults to Common, because Common is the first member (0) of LanguageFilteringModes.
        /// </summary>
        public LanguageFilteringModes FilterMode { get; set; }

        public int MaximumAnalysisSizeBytes
        {
            get { return _maximumAnalysisSizeBytes; }
            set
            {
                // 0 selects 16 MB (16,777,216 characters). Any other value, including a negative
                // one, is stored as given.
                if (value == 0)
                {
                    _maximumAnalysisSizeBytes = 1024 * 1024 * 16; // 16Mb
                }
                else
                {
                    _maximumAnalysisSizeBytes = value;
                }
            }
        }

        /// <summary>
        /// List of custom languages . Only used if the Custom filter
        /// mode is set.
        /// </summary>
        private List<KnownLanguages> CustomLanguages { get; set; }

        public int MaximumLanguages
        {
            get { return _maximumLanguages; }
            set
            {
                // Must be at least 1 so that FilterOutLanguages can always return its Unknown
                // placeholder.
                if (value < 1)
                {
                    throw new ArgumentException("Minimum allowable value is 1");
                }

                _maximumLanguages = value;
            }
        }

        [DllImport("Polyglot3000.dll", CharSet = CharSet.Unicode)]
        private static extern int R1([MarshalAs(UnmanagedType.BStr)] string Buffer, int length);

        /// <summary>
        /// Converts the language ID to a string
        /// </summary>
        public static string GetLanguageName(KnownLanguages languageID)
        {
            return LanguageRecognitionResult.GetLanguageName(languageID);
        }

        /// <summary>
        /// Adds a custom language for language filtering mode.
        ///
        /// The custom list is only used when FilterMode is set to Custom.
        /// </summary>
        /// <param name="language"></param>
        public void AddLanguageFilter(KnownLanguages language)
        {
            // On the first call Unknown is added ahead of the requested language. For example,
            // AddLanguageFilter(English) yields [Unknown, English], and a later
            // AddLanguageFilter(Unknown) then throws as a duplicate.
            if (CustomLanguages == null)
            {
                CustomLanguages = new List<KnownLanguages>();

                // Unknown automatically gets set - user doesn't mean to indicate it
                // but rather to add additional languages
                if (language != KnownLanguages.Unknown)
                    CustomLanguages.Add(KnownLanguages.Unknown);
            }

            // A duplicate throws instead of being ignored.
            if (CustomLanguages.Any(x => x == language))
                throw new Exception("Specified language was already added to the list: " + GetLanguageName(language));

            CustomLanguages.Add(language);
        }

        /// <summary>
        /// Returns the detected languages from a file.
        /// </summary>
        /// <param name="fileSpec"></param>
        ///
        /// <returns>Returns the detected languages. Returns 'Unknown' on failure to detect language.</returns>
        public LanguageRecognitionResult[] GetLanguagesFromFile(string fileSpec)
        {
            // Checked before reading, so a missing file raises FileNotFoundException carrying the
            // path.
            if (!File.Exists(fileSpec))
            {
                throw new FileNotFoundException("Unable to locate the specified file.", fileSpec);
            }

            // Reading stops soon after the size limit. GetLanguagesFromText then trims the text to
            // the exact limit.
            var content = ReadTextFile(fileSpec);

            return GetLanguagesFromText(content);
        }

        /// <summary>
        /// Analyzes a text for language content using Polyglot.
        ///
        /// Note this engine is not re-entrant/thread-safe.
        /// </summary>
        /// <param name="content"></param>
        ///
        /// <returns>Returns the detected languages</returns>
        public LanguageRecognitionResult[] GetLanguagesFromText(string content)
        {
            // One entry per language, accumulated across all blocks.
            var result = new List<LanguageRecognitionResult>();

            var text = content;
            // content must not be null.
            if (text.Length > MaximumAnalysisSizeBytes)
            {
                // cut down the string so we don't overload the R1 parser for a large lang content
                text = text.Substring(0, MaximumAnalysisSizeBytes);
            }

            // Fixed-size blocks, with a shorter last block. For example, 5000 characters with a
            // 2048 block size give blocks of 2048, 2048 and 904. The block size must be at least 1
            // for offset to advance. Empty text skips the loop and yields only the Unknown
            // placeholder.
            for (var offset = 0; offset < text.Length; offset += AnalysisBlockSizeBytes)
            {
                var textPart = "";
                if ((offset + AnalysisBlockSizeBytes) > text.Length)
                {
                    textPart = text.Substring(offset);
                }
                else
                {
                    textPart = text.Substring(offset, AnalysisBlockSizeBytes);
                }

                // Each block adds one hit to a single language, so HitCount is a number of blocks,
                // not of characters.
                AnalyzeText(textPart, result);
            }

            // Drops Unknown, ranks by hit count and caps the list at MaximumLanguages.
            return FilterOutLanguages(result).ToArray();
        }

        /// <summary>
        /// Determines language for a given file using the Polyglot Language Engine.
        /// </summary>
        /// <param name="fileSpec"></param>
        /// <param name="delimiter">delimiter added between multiple language results, followed by a space. Default is semicolon</param>
        /// <returns>string representation of the language.</returns>
        public string IdentifyLanguageFromFile(string fileSpec, string delimiter = ";")
        {
            var langResults = GetLanguagesFromFile(fileSpec);

            // Names are sorted alphabetically, so this string loses the hit-count ranking. The
            // delimiter gets a space appended: French and English with ";" give "English; French".
            return string.Join(delimiter + " ", langResults.OrderBy(x => x.Name).Select(x => x.Name));
        }

        /// <summary>
        /// Determines language for a given Text string using the Polyglot Language Engine.
        /// </summary>
        /// <param name="content">Content - text string.</param>
        /// <param name="delimiter">delimiter added between multiple language results, followed by a space. Default is semicolon</param>
        /// <returns>string representation of the language.</returns>
        public string IdentifyLanguageFromText(string content, string delimiter = ";")
        {
            var langResult = GetLanguagesFromText(content);
            // Same formatting as IdentifyLanguageFromFile.
            return string.Join(delimiter + " ", langResult.OrderBy(x => x.Name).Select(x => x.Name));
        }

        private void AnalyzeText(string text, List<LanguageRecognitionResult> matchedLanguages)
        {
            if (text.Length > 0)
            {
                var lang = R1(text, text.Length);
                // The returned int is cast as is. Under None, a value with no KnownLanguages
                // member is still counted, and its Name is then null.
                var langID = (KnownLanguages)lang;

                bool useLang = true;
                // Filtering happens per block before counting, so a block whose language fails the
                // filter adds no hit to any language.
                switch (FilterMode)
                {
                    case LanguageFilteringModes.Common:
                        // Unknown is not in CommonLanguages, so Unknown blocks are not counted in
                        // Common mode.
                        useLang = CommonLanguages.Any(i => i == langID);
                        break;
                    case LanguageFilteringModes.Custom:
                        // The list becomes non-empty once AddLanguageFilter has been called.
                        // Without that call, the first non-empty block throws.
                        if (CustomLanguages == null || CustomLanguages.Count < 1)
                        {
                            throw new Exception("Custom language list was choosen, but no languages were added to the list.");
                        }

                        useLang = CustomLanguages.Any(i => i == langID);
                        break;

                    // Every value is counted here, including Unknown, which FilterOutLanguages
                    // removes later.
                    case LanguageFilteringModes.None:
                        // no testing
                        break;
                }

                // Only count languages that pass the filter
                if (useLang)
                {
                    // Linear search, because the list holds at most one entry per language.
                    var matched = matchedLanguages.FirstOrDefault(item => item.Language == langID);

                    // matched - add or increase the count
                    if (matched == null)
                    {
                        matched = new LanguageRecognitionResult(langID);
                        matchedLanguages.Add(matched);
                    }
                    matched.HitCount++;
                }
            }
        }

        /// <summary>
        /// Filters out unknown languages and orders by hit count
        /// </summary>
        private List<LanguageRecognitionResult> FilterOutLanguages(List<LanguageRecognitionResult> matchedLanguages)
        {
            // OrderByDescending is stable, so languages with equal hits keep the order in which
            // they were first seen.
            var result = matchedLanguages.
                Where(c => c.Language != KnownLanguages.Unknown)
                .OrderByDescending(c => c.HitCount)
                .ToList();

            if (result.Count == 0)
            {
                // Placeholder with HitCount 0, so callers always get at least one result.
                result.Add(new LanguageRecognitionResult(KnownLanguages.Unknown));
            }

            // For example, 7 detected languages with MaximumLanguages 5 keep the 5 with the most
            // hits.
            return result.Take(MaximumLanguages).ToList();
        }

        private string ReadTextFile(string fileSpec)
        {
            var sb = new StringBuilder();
            string line;

            // File.OpenText reads the file as UTF-8.
            using (var file = File.OpenText(fileSpec))
            {
                while ((line = file.ReadLine()) != null)
                {
                    // Every line is re-terminated with Environment.NewLine, so the original line
                    // endings are not kept.
                    sb.Append(line + Environment.NewLine);

                    // Checked after appending, so the buffer can run past the limit by up to one
                    // line.
                    if (sb.Length > MaximumAnalysisSizeBytes)
                        break;
                }
            }

            return sb.ToString();
        }
    }
}
