/*
 * Post-processes highlighted document HTML: it strips font tags, turns field comment markers in
 * the data card table into bold labels, closes page-break paragraphs and works out how many hits
 * are visible. SetOutputFile rewrites the data card at the end of a file on disk, and SetContent
 * rewrites an in-memory string. Both go through FormatFieldNames. HitCount must be set before
 * SetContent, because LastVisibleHit is derived from it.
 */
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using VELMELIA.GenUtils;
using VELMELIA.GenUtils.Extensions;
using IXVARO.EdaData.Indexing;

namespace IXVARO.Eda.Search
{
    public class HighlightedResult
    {
        private const string PageBreaks = @"<p style=""page-break-before:always; border-top-style: dashed; border-top-width:thin; color:silver; "">";

        #region Properties
        public string Content { get; private set; }
        public int HitCount { get; set; }
        public bool Truncated { get; private set; }
        public int LastVisibleHit { get; private set; }
        public string OutputFile { get; private set; }
        #endregion

        #region Methods
        public void SetOutputFile(string outputFile, StringDictionary fields)
        {
            OutputFile = outputFile;

            if (fields == null) { return; }

            // the datacard is found at the end of the file, so we'll be reading the output file backwards until we find it
            using (FileStream f = new FileStream(outputFile, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                // Reads ever larger tails of the file, 4096 bytes more on each pass, until one
                // holds the data card table. For a 10000-byte file the passes read 4096 and then
                // 8192 bytes. 12288 exceeds the length, so the loop ends there. A file under 4096
                // bytes is never scanned.
                for (int i = 4096; i <= f.Length; i += 4096)
                {
                    // seek last n bytes (4096 going up in intervals of 4096, so we're looking for the datacard)
                    f.Seek(-i, SeekOrigin.End);
                    var buffer = new byte[i];
                    f.Read(buffer, 0, buffer.Length);
                    var content = Encoding.UTF8.GetString(buffer);

                    if (content.Contains("<table", System.StringComparison.InvariantCultureIgnoreCase) && content.Contains("<!-- field:"))
                    {
                        // Cuts the scanned tail off the file and then writes its reformatted text.
                        // Returning right away stops any further pass over the changed file.
                        f.SetLength(f.Length - i);
                        content = FormatFieldNames(content);
                        f.Write(Encoding.UTF8.GetBytes(content), 0, Encoding.UTF8.GetByteCount(content));
                        return;
                    }
                }
            }
        }

        private string FormatFieldNames(string content)
        {
            // remove font tags
            content = Regex.Replace(content, @"<Font face=""Tahoma"" size=""2"">", "");
            content = Regex.Replace(content, @"</Font>", "");

            // Each stored field's marker "</td><td><!-- field: X -->" becomes a bold "X: " label
            // that closes the preceding cell.
            foreach (var field in IndexerItem.GetStoredFields())
            {
                var searchExp = $"</td><td><!-- field: {field} -->";
                var replaceExp = $"<b>{field}: </b></td><td>";
                content = Regex.Replace(content, searchExp, replaceExp);
            }

            return content;
        }

        public void SetContent(string content, StringDictionary fields, bool truncated)
        {
            // Without fields, the content is stored unchanged, and Truncated and LastVisibleHit
            // keep their earlier values.
            if (fields == null) { this.Content = content; return; }

            Truncated = truncated;
            content = FormatFieldNames(content);


            // Adding the closing tag leaves each page-break paragraph empty, so the content that
            // follows is no longer inside the styled paragraph.
            if (content.Contains(PageBreaks, System.StringComparison.InvariantCultureIgnoreCase)) { content = content.Replace(PageBreaks, @"<p style=""page-break-before:always; border-top-style: dashed; border-top-width:thin; color:silver; ""></p>"); }
            Content = content;

            // A hit__last marker means every hit made it into the content.
            if (content.Contains("\"hit__last\""))
            {
                LastVisibleHit = HitCount;
                return;
            }

            // Otherwise the first missing hit_N marker ends the visible range. With HitCount 5 and
            // markers hit_1 to hit_3, N=4 is missing and LastVisibleHit becomes 3. If every marker
            // is present, LastVisibleHit stays as it was.
            for (int i = 1; i <= HitCount; i++)
            {
                if (!Content.Contains(string.Format("\"hit_{0}\"", i)))
                {
                    LastVisibleHit = i - 1;
                    return;
                }
            }

        }
        #endregion

    }
}
