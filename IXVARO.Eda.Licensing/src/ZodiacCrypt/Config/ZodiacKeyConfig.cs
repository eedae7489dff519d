using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Eda.Licensing.ZodiacCrypt.Config
{
    /// <summary>
    ///     Implementation of the IKeyConfig interface for the Zodiac algorithm.
    /// </summary>
    public class ZodiacKeyConfig : IKeyConfig
    {
        /// <summary>
        ///     Default constructor.
        /// </summary>
        public ZodiacKeyConfig()
        {
            // Valid char codes are: & - . / = @ \ _ <space> and 0-9, A-Z, a-z
            var charCodes = new List<int> {38, 45, 46, 47, 61, 64, 92, 95, 32};

            // 9 symbols, 10 digits and 26 letters of each case give 71 characters. Order matters,
            // because KeyGenerator picks characters by index into this sequence.
            for (int code = 48; code <= 57; code++)

            {
                charCodes.Add(code);
            }

            for (int code = 65; code <= 90; code++)

            {
                charCodes.Add(code);
            }

            for (int code = 97; code <= 122; code++)

            {
                charCodes.Add(code);
            }

            // Select is deferred, so charCodes is projected again on every enumeration.
            ValidCharacters = charCodes.Select(i => (char) i);
        }

        /// <summary>
        ///     The valid characters, which are: &amp; - . / = @ \ _ &lt;space&gt; and 0-9, A-Z, a-z
        /// </summary>
        public IEnumerable<char> ValidCharacters { get; }

        /// <summary>
        ///     The key length of the algorithm.
        /// </summary>
        public int KeyLength => 16;
    }
}
