/*
 * Callback surface for a directory crawl: start, directory changes, each crawled file with size,
 * attributes and timestamps, errors, and completion. It also holds the cancellation flag and a
 * per-directory filter query.
 */
using System;

namespace IXVARO.Eda.Processes.Inventory.Crawlers
{
    public interface ICrawler
    {
        bool CancelCrawl { get; }
        void CrawlComplete();
        void CrawlError(Win32CrawlException crawlException);
        void CrawlStarted(string directory);
        void DirectoryChange(string directoryName);
        void FileCrawled(string directory, string filename, long size, int attributes, DateTime created, DateTime lastWrite, DateTime lastAccessed);
        bool IsDirectoryFiltered(string directory);
    }
}
