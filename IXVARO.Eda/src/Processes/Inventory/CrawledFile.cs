/*
 * Holds one crawled file's record: location, size, attributes, timestamps, owning IDs, a UUID and
 * optional file-type results. The constructor runs Reset, so the UUID, directory and filename
 * start as empty strings rather than null.
 */
using System;

namespace IXVARO.Eda.Processes.Inventory
{
    public class CrawledFile
    {
        public CrawledFile()
        {
            Reset();
        }

        public int Attributes { get; set; }

        public DateTime Created { get; set; }

        public int CustodianId { get; set; }

        public string Directory { get; set; }

        public int DirectoryId { get; set; }

        public int FileCat { get; set; }

        public string Filename { get; set; }

        public long FileSize { get; set; }

        public int FileType { get; set; }

        public string FileTypeDesc { get; set; }

        public DateTime LastAccessed { get; set; }

        public DateTime LastMod { get; set; }

        public string MimeType { get; set; }

        public int SourceId { get; set; }

        public string Uuid { get; set; }

        /// <summary>
        /// Clears just the three string fields; IDs, size, dates and type data keep their values.
        /// </summary>
        public void Reset()
        {
            Uuid = string.Empty;
            Directory = string.Empty;
            Filename = string.Empty;
        }
    }
}
