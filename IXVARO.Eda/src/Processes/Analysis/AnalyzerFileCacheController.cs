/*
 * Copies or moves a document's extracted content file and its container file into two cache trees,
 * each split into numbered subfolders that hold a bounded number of files. CopyResourcesIfRequired
 * decides which files to send. BuildCacheFilePath picks the destination and subfolder, keeping a
 * separate folder counter for each tree. CopyFileToCacheLocation does the file work on a
 * background task and raises Pulse every half second while it runs. ContainerStorageLocation,
 * ContentStorageLoc and NumDocsPerFolder feed every path built here.
 */
using System.IO;
using IXVARO.Dps;
using System.Linq;
using System.Threading.Tasks;
using VELMELIA.GenUtils.Windows;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Analysis
{
    public class AnalyzerFileCacheController
    {
        /// <summary>
        /// A value of -1 means the subfolder number has not yet been read from disk.
        /// </summary>
        private int _containerSubFolder = -1;
        private int _contentSubFolder = -1;

        public event ExpanderBase.PulseDelegate Pulse;
        
        public string ContainerStorageLocation { get; set; }
        public string ContentStorageLoc { get; set; }
        public int NumDocsPerFolder { get; set; }

        public void CopyResourcesIfRequired(DpsDocument doc)
        {
            if (doc.IsContentInStorage)
            {
                // Content files are moved, and ContentStorage is repointed at the cached file.
                doc.ContentStorage = CopyToContentCache(doc, doc.ContentStorage, true);
            }

            // Container files already under the container cache root are left in place. Others are
            // copied, not moved, and a missing source only logs a warning.
            if (!string.IsNullOrEmpty(doc.CachedContainerPath) && !doc.CachedContainerPath.StartsWith(ContainerStorageLocation))
            {
                if (!doc.CachedContainerPath.Exists())
                {
                    Log.Warning($"Cannot find file to move to cache - {nameof(doc.CachedContainerPath)}=[{doc.CachedContainerPath}] {nameof(doc.Uuid)}=[{doc.Uuid}] Filetitle=[{doc.FileTitle}]");
                    return;
                }

                doc.CachedContainerPath = CopyToContainerCache(doc, doc.CachedContainerPath, false);
            }
        }

        public string CopyToContainerCache(DpsDocument doc, string sourceFile, bool moveFile)
        {
            var dest = BuildCacheFilePath(doc, ContainerStorageLocation, ref _containerSubFolder);

            CopyFileToCacheLocation($"{nameof(CopyToContainerCache)}", doc.CompositeName, sourceFile, dest, moveFile);

            return dest;
        }

        public string CopyToContentCache(DpsDocument doc, string sourceFile, bool moveFile)
        {
            var dest = BuildCacheFilePath(doc, ContentStorageLoc, ref _contentSubFolder);

            // Compared exactly against the lowercased destination. CopyFileToCacheLocation repeats
            // the check, ignoring case.
            if (!doc.ContentStorage.Equals(dest))
            {
                CopyFileToCacheLocation($"{nameof(CopyToContentCache)}", doc.CompositeName, sourceFile, dest, moveFile);
            }

            return dest;
        }

        private string BuildCacheFilePath(DpsDocument doc, string cacheRoot, ref int cacheFolderNum)
        {
            var fileName = doc.FileTitle;
            // Content stored as text gets a .txt extension instead of the title's extension.
            var ext = doc.IsContentInStorage ? ".txt" : fileName.GetFileExtensionSafe();

            fileName = fileName.StripExtension();
            // At most 8 characters of the title are kept before the Uuid. For example, the title
            // "QuarterlyReport.xlsx" keeps "Quarterl" and the extension ".xlsx".
            if (fileName.Length > 8)
            {
                fileName = fileName.Substring(0, 8);
            }

            fileName = $"{fileName}-[{doc.Uuid}]{ext}".ToSafeWindowsFileName();
            
            string dir;

            if (cacheFolderNum < 0)
            { 
                var directory = new DirectoryInfo(cacheRoot);
                // On first use the counter is set to the number of existing subfolders minus one.
                // With three subfolders, the search starts at number 2.
                cacheFolderNum = directory.EnumerateDirectories().AsParallel().Count();

                if (cacheFolderNum > 0)
                {
                    cacheFolderNum--;
                }
            }

            while(true)
            {
                // The format gives at least two digits: 2 becomes "02" and 123 stays "123".
                dir = Path.Combine(cacheRoot, cacheFolderNum.ToString("###00"));

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    break;
                }
                
                var directory = new DirectoryInfo(dir);
                var count = directory.EnumerateFiles().AsParallel().Count();

                // A folder is reused while its file count is at most NumDocsPerFolder. Otherwise
                // the number advances and the next folder is tried or created.
                if (count <= NumDocsPerFolder)
                {
                    break;
                }

                cacheFolderNum++;
            }

            // The whole path is lowercased.
            return Path.Combine(dir, fileName).ToLower();
        }

        private void CopyFileToCacheLocation(string operation, string originalFile, string sourceFile, string dest, bool moveFile)
        {
            // Nothing is done when the source and destination match, ignoring case.
            if (sourceFile.Equals(dest, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            Log.Debug($@"...{operation} - Doc:{originalFile}	[{sourceFile}] => ({(moveFile ? "move" : "copy")}) [{dest}]");

            Task t;

            if (moveFile)
            {
                t = Task.Factory.StartNew(() =>
                {
                    // An existing destination is deleted before the move. If the move throws for
                    // any reason, an overwriting copy is tried instead.
                    if (dest.Exists())
                    {
                        File.Delete(dest);
                    }

                    try
                    {
                        sourceFile.Move(dest);
                    }
                    catch (System.Exception) //Don't care why move failed, just try at least a copy...
                    {
                        sourceFile.Copy(dest, true);
                    }
                });
            }
            else
            {
                t = Task.Factory.StartNew(() => { sourceFile.Copy(dest, true); });
            }

            // Blocks until the task ends, and invokes Pulse after each 500 ms that passes without
            // completion.
            while (!t.Wait(500))
            {
                Pulse?.Invoke(null);
            }

            if (t.IsFaulted)
            {
                throw t.Exception.Flatten();
            }
        }
    }
}
