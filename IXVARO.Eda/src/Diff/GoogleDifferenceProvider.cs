using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Web.UI;

namespace IXVARO.Eda.Diff
{
    /// <summary>
    /// Difference provider which uses the google diff algorithm to create
    /// HTML based on the differences of two text based files.
    /// </summary>
    public class GoogleDifferenceProvider : IFileDifferenceProvider
    {
        /// <summary>
        /// This class never writes the header or the footer. Only the footer's length is used, as
        /// room reserved in the truncation check. The insert and delete classes styled here match
        /// the span classes that GetDiffHtml emits.
        /// </summary>
        public const string HtmlHeader =
                    @"<!DOCTYPE html>
                    <html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml\"">
                    <head>
                        <meta charset=""utf-8"" />
                        <title>IXVARO PreDiscovery Near Duplicate Viewer</title>
                        <style>
                            body {
                                font-family: Calibri;
                            }
                            

                            span.delete, span.insert {
                                color:red;
                            }

                            span.delete.selected, span.insert.selected {
                                background:#39f;
                                color:#fff !Important;
                            }

                            span.insert {
                                font-weight:600;
                            }

                            span.delete {
                                text-decoration:line-through;
                                font-weight:400;
                            }
                            
                            .main-content-container {
                                margin-left:10px;
                            }
                       </style>
                       </head>
                    <body><div id=""content-main"" class=""main-content-container"">";

        public const string HtmlFooter = "</div></body></html>";

        /// <summary>
        /// Seconds, passed to Diff_Timeout. When time runs out, diff-match-patch returns a coarser
        /// but still valid diff.
        /// </summary>
        private readonly float _timeout;

        /// <summary>
        /// Construct GoogleDifferenceProvider
        /// </summary>
        /// <param name="timeout">Indicate how long, in seconds, you wish to attempt to find the diff.</param>
        public GoogleDifferenceProvider(float timeout)
        {
            _timeout = timeout;
        }

        /// <summary>
        /// Perform a compare operation between the left and right file. 
        /// </summary>
        /// <param name="leftFile">
        /// File on the left which will be displayed on the left side
        /// of the output HTML.
        /// </param>
        /// <param name="rightFile">
        /// File on the right which will be displayed on the right side
        /// of the output HTML.
        /// </param>
        /// <param name="maxLength">
        /// Specify the maximum length of the diff. This
        /// is useful when a diff is expected to be too large.
        /// For instance, if we are generating a server side
        /// difference and we don't want it to be larger than width.
        /// If the difference results in a larger diff that this
        /// maximum length, then the output will be truncated.
        /// </param>
        public FileDifferences CompareFiles(string leftFile, string rightFile, int maxLength)
        {
            var result = new FileDifferences();
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                var leftContent = ReadToEnd(leftFile);
                var rightContent = ReadToEnd(rightFile);
                // CompareContent times itself, but the finally below overwrites that time so the
                // file reads are counted too.
                result = CompareContent(leftContent, rightContent, maxLength);
            }
            finally
            {
                stopwatch.Stop();
                result.ElapsedTime = stopwatch.Elapsed;
            }
            return result;
        }

        /// <summary>
        /// Writes pretty Html to the file on disks.
        /// </summary>
        public void WriteToDisk(string leftFile, string rightFile, string outFile)
        {
            var leftContent = ReadToEnd(leftFile);
            var rightContent = ReadToEnd(rightFile);

            using (var fs = new FileStream(outFile, FileMode.Create))
            {
                // A maxLength of 0 turns truncation off, so every span is written.
                PretifyHtmlToStream(GetDiffs(leftContent, rightContent), fs, maxLength: 0);
            }
        }

