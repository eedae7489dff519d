/*
 * Reads an OPT file or stream into main pages, each with the additional page lines that follow it,
 * and stores each main page in the shared combinedRecords dictionary under its PageId. Lines that
 * OptPageData.Create rejects are skipped. The two counters feed TotalPageCount, which reports
 * either the number of parsed lines or the sum of the main pages' own page counts.
 */
using VELMELIA.LoadFileParser.DataObjects;
using VELMELIA.LoadFileParser.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace VELMELIA.LoadFileParser
{
    public class OptFileParser : IOptFileParser
    {
        /// <summary>
        /// These counters are reset at the start of each parse, so they hold the totals of the
        /// current file only.
        /// </summary>
        private long totalProcessedPageCount = 0;
        private long totalParsedPageCount = 0;

        public string ErrorMessage { get; private set; } = string.Empty;

        public IReadOnlyCollection<OptPageData> OptPages { get; private set; }
            = new List<OptPageData>();

        public long TotalPageCount
        {
            get
            {
                if (!OptPages.Any())
                {
                    return 0;
                }

                // If any page has additional lines, each parsed line counts as one page; otherwise
                // the OptPageCount values of the main pages are summed. Example: counts 2, 1 and 4
                // give 7, while two main lines with three additional lines give 5.
                return OptPages.Any(p => p.HasAdditionalPages) ? totalProcessedPageCount : totalParsedPageCount;
            }
        }

        public bool ParseFile(string optFilePath, IDictionary<string, CombinedRecordData> combinedRecords)
        {
            // Validate file path exists.
            if (!FileValidator.ValidateFile(optFilePath, out var detectedEncoding))
            {
                ErrorMessage = $"Unable to validate OPT file in path '{optFilePath}'.";
                return false;
            }

            var lines = File.ReadAllLines(optFilePath, FileValidator.ToEncoding(detectedEncoding));
            GetOptPages(lines, combinedRecords);
            return true;
        }

        public bool ParseFile(Stream optFileStream, IDictionary<string, CombinedRecordData> combinedRecords)
        {
            var detectedEncoding = FileValidator.GetEncoding(optFileStream);
            var lines = new List<string>();

            using (var sr = new StreamReader(optFileStream, FileValidator.ToEncoding(detectedEncoding)))
            {
                while (sr.Peek() >= 0)
                {
                    lines.Add(sr.ReadLine() ?? string.Empty);
                }

                GetOptPages(lines, combinedRecords);
                return true;
            }
        }
        private void GetOptPages(IEnumerable<string> lines,
            IDictionary<string, CombinedRecordData> combinedRecords)
        {
            var newOptPages = new List<OptPageData>();
            totalProcessedPageCount = 0;
            totalParsedPageCount = 0;

            foreach (var line in lines)
            {
                var newOptPage = OptPageData.Create(line, out var isMain);
                if (newOptPage == null) continue;

                totalProcessedPageCount++;
                if (isMain)
                {

                    newOptPages.Add(newOptPage);
                }
                else
                {
                    // A non-main line needs a main page before it; Last throws on an empty list
                    // when the first parsed line is not main.
                    newOptPages.Last().AddAdditionalPage(newOptPage);
                }
            }

            OptPages = newOptPages;

            foreach (var optPage in newOptPages)
            {
                totalParsedPageCount += optPage.OptPageCount;
                var pageId = optPage.PageId;

                // A repeated PageId replaces the OptData of the existing record, so only the last
                // page with that id stays there, while OptPages keeps all of them.
                if (combinedRecords.ContainsKey(pageId))
                {
                    combinedRecords[pageId].AddOptPage(optPage);
                }
                else
                {
                    var newCombinedRecordData = new CombinedRecordData();
                    newCombinedRecordData.AddOptPage(optPage);
                    combinedRecords.Add(pageId, newCombinedRecordData);
                }
            }
        }
    }
}
