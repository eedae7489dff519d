/*
 * Holds one inventory item's extracted text, either inline in Content or, when FileStorage is
 * true, as a path under a case folder. It returns that text with an optional size cap.
 * GetTextualContent decides which form applies, reads the file when needed and reports whether the
 * result was cut short. FilePath builds the file location from the same Content value.
 */
namespace IXVARO.EdaData.Contents;

using System.Diagnostics;
using System.IO;
using System.Text;

[DebuggerDisplay("{InventoryId} Size:{ContentSize}, File:{FileStorage}, Source:{Source}")]
public sealed class ContentItem
{
    /// <summary>
    /// InvalidContent is pinned to -1, so dtSearch and OCR take the implicit values 0 and 1.
    /// </summary>
    public enum ContentItemSources
    {
        InvalidContent = -1,
        dtSearch,
        OCR
    }

    #region Constants
    /// <summary>
    /// One CSS style element that sets a base font and an .alert box with danger and error
    /// variants, followed by an empty title element, with CRLF breaks embedded in the string.
    /// </summary>
    public const string ContentHtmlStyle = "<style type=\"text/css\">\r\n                html,body, table, td {color: #000; font: 11px tahoma;margin:3px;}\r\n                .alert {\r\n                  padding: 8px;\r\n                  margin-bottom: 20px;\r\n                  text-shadow: 0 1px 0 rgba(255, 255, 255, 0.5);\r\n                  background-color: #fcf8e3;\r\n                  border: 1px solid #fbeed5;\r\n                  -webkit-border-radius: 4px;\r\n                     -moz-border-radius: 4px;\r\n                          border-radius: 4px;\r\n                }\r\n\r\n                .alert h4 {\r\n                  margin: 0;\r\n                }\r\n\r\n                .alert-danger,\r\n                .alert-error {\r\n                  color: #b94a48;\r\n                  background-color: #f2dede;\r\n                  border-color: #eed3d7;\r\n                }\r\n\r\n                .alert-danger h4,\r\n                .alert-error h4 {\r\n                  color: #b94a48;\r\n                }\r\n             </style>\r\n            <title></title>";

    public const string HighlightedHtmlDocType = @"<!DOCTYPE html PUBLIC ""-//W3C//DTD HTML 4.01 Transitional//EN"" ""http://www.w3.org/TR/html4/loose.dtd"">";
    #endregion Constants

    #region Properties

    /// <summary>
    /// Holds the text itself or, when FileStorage is true, a path relative to the case home.
    /// </summary>
    public string Content { get; set; }

    /// <summary>
    /// Compared with the read limit to decide truncation, so the cap only works as intended when
    /// this matches the stored size.
    /// </summary>
    public long ContentSize { get; set; }

    public AnalyticsStatus? EmailThreadStatus { get; init; }

    public bool FileStorage { get; set; }

    public string Headers { get; init; }

    public int InventoryId { get; init; }

    public AnalyticsStatus? NearDupeStatus { get; init; }

    public ContentItemSources Source { get; set; }

    #endregion Properties

    public string FilePath(string caseHome)
    {
        // Path.Combine returns Content unchanged if it is already a rooted path.
        return Path.Combine(caseHome, this.Content);
    }

    public string GetTextualContent(string caseHome)
    {
        // A limit of 0 disables the cap, so the full text comes back and the truncation flag is
        // discarded.
        return this.GetTextualContent(caseHome, 0, out _);
    }

    public string GetTextualContent(string caseHome, int readByteLimit, out bool truncated)
    {
        // Truncation is decided from ContentSize alone, not from the text itself. With a limit of
        // 1000 and a ContentSize of 1500 the flag is true. With a ContentSize of 1000 it is false
        // and everything is returned.
        truncated = readByteLimit != 0 && this.ContentSize > readByteLimit;

        if (!this.FileStorage)
        {
            if (!truncated)
            {
                return this.Content;
            }

            // Takes at most the first readByteLimit characters of the stored string.
            return this.Content.Substring(0, System.Math.Min(readByteLimit, this.Content.Length));
        }

        var filePath = this.FilePath(caseHome);

        // A missing file raises FileNotFoundException with the path as its message, whether or not
        // the result would have been capped.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException(filePath);
        }

        if (!truncated)
        {
            // ReadAllText reads the whole file, detecting the encoding from a byte order mark and
            // otherwise using UTF-8.
            return File.ReadAllText(filePath);
        }

        // Capped read: a single Read call fills the buffer with up to readByteLimit bytes, which
        // are decoded as UTF-8, and the stream is disposed when the method returns.
        using var fileStream = File.OpenRead(filePath);
        var buffer = new byte[readByteLimit];
        fileStream.Read(buffer, 0, readByteLimit);
        return Encoding.UTF8.GetString(buffer);
    }
}