        /// <summary>
        /// Perform a compare operation between the left and right file.
        /// </summary>
        /// <param name="leftContent">
        /// Content of the left compare.
        /// </param>
        /// <param name="rightContent">
        /// Content of the right compare.
        /// </param>
        /// <param name="maxLength">
        /// Specify the maximum length of the diff. This
        /// is useful when a diff is expected to be too large.
        /// For instance, if we are generating a server side
        /// difference and we don't want it to be larger than width.
        /// If the difference results in a larger diff that this
        /// maximum length, then the output will be truncated.
        /// </param>
        public FileDifferences CompareContent(string leftContent, string rightContent, int maxLength)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var result = new FileDifferences();
            try
            {
                var differences = GetDiffs(leftContent, rightContent);

                // Counted before rendering, because truncation trims diff text in place on these
                // same Diff objects.
                result.TotalDiffCount = differences.Count(r => r.operation != Operation.EQUAL);

                using (var memoryStream = new MemoryStream())
                {
                    var stats = PretifyHtmlToStream(differences, memoryStream, maxLength);
                    result.IsTruncated = stats.IsTruncated;
                    result.VisibleDiffCount = stats.VisibleDiffs;

                    // Disposing the reader also closes the memory stream, so nothing may use it
                    // after this block.
                    using (var sr = new StreamReader(memoryStream))
                    {
                        // Rewinding is required because the writer left the position at the end of
                        // the stream.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        result.Html = sr.ReadToEnd();
                    }
                }
            }
            finally
            {
                stopwatch.Stop();
                result.ElapsedTime = stopwatch.Elapsed;
            }
            return result;
        }

        /// <summary>
        /// Get the diffs from the left and right content.
        /// </summary>
        /// <returns>Collection of diff operation result.</returns>
        private IEnumerable<Diff> GetDiffs(string leftContent, string rightContent)
        {
            var diff = new DiffMatchPatch.diff_match_patch { Diff_Timeout = _timeout };

            var found = diff.diff_main(leftContent, rightContent);
            // Merges short equalities into the surrounding edits, so changes read as whole words
            // rather than scattered characters.
            diff.diff_cleanupSemantic(found);
            // the package's diffs as this project's Diff (same operation names)
            var result = found.Select(d => new Diff((Operation)Enum.Parse(typeof(Operation), d.operation.ToString()), d.text)).ToList();

            // Inserts and deletes that are only whitespace are dropped, so they are neither
            // highlighted nor counted. Equal segments are always kept so the shared text stays
            // whole.
            return
                result.Where(d => d.operation == Operation.EQUAL || !string.IsNullOrWhiteSpace(d.text));
        }

        private static PrettyHtmlStats PretifyHtmlToStream(IEnumerable<Diff> differences, Stream stream, int maxLength)
        {
            var truncated = false;
            // Not disposed, so the caller's stream stays open. It defaults to UTF-8.
            var streamWriter = new StreamWriter(stream);
            var diffCtr = 0;
            foreach (var diff in differences)
            {
                // A maxLength of zero or less disables truncation.
                if (maxLength > 0)
                {
                    //Have we already exceeded the maximum allowed length?
                    if (streamWriter.BaseStream.Length > maxLength)
                    {
                        truncated = true;
                        break;
                    }

                    //Will the next set of text push us over the limit?
                    //If so, trim it to the exact length. 
                    var len = streamWriter.BaseStream.Length + diff.text.Length;
                    // The stream length in bytes is compared with raw character counts, and
                    // encoding and markup are not counted, so the limit is approximate. For
                    // example, with 900 bytes written, maxLength 1000 and a 150-character text,
                    // the text is trimmed to 100 characters.
                    if (len + HtmlFooter.Length >= maxLength)
                    {
                        var remaining = Math.Max(0L, maxLength - streamWriter.BaseStream.Length);
                        // This mutates the shared Diff object.
                        diff.text = diff.text.Substring(0, Convert.ToInt32(Math.Min(diff.text.Length, remaining)));
                        truncated = true;
                    }
                }
                streamWriter.WriteLine(GetDiffHtml(diff, ref diffCtr));
                // Flushing after each write keeps BaseStream.Length current for the next limit
                // check.
                streamWriter.Flush();

                // A trimmed segment is the last one written.
                if (truncated)
                {
                    break;
                }
            }

            streamWriter.Flush();

            return new PrettyHtmlStats
            {
                IsTruncated = truncated,
                VisibleDiffs = diffCtr
            };
        }

        private static string GetDiffHtml(Diff diff, ref int diffCtr)
        {
            using (var sw = new StringWriter())
            {
                using (var html = new HtmlTextWriter(sw))
                {
                    // The & must be replaced first, or the & in &lt; and &gt; would be encoded
                    // twice. Only Environment.NewLine becomes a line break, and each tab becomes
                    // four non-breaking spaces.
                    var encodedText = diff.text
                                          .Replace("&", "&amp;")
                                          .Replace("<", "&lt;")
                                          .Replace(">", "&gt;")
                                          .Replace(Environment.NewLine, "<br />" + Environment.NewLine)
                                          .Replace("\t", "&nbsp;&nbsp;&nbsp;&nbsp;");
                    switch (diff.operation)
                    {
                        case Operation.INSERT:
                        case Operation.DELETE:
                            // Only inserts and deletes are numbered, so the ids run diff-1 up to
                            // the visible diff count.
                            diffCtr++;
                            html.AddAttribute(HtmlTextWriterAttribute.Id, "diff-" + diffCtr);
                            html.AddAttribute(HtmlTextWriterAttribute.Class,
                                              diff.operation.ToString().ToLower());
                            html.RenderBeginTag(HtmlTextWriterTag.Span);
                            html.Write(encodedText);
                            html.RenderEndTag();
                            break;
                        case Operation.EQUAL:
                            html.RenderBeginTag(HtmlTextWriterTag.Span);
                            html.Write(encodedText);
                            html.RenderEndTag();
                            break;
                    }
                }
                return sw.ToString();
            }
        }

        [ExcludeFromCodeCoverage]
        private static string ReadToEnd(string path)
        {
            // Checked up front so the exception carries the missing path.
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found.", path);
            }

            using (var fs = new StreamReader(path))
            {
                return fs.ReadToEnd();
            }
        }
    }

    internal class PrettyHtmlStats
    {
        public bool IsTruncated { get; set; }
        public int VisibleDiffs { get; set; }
    }
}
