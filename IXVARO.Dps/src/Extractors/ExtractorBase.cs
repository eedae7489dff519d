/*
 * Base for extractors that pull one item out of a source file by following the points of a
 * UriNavigator, caching the temp files that earlier extractions left on disk. A subclass calls
 * QueryCache first. If it finds the deepest point that already has a temp file, it resumes there
 * through ExtractUsingCache. Afterwards it calls UpdateCache to record any new temp files. Cache
 * keys are built from the provider and locator of every point before a given index, so only
 * navigators with the same path prefix share an entry. FlushCache deletes the cached temp files;
 * Dispose calls it after the subclass's Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DiscUtils;
using VELMELIA.GenUtils.Util;
using VELMELIA.Logging;
using IXVARO.Dps.ForensicImage;
using IXVARO.Dps.Mail;
using IXVARO.EdaCommon;

namespace IXVARO.Dps.Extractors
{
    public abstract class ExtractorBase : IDisposable
    {
        #region Declarations

        /// <summary>
        /// File system opened over a cached forensic-image temp file; it is kept while
        /// CurrentCacheFile stays the same and disposed when that changes or on Dispose.
        /// </summary>
        private DiscFileSystem _cacheFileSystem;

        #endregion

        #region Constructors

        public ExtractorBase()
        {
            CurrentCacheFile = "";
            Cache = new Dictionary<string, CacheItem>();
            FileName = "";
            CurrentItemKey = "";
            TempDirectory = Paths.EdaTempDir;
        }

        /// <summary>
        /// Maps a path-prefix key (see GenerateCacheItemKey) to the cached temp file reached at
        /// that point.
        /// </summary>
        protected virtual Dictionary<string, CacheItem> Cache { get; set; }
        protected ExpanderBase CacheExpander { get; set; }
        /// <summary>
        /// Temp file that CacheExpander and _cacheFileSystem were built for; it is empty until
        /// ExtractUsingCache first runs.
        /// </summary>
        protected string CurrentCacheFile { get; set; }

        #endregion

        #region Class Methods

        public virtual void FlushCache()
        {
            foreach (CacheItem cache in Cache.Values)
            {
                // Deletion failures are ignored, so one locked or missing file does not stop the
                // others from being deleted; the dictionary is cleared either way.
                try
                {
                    if (File.Exists(cache.TempFile))
                    {
                        File.Delete(cache.TempFile);
                    }
                }
                catch
                {
                }
            }

            Cache.Clear();
        }

        #endregion

        #region Properties

        public bool ExtractDxlWithMessageContent { get; set; }

        public string FileName { get; protected set; }

        public string CurrentItemKey { get; protected set; }

        public virtual string TempDirectory { get; set; }

        public virtual IEnumerable<string> Passwords { get; set; }

        public virtual PstIngestionTools PstIngestionTool { get; set; }

        #endregion

        #region Methods

        public abstract void Extract(string fileName, UriNavigator navigator);

        protected virtual CacheItem QueryCache(UriNavigator navigator)
        {
            if (Cache.Count == 0)
            {
                return null;
            }

            // Walks from the last point backwards, so the deepest cached point wins and the least
            // work is redone; an entry whose temp file is gone is passed over.
            foreach (UriPoint point in navigator.AsEnumerable().Reverse())
            {
                string cacheItemKey = GenerateCacheItemKey(navigator, point.Index);
                if (Cache.ContainsKey(cacheItemKey) &&
                    File.Exists(Cache[cacheItemKey].TempFile))
                {
                    return Cache[cacheItemKey];
                }
            }

            return null;
        }

        protected virtual void UpdateCache(UriNavigator navigator)
        {
            foreach (UriPoint point in navigator)
            {
                // Only points whose expansion left a temp file on disk are cached; an existing
                // entry for the same key is kept, not replaced.
                if (File.Exists(point.TempFile))
                {
                    string cacheItemKey = GenerateCacheItemKey(navigator, point.Index);
                    if (!Cache.ContainsKey(cacheItemKey))
                    {
                        var cache = new CacheItem(navigator, point);
                        Cache.Add(cache.Key, cache);
                    }
                }
            }
        }

        protected abstract void Close();

        protected virtual void ExtractUsingCache(ExpanderBase baseExpander, CacheItem cache, UriNavigator navigator)
        {
            // The sub-expander and any image file system are rebuilt only when switching to a
            // different cached temp file, so repeated hits on one file reuse them.
            if (cache.TempFile != CurrentCacheFile)
            {
                if (_cacheFileSystem != null)
                {
                    _cacheFileSystem.Dispose();
                    _cacheFileSystem = null;
                }
                CacheExpander.DisposeIfDisposable();
                CacheExpander = baseExpander.CreateSubExpander(cache.Provider, false);

                // Forensic images are read through a DiscFileSystem opened once per temp file,
                // instead of passing the file name to ExtractFile.
                if (CacheExpander is ForensicImageExpanderBase)
                {
                    _cacheFileSystem =
                        (CacheExpander as ForensicImageExpanderBase).GetDiscFileSystemFromImage(cache.TempFile, navigator);
                }
                CurrentCacheFile = cache.TempFile;
            }

            string fileName = cache.TempFile;
            // Moves the navigator to the cached point so the expander continues from there, with
            // the cached temp file as its input.
            navigator.CurrentPointIndex = cache.Index;
            if (CacheExpander is ForensicImageExpanderBase)
            {
                (CacheExpander as ForensicImageExpanderBase).ExtractFileViaFileSystem(_cacheFileSystem, navigator);
            }
            else
            {
                CacheExpander.ExtractFile(fileName, null, navigator);
            }
        }
        public virtual MessageContent ExtractMessageContent(string fileName, UriNavigator navigator)
        {
            // Extractors that can read message bodies override this; the base always throws.
            throw new NotImplementedException("ExtractMessageData is not implemented in this extractor");
        }

        #endregion

        #region Nested Type: CacheItem

        protected class CacheItem
        {
            public string TempFile { get; set; }

            public Expanders Provider { get; set; }

            public int Index { get; set; }

            public string Key { get; set; }

            public CacheItem(UriNavigator navigator, UriPoint point)
                : this()
            {
                Index = point.Index;
                Provider = point.Provider;
                TempFile = point.TempFile;
                Key = GenerateCacheItemKey(navigator, point.Index);
            }

            public CacheItem()
            {
                TempFile = "";
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when the garbage collector destroys the object.
        /// </summary>
        ~ExtractorBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Cleanup runs only from Dispose(); the finalizer path does nothing. The order is
            // Close, then the cache file system, then a forensic-image CacheExpander, and last the
            // cached temp files.
            if (disposing)
            {
                Close();

                if (_cacheFileSystem != null)
                {
                    _cacheFileSystem.Dispose();
                }

                if (CacheExpander != null)
                {
                    var cacheExpanderAsForensicImage = CacheExpander as ForensicImageExpanderBase;
                    if (cacheExpanderAsForensicImage != null)
                    {
                        cacheExpanderAsForensicImage.Dispose();
                    }
                }

                FlushCache();
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// The key for a point is the concatenated Provider:Locator pairs of every point before it,
        /// with no separators, and excludes the point itself. Example: for points PkExpander:3 and
        /// GzExpander:1, upToIndex 2 gives "PkExpander:3GzExpander:1", and upToIndex 0 gives an
        /// empty key.
        /// </summary>
        private static string GenerateCacheItemKey(UriNavigator navigator, int upToIndex)
        {
            var cacheItemKey = new StringBuilder();
            for (int i = 0; i < upToIndex; i++)
            {
                cacheItemKey.AppendFormat("{0}:{1}", navigator[i].Provider.ToString(), navigator[i].Locator.ToString());
            }

            return cacheItemKey.ToString();
        }

        #endregion Implementation
    }
}
