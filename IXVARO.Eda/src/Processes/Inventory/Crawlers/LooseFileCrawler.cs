/*
 * Parses a packed string made of a folder, a '?' and '|'-separated file names, then reports each
 * file to an ICrawler callback as if a directory were being crawled. The callback sees the start,
 * directory changes, each file's size, attributes and times, any per-file errors, and then
 * completion, in that order. A directory change is raised only when a file's directory differs,
 * ignoring case, from the previous file's directory.
 */
using VELMELIA.GenUtils.Windows;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using VELMELIA.GenUtils.Extensions;
using VELMELIA.Logging;

namespace IXVARO.Eda.Processes.Inventory.Crawlers
{
    class LooseFileCrawler
    {
        public void Start(string inputFiles, ICrawler callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException($"[Loose File Crawler] Crawler callback not set.");
            }

            // The expected input is folder, '?', then names. For example, "C:\d\?a.txt|b.txt"
            // gives the folder "C:\d\". Without a '?', IndexOf returns -1 and Substring throws.
            int index = inputFiles.IndexOf('?');
            string inputFolder = inputFiles.Substring(0, index);
            
            string filenames = inputFiles.Substring(index + 1);
            // Prefixing the folder to the first name and after every '|' turns each entry into a
            // full path: "C:\d\a.txt|C:\d\b.txt".
            filenames = inputFolder + filenames;
            filenames = filenames.Replace("|", "|" + inputFolder);
            string[] files = filenames.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            Log.Debug($"LooseFileCrawler:");
            Log.Debug($"inputFiles: {inputFiles}.");
            Log.Debug($"folder: '{inputFolder}'.");
            Log.Debug($"filenames: '{filenames}'.");
            Log.Debug($"files: '{string.Join("', '", files)}'.");

            // With no entries, the method returns before the folder check, and no callback is
            // raised.
            if (files.Length == 0)
            {
                return;
            }
            else if (!Directory.Exists(inputFolder.AddLongPath()))
            {
                throw new DirectoryNotFoundException($"Unable to access directory {inputFolder}. The inventory will be aborted.");
            }

            // The first file's directory seeds the tracked directory, so the first loop pass
            // raises no second change.
            string currentDirectory = files[0].GetDirectoryNameSafe();
            callback.CrawlStarted(currentDirectory);
            callback.DirectoryChange(currentDirectory);
            foreach (string file in files)
            {
                try
                {                    
                    string fileDirectory = file.GetDirectoryNameSafe();
                    string fileName = Path.GetFileName(file);

                    if (string.Compare(fileDirectory, currentDirectory, true) != 0)
                    {
                        callback.DirectoryChange(fileDirectory);
                        currentDirectory = fileDirectory;
                    }

                    DirectoryCrawler.GetInventoryFileData(file, out int attributes, out long size, out DateTime createdTime, out DateTime modifiedTime, out DateTime accessTime);
                    callback.FileCrawled(fileDirectory, Path.GetFileName(file), size, attributes, createdTime, modifiedTime, accessTime);
                } 
                catch (Exception ex)
                {
                    // A failure on one file is reported with code 0, and the loop then moves on to
                    // the next file.
                    callback.CrawlError(new Win32CrawlException(file, 0, ex.Message, ex));
                }
            }
          
            // Completion is signalled even when every file failed.
            callback.CrawlComplete();
        }
    }
}
