/*
 * Turns a source file and its category into a IXVARO source id within one session.
 * GetIxvaroSourceId picks a source type from the category, or from a '?' in the path, then for
 * mail stores, archives and UFDR splits the file into its containing folder and file name.
 * GetEdSource looks the combined, lower-cased key up in a cache and creates the source through the
 * case source manager on a miss. The cache loads lazily from sources already persisted for the
 * session and is reloaded once when creation reports a duplicate name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXVARO.FileIdentification;
using IXVARO.Eda.Processes.Export.IxvaroDirect.Interop;
using IXVARO.IxvaroInterop;
using IXVARO.IxvaroInterop.EdSessions;
using IXVARO.IxvaroInterop.EdSources;

namespace IXVARO.Eda.Processes.Export.IxvaroDirect
{
    /// <summary>
    /// Maps EDA source files to IXVARO source ids for one session, caching sources by lower-cased
    /// combined path and filename.
    /// </summary>
    public class IxvaroSessionSourceManager : IIxvaroSessionSourceManager
    {
        private readonly EdSession _edSession;
        private readonly IIxvaroCaseSourceManager _ixvaroCaseSourceManager;

        /// <summary>
        /// Keyed by GetSourceKey; when two persisted sources share a key, the first one loaded
        /// stays in the cache.
        /// </summary>
        private readonly IDictionary<string, EdSource> _sourceCache = new Dictionary<string, EdSource> { };

        public IxvaroSessionSourceManager(EdSession edSession, IIxvaroCaseSourceManager ixvaroCaseSourceManager)
        {
            _edSession = edSession;
            _ixvaroCaseSourceManager = ixvaroCaseSourceManager;
        }

        public int GetIxvaroSourceId(string sourceFile, string sourcePath, FileCategory sourceCat)
        {
            try
            {
                EnsureCacheLoaded();

                // By default the caller's sourcePath is used with no file name, so the key is the
                // path alone.
                var path = sourcePath;
                string filename = null;
                
                var sourceType = GetIxvaroSourceType(sourceCat, sourceFile);
                if (IsValidForContainerPath(sourceType, sourceCat))
                {
                    // for MailStore and Archives IXVARO's sourcePath must equal the filePath up to the containing filename
                    var lastSlashPos = sourceFile.LastIndexOf(Path.DirectorySeparatorChar);
                    // Only a separator after index 0 triggers a split; with a backslash separator
                    // "C:\Mail\box.pst" gives path "C:\Mail" and filename "box.pst", while a name
                    // with no separator keeps sourcePath and a null filename.
                    if (lastSlashPos > 0)
                    {
                        path = sourceFile.Substring(0, lastSlashPos);
                        filename = sourceFile.Substring(lastSlashPos + 1, sourceFile.Length - lastSlashPos - 1);
                    }
                }

                return GetEdSource(path, filename, sourceType).Id;
            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace; nothing is handled
                // here.
                throw;
            }
        }

        private void EnsureCacheLoaded(bool forceReload = false)
        {
            // An empty cache counts as not loaded, so a session with no persisted sources queries
            // the case manager on each call until one source is cached.
            if (_sourceCache.Keys.Count > 0 && !forceReload)
                return;

            foreach(var source in _ixvaroCaseSourceManager.GetSourcesForSession(_edSession))
            {
                var key = GetSourceKey(source.SourcePath, source.SourceFilename);
                // Entries already present are kept, so a forced reload only adds keys that are
                // missing.
                if (!_sourceCache.ContainsKey(key))
                {
                    _sourceCache.Add(key, source);
                }
            }
        }

        private EdSource GetEdSource(string path, string filename, IxvaroSourceType sourceType)
        {
            EnsureCacheLoaded();    // first load what has already been persisted

            var key = GetSourceKey(path, filename);
            if (!_sourceCache.ContainsKey(key))
            {
                try
                {
                    var edSource = _ixvaroCaseSourceManager.CreateSource(_edSession, path, filename, sourceType);
                    // The new source is cached under the same key the lookup used, so later calls
                    // for this path and file reuse it without another create.
                    _sourceCache.Add(key, edSource);
                }
                catch (DuplicateNameException)
                {
                    // A duplicate-name exception occurs when the source exists in the session's case database;
                    // however, the volume has been repositioned or moved to a different volume.
                    // We'll need to reload the cache to get the source.
                    EnsureCacheLoaded(true);

                    // If the reload still lacks the key, a KeyNotFoundException carrying the key
                    // is thrown rather than returning a wrong source.
                    if (!_sourceCache.ContainsKey(key))
                    {
                        throw new KeyNotFoundException(key);
                    }
                }
            }

            return _sourceCache[key];
        }

        private IxvaroSourceType GetIxvaroSourceType(FileCategory parentCat, string sourceFile)
        {
            switch (parentCat)
            {
                case FileCategory.OutlookStore:
                    return IxvaroSourceType.OutlookMailStore;
                case FileCategory.LotusNotesStore:
                    return IxvaroSourceType.LotusMailstore;
                default:
                    // Outside Outlook and Lotus stores, a '?' marks a nested item:
                    // "C:\Data\a.zip?b.doc" becomes FileCollection and "C:\Data\b.doc" becomes
                    // EdocFolder. A null sourceFile throws here.
                    if (!sourceFile.Contains("?"))
                    {
                        return IxvaroSourceType.EdocFolder;
                    }
                    else
                    {
                        return IxvaroSourceType.FileCollection;
                    }
            }
        }

        private string GetSourceKey(string path, string filename)
        {
            // Combining with "" leaves the path as is, and ToLower uses the current culture:
            // ("C:\Mail", "Box.PST") gives "c:\mail\box.pst".
            return Path.Combine(path, filename ?? "").ToLower();
        }

        private bool IsValidForContainerPath(IxvaroSourceType sourceType, FileCategory sourceCat)
        {
            // True for either mail store type, or for any archive or UFDR category whatever source
            // type was chosen.
            return sourceType.Equals(IxvaroSourceType.OutlookMailStore) ||
                   sourceType.Equals(IxvaroSourceType.LotusMailstore) ||
                   sourceCat.IsArchive() ||
                   sourceCat.IsUfdr();
        }
    }
}
