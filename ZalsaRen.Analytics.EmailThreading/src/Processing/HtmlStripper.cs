/*
 * Converts HTML to plain text with a fixed sequence of regex passes. Comments and doctype are
 * removed first, then whole head, title, style, script and map blocks with their content. Opening
 * table tags become tabs, void elements such as br or img become newlines, all remaining tags are
 * dropped, and entities are decoded last. Input longer than the chunk limit is first split on
 * those whole blocks and each part is stripped recursively. If that leaves a single part, the
 * input is cut into chunks whose boundaries are moved to avoid falling inside a tag.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalsaRen.Analytics.EmailThreading.Processing
{
    /// <summary>
    /// This class converts HTML into plain text.
    /// </summary>
    internal static class HtmlStripper
    {
        /// <summary>
        /// 0xA000 is 40960; inputs of at most this length are stripped in one pass.
        /// </summary>
        private const int MaximumChunkLength = 0xA000; //40K characters

        /// <summary>
        /// Without the optional slash only opening table tags become tabs; their closing tags are
        /// removed later by the generic pass.
        /// </summary>
        private static readonly Regex ReplaceWithSpaceTags = CreateTagRegex("t(?:able|d|h|r)", false);
        private static readonly Regex EmptyTags = CreateTagRegex("(?:area|br|hr|frame|iframe|img|meta)", true);
        /// <summary>
        /// Singleline lets the lazy match span line breaks, so each comment ends at its first
        /// closing marker.
        /// </summary>
        private static readonly Regex CommentsAndDoctype = CreateRegex("<!(?:--.*?--|doctype.*?)>");
        private static readonly Regex ExtentTag = CreateExtentRegex("head", "title", "style", "script", "map");
        /// <summary>
        /// Matches any opening or closing tag with a word name and optional attributes.
        /// </summary>
        private static readonly Regex Generic = CreateTagRegex(@"\w+", true);

        private static Regex CreateRegex(string pattern)
        {
            return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        }

        private static Regex CreateExtentRegex(params string[] tags)
        {
            // For "style" this yields "style.*?</style", and the alternatives are wrapped as
            // "<(?:...)\s*>" so a whole block from its opening tag to its closing tag is matched.
            var start = tags.Select(t => string.Format("{0}.*?</{0}", t));

            return CreateRegex(string.Format("<(?:{0})\\s*>", string.Join("|", start)));
        }
        
        private static Regex CreateTagRegex(string tagDescription, bool includeClose=true)
        {
            // A value is a quoted string without '>' or an unquoted run of the listed characters.
            const string valueRegex = "(?:\"[^>\"]*\"|'[^>']*'|[-\\w:;,\\./#=&_\\?@\\(\\)\\+%!\\*]*)";
            string attributeRegex = string.Format(@"[-\w:]+(?:={0})?", valueRegex);
            string attributeZeroOrMoreRegex = string.Format(@"(?:\s+{0})*", attributeRegex);
            string closeSlash = includeClose ? "/?" : "";

            // For "br" with the close slash this matches "<br>", "</br>", "<br/>" and "<br class=x
            // />".
            return CreateRegex(string.Format(@"<{0}{1}{2}\s*/?>", closeSlash, tagDescription, attributeZeroOrMoreRegex));
        }

        /// <summary>
        /// Converts HTML into plain text.
        /// </summary>
        /// <param name="input">The HTML input to convert.</param>
        /// <returns>The plain text version of the input.</returns>
        public static string StripHtml(string input)
        {
            if (input.Length <= MaximumChunkLength)
            {
                return DoStripHtml(input);
            }
            return StripHtmlPiecewise(input);
        }

        private static string DoStripHtml(string text)
        {
            text = StripTag(text, CommentsAndDoctype);
            text = StripTag(text, ExtentTag);
            text = ReplaceTag(text, ReplaceWithSpaceTags, "\t");
            text = ReplaceTag(text, EmptyTags, System.Environment.NewLine);
            text = StripTag(text, Generic);
            // Entities are decoded last so a decoded "&lt;" cannot be mistaken for a tag by the
            // earlier passes.
            return WebUtility.HtmlDecode(text);
        }

        private static string StripHtmlPiecewise(string input)
        {
            // The pattern has no capture groups, so Split discards the matched blocks themselves;
            // blank parts are dropped as well.
            var extentMatches = ExtentTag.Split(input).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            // One remaining part means recursing would not shrink the work, so the original input
            // is cut into chunks instead.
            if (extentMatches.Count==1)
            {
                return DoStripHtmlPiecewise(input);
            }
            // Each part goes back through StripHtml, so a part still over the limit is split
            // again; no parts yields an empty string.
            var outputs = extentMatches.Select(StripHtml);
            return string.Join("", outputs);
        }

        private static string DoStripHtmlPiecewise(string input)
        {
            var stripped = new StringBuilder();
            var pieces = GetPieces(input);
            foreach (string piece in pieces)
            {
                stripped.Append(DoStripHtml(piece));
            }
            return stripped.ToString(); 
        }

        private static System.Collections.Generic.IEnumerable<string> GetPieces(string input)
        {
            var ranges = GetSafeRanges(input);
            int startIndex = 0;
            while(startIndex<input.Length)
            {
                // Aims for a piece of exactly the chunk length, e.g. starting at 0 the ideal end
                // is 40959.
                int desiredEnd = startIndex + MaximumChunkLength - 1;
                //does the ideal end fall outside every safe range?
                if(!ranges.Any(x=>x.Item1<=desiredEnd && x.Item2>=desiredEnd))
                {
                    //find the last safe range ending before the ideal end
                    var priorRange = ranges.LastOrDefault(x => x.Item2 <= desiredEnd && x.Item2>startIndex);
                    if (priorRange != null)
                    {
                        desiredEnd = priorRange.Item2;
                    }
                    else
                    {
                        // The Item2 >= Item1 test skips empty ranges left where '<' directly
                        // follows '>'.
                        var laterRange = ranges.FirstOrDefault(x => x.Item1 >= startIndex && x.Item2 >= x.Item1);
                        if (laterRange!=null)
                        {
                            desiredEnd = laterRange.Item1;
                        }
                        else
                        {
                            // No safe range ahead, so everything that remains becomes one final
                            // piece.
                            desiredEnd = input.Length - 1;
                        }
                    }
                }
                yield return input.Substring(startIndex, desiredEnd - startIndex + 1);
                startIndex = desiredEnd + 1;
            }
        }

        private static System.Collections.Generic.List<System.Tuple<int, int>> GetSafeRanges(string input)
        {
            // Holds the index of the latest '>'; starting at -1 makes the first range begin at 0.
            int lastSafeCharacter = -1;
            bool insideTag = false;
            var ranges = new System.Collections.Generic.List<System.Tuple<int, int>>();
            for (int i = 0; i < input.Length;i++ )
            {
                if(input[i]=='<')
                {
                    // A '<' already inside a tag opens no new range.
                    if (!insideTag)
                    {
                       // For "ab<i>cd" this adds (0,1) at the '<'; the range is empty when '<' is
                       // at index 0 or right after '>'.
                       ranges.Add(new System.Tuple<int,int>(lastSafeCharacter+1,i-1));
                    }
                    insideTag = true;
                }
                // Any '>' ends the tag state, even with no '<' before it.
                if (input[i] == '>')
                {
                    lastSafeCharacter = i;
                    insideTag = false;
                }
            }
            // Text after the last '>' counts as safe only when no tag is left open; for "ab<i>cd"
            // this adds (5,6).
            if (!insideTag)
            {
                ranges.Add(new System.Tuple<int, int>(lastSafeCharacter + 1, input.Length - 1));
            }
            return ranges;
        }

        private static string StripTag(string input, Regex expression)
        {
            return expression.Replace(input, string.Empty);
        }

        private static string ReplaceTag(string input, Regex expression, string replacement)
        {
            return expression.Replace(input, replacement);
        }
    }
}
