/*
 * Packs a folder tree into ZIP archives with SharpZipLib and unpacks archives again, restoring
 * creation times that were stored in each entry's extra data. The single-archive zipFolder walks
 * the tree recursively through CompressFolder. The partitioned overload walks a flat, reversed
 * file list and starts a new archive once the current one's compressed total reaches a limit. Both
 * overloads open archives through getZipStream, which picks an unused file name and raises
 * newZipEvent, and raise CloseZipEvent with the size of each archive they close. Progress is
 * reported by file count in the recursive path and by bytes in the partitioned path, using
 * counters each zipFolder overload resets before writing.
 */
namespace valmeNix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ICSharpCode.SharpZipLib.Core;
    using ICSharpCode.SharpZipLib.Zip;
    using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

    /// <summary>
    /// Utility class for creating ZIP archives with ZIP32/ZIP64 support.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Three configurations are available:
    /// </para>
    /// <list type="bullet">
    ///   <item><description><b>zipFolder():</b> Creates self-contained archive from one folder</description></item>
    ///   <item><description><b>zipFolder(..., bRecordThisFolder):</b> Preserves folder name or subfolder structure</description></item>
    ///   <item><description><b>zipFolder(..., bRecordThisFolder, maxZipPartitionInBytes):</b> Multi-part ZIP</description></item>
    /// </list>
    /// </remarks>
    public class clsSharpZipLib
    {
        /// <summary>
        /// Files written so far in the current zipFolder call; it is the numerator of the
        /// file-count percentage in CompressFolder.
        /// </summary>
        private int m_completeFileCount;
        /// <summary>
        /// Total from FolderContentsCount, taken before zipping, so it includes files the exclusion
        /// lists later skip.
        /// </summary>
        private int m_fileCount;
        /// <summary>
        /// Byte total from FolderByteCount, set only by the partitioned overload and used as the
        /// denominator in ZipProgressHandler.
        /// </summary>
        private double m_folderByteCount;
        /// <summary>
        /// Bytes of entries already fully copied; ZipProgressHandler adds the current entry's
        /// partial progress to it.
        /// </summary>
        private double m_folderBytesProcessed;

        /// <summary>
        /// Zip64 stays allowed by default, and Thumbs.db is excluded only where CompressFolder
        /// consults the exclusion list. ZipStrings.CodePage is static library state, so the code
        /// page applies to all SharpZipLib use in the process.
        /// </summary>
        public clsSharpZipLib()
        {
            this.bUseZip32 = false;
            ZipStrings.CodePage = 850;  // Western Europe (DOS: Latin 1)
            this.ExclustionFileList.Add("Thumbs.db");
        }

        public event closeZipEventHandler CloseZipEvent;

        public event newZipEventHandler newZipEvent;

        public event progressEventHandler progress;

        /// <summary>
        /// When true, entries of at most Int32.MaxValue bytes carry their creation time as UTF-16
        /// text in ExtraData, which ExtractZipFile parses back.
        /// </summary>
        public bool bCaptureCreationDate;

        /// <summary>
        /// When true, each output stream gets UseZip64.Off.
        /// </summary>
        public bool bUseZip32 { get; set; }

        /// <summary>
        /// Entries are matched as name suffixes with EndsWith and are consulted only by
        /// CompressFolder; the partitioned overload checks only for Thumbs.db.
        /// </summary>
        public List<string> ExclustionFileList = new List<string>();
        public List<string> ExclustionFolderList = new List<string>();

        /// <summary>
        /// Nested .zip entries are extracted again, without a password, into the folder that holds
        /// them, and the nested archive file is kept.
        /// </summary>
        public void ExtractZipFile(string archiveFilenameIn, string password, string outFolder)
        {
            // The trailing backslash makes the prefix test below compare against a whole folder,
            // so "C:\out\" does not match a path under "C:\outside".
            if (!outFolder.EndsWith(@"\"))
            {
                outFolder = outFolder + @"\";
            }

            string outFolderFullPath = Path.GetFullPath(outFolder);

            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);
                if (!String.IsNullOrEmpty(password))
                {
                    zf.Password = password;
                }
                foreach (ZipEntry zipEntry in zf)
                {
                    if (zipEntry.IsFile)
                    {
                        string entryFileName = zipEntry.Name;

                        // Entries whose resolved path lands outside the output folder, such as
                        // names containing "..\", are skipped without error.
                        string fullZipToPath = Path.GetFullPath(Path.Combine(outFolder, entryFileName));
                        if (!fullZipToPath.StartsWith(outFolderFullPath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        string directoryName = Path.GetDirectoryName(fullZipToPath);
                        byte[] buffer = new byte[4096]; // 4K is optimum

                        Stream zipStream = zf.GetInputStream(zipEntry);

                        if (directoryName.Length > 0)
                        {
                            _ = Directory.CreateDirectory(directoryName);
                        }

                        // Manually extract file instead of using zipEntry.ExtractZip(), as it doesn't capture content extra data
                        using (FileStream streamWriter = File.Create(fullZipToPath))
                        {
                            StreamUtils.Copy(zipStream, streamWriter, buffer);
                        }

                        if (zipEntry.ExtraData != null)
                        {
                            // The extra data is read back as UTF-16 characters; anything that does
                            // not parse as a date leaves the creation time unchanged.
                            bool bSetCreationDate = DateTime.TryParse(GetString(zipEntry.ExtraData), out DateTime dt);
                            if (bSetCreationDate)
                            {
                                File.SetCreationTime(fullZipToPath, dt);
                            }
                        }

                        // The last-write time is set after the content is written, because writing
                        // the file would overwrite it.
                        File.SetLastWriteTime(fullZipToPath, zipEntry.DateTime);

                        // Check Achieve for embedded zip
                        if (Path.GetExtension(entryFileName.ToLower()) == ".zip")
                        {
                            ExtractZipFile(fullZipToPath, "", directoryName);  // Embedded Zip-File found
                        }
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    // Marking the ZipFile as stream owner makes Close also close the FileStream
                    // opened above.
                    zf.IsStreamOwner = true;
                    zf.Close();
                }
            }
        }

        /// <summary>
        /// Sums file lengths recursively, skipping names that end in "Thumbs.db" to match the
        /// partitioned loop. It returns a double so the percentage division in ZipProgressHandler
        /// is done in floating point.
        /// </summary>
        public double FolderByteCount(string path)
        {
            double size = 0;
            // Get the sizes of this folder
            foreach (string file in Directory.GetFiles(path))
            {
                if (!file.EndsWith("Thumbs.db"))
                {
                    size = size + new FileInfo(file).Length;
                }
            }

            // Now do all subfolders
            foreach (string folder in Directory.GetDirectories(path))
            {
                size = size + this.FolderByteCount(folder);
            }

            return size;
        }

        /// <summary>
        /// Counts every file recursively with no exclusions applied.
        /// </summary>
        public int FolderContentsCount(string path)
        {
            int folderFileCount = Directory.GetFiles(path).Length;
            foreach (string folder in Directory.GetDirectories(path))
            {
                folderFileCount += this.FolderContentsCount(folder);
            }

            return folderFileCount;
        }

        /// <summary>
        /// Writes the whole tree into one archive at compression level 1. If zipFile already
        /// exists, getZipStream writes to a numbered name instead.
        /// </summary>
        public void zipFolder(string folderToCompress, string zipFile, string password, bool bRecordThisFolder = false)
        {
            this.m_fileCount = this.FolderContentsCount(folderToCompress);
            this.m_completeFileCount = 0;
            _ = Directory.CreateDirectory(Path.GetDirectoryName(zipFile));
            ZipOutputStream zipStream = this.getZipStream(zipFile);

            // 1 - Indicating best speed but more storage space
            // 9 - Indicating best compression
            zipStream.SetLevel(1);
            zipStream.Password = password;
            if (this.bUseZip32)
            {
                zipStream.UseZip64 = UseZip64.Off;
            }

            // leading slashes seem to add folderName, even if file is in the zip root
            int folderOffset;
            // Worked example for "C:\data\docs" (length 12) with file "C:\data\docs\a.txt": when
            // recording the folder, LastIndexOf gives 7, the substring is "\docs\a.txt", and
            // CleanName turns it into "docs/a.txt". Otherwise the offset is 13 and the entry is
            // "a.txt". With a trailing backslash the search starts at Length-2, so both forms give
            // the same offsets.
            if (bRecordThisFolder)
            {
                if (folderToCompress.EndsWith(@"\"))
                {
                    folderOffset = folderToCompress.LastIndexOf(@"\", Math.Max(0, folderToCompress.Length - 2));
                }
                else
                {
                    folderOffset = folderToCompress.LastIndexOf(@"\");
                }
            }
            else
            {
                folderOffset = folderToCompress.Length + (folderToCompress.EndsWith(@"\") ? 0 : 1);
            }

            this.CompressFolder(folderToCompress, zipStream, folderOffset);
            // Make sure to close all streams
            zipStream.IsStreamOwner = true;
            zipStream.Close();
            if (this.CloseZipEvent != null)
            {
                closeZipEventArgs closeZipArgs = new closeZipEventArgs();
                closeZipArgs.zipFileName = zipFile;
                FileInfo fi = new FileInfo(zipFile);
                closeZipArgs.byteCount = fi.Length;
                this.CloseZipEvent(this, closeZipArgs);
            }
        }

        /// <summary>
        /// Splits output into separate, standalone archives at level 3. The limit is checked only
        /// before each file, so a part can exceed it by one file's compressed size. For example,
        /// with a 100 MB limit and files compressing to 60, 50 and 30 MB, the first part holds 110
        /// MB and the third file starts the second part.
        /// </summary>
        public void zipFolder(string folderToCompress, string zipFile, string password, bool bRecordThisFolder, double maxZipPartitionInBytes)
        {
            this.m_fileCount = this.FolderContentsCount(folderToCompress);
            this.m_completeFileCount = 0;

            this.m_folderByteCount = this.FolderByteCount(folderToCompress);
            this.m_folderBytesProcessed = 0;
            double compressedByteCount = 0;
            // Receives the actual path of the current part from getZipStream, which is the path
            // reported in CloseZipEvent.
            string newZipFileName = "";

            ZipOutputStream zipStream = this.getZipStream(zipFile, ref newZipFileName);

            // 1 - Indicating best speed but more storage space
            // 9 - Indicating best compression
            zipStream.SetLevel(3);
            zipStream.Password = password;
            if (this.bUseZip32)
            {
                zipStream.UseZip64 = UseZip64.Off;
            }

            // leading slashes seem to add folderName, even if file is in the zip root
            int folderOffset;
            if (bRecordThisFolder)
            {
                if (folderToCompress.EndsWith(@"\"))
                {
                    folderOffset = folderToCompress.LastIndexOf(@"\", Math.Max(0, folderToCompress.Length - 2));
                }
                else
                {
                    folderOffset = folderToCompress.LastIndexOf(@"\");
                }
            }
            else
            {
                folderOffset = folderToCompress.Length + (folderToCompress.EndsWith(@"\") ? 0 : 1);
            }

            // Lists the whole tree at once and walks it in reverse order; ExclustionFileList and
            // ExclustionFolderList are not consulted here.
            var fileList = Enumerable.Reverse(Directory.GetFiles(folderToCompress, "*.*", SearchOption.AllDirectories));
            foreach (string fileName in fileList)
            {
                if (!fileName.EndsWith("Thumbs.db"))
                {
                    FileInfo fileInfo = new FileInfo(fileName);

                    ZipEntry newEntry = new ZipEntry(ZipEntry.CleanName(fileName.Substring(folderOffset)));
                    newEntry.IsUnicodeText = true;
                    newEntry.DateTime = fileInfo.LastWriteTime;
                    // The entry comment also holds the creation time as text, whether or not
                    // bCaptureCreationDate is set.
                    newEntry.Comment = fileInfo.CreationTime.ToString();
                    if (this.bUseZip32)
                    {
                        zipStream.UseZip64 = UseZip64.Off;
                    }

                    newEntry.Size = fileInfo.Length;

                    if (this.bCaptureCreationDate && newEntry.Size <= Int32.MaxValue)
                    {
                        newEntry.ExtraData = this.GetBytes(fileInfo.CreationTime.ToString());
                    }


                    // compressedByteCount only grows after an entry is closed, so a new part is
                    // opened before the next entry is written, never partway through a file.
                    if (compressedByteCount >= maxZipPartitionInBytes)
                    {
                        compressedByteCount = 0;
                        // Make sure to close all streams
                        zipStream.IsStreamOwner = true;
                        zipStream.Close();
                        if (this.CloseZipEvent != null)
                        {
                            closeZipEventArgs closeZipArgs = new closeZipEventArgs();
                            closeZipArgs.zipFileName = newZipFileName;
                            FileInfo fi = new FileInfo(newZipFileName);
                            closeZipArgs.byteCount = fi.Length;
                            this.CloseZipEvent(this, closeZipArgs);
                        }

                        // Each new part goes through getZipStream, so it gets the next free
                        // numbered name and raises newZipEvent.
                        zipStream = this.getZipStream(zipFile, ref newZipFileName);
                        zipStream.SetLevel(3);
                        zipStream.Password = password;
                    }

                    zipStream.PutNextEntry(newEntry);

                    byte[] buffer = new byte[4096]; // 4K is optimum
                    using (FileStream streamReader = File.OpenRead(fileName))
                    {
                        // Reports progress about once a second through ZipProgressHandler, passing
                        // the entry name as the target that shows up in Args.Name.
                        StreamUtils.Copy(streamReader, zipStream, buffer, this.ZipProgressHandler, new TimeSpan(0, 0, 1), this, newEntry.Name);
                    }

                    // The processed total is updated only after the copy, so ZipProgressHandler
                    // does not count this entry twice.
                    this.m_folderBytesProcessed += newEntry.Size;

                    zipStream.CloseEntry();
                    // CompressedSize is read after CloseEntry, which finalizes the entry's sizes.
                    compressedByteCount = compressedByteCount + newEntry.CompressedSize;
                    this.m_completeFileCount++;
                }
            }

            // Make sure to close all streams
            zipStream.IsStreamOwner = true;
            zipStream.Close();
            if (this.CloseZipEvent != null)
            {
                closeZipEventArgs closeZipArgs = new closeZipEventArgs();
                closeZipArgs.zipFileName = newZipFileName;
                FileInfo fi = new FileInfo(newZipFileName);
                closeZipArgs.byteCount = fi.Length;
                this.CloseZipEvent(this, closeZipArgs);
            }
        }

        /// <summary>
        /// Writes this folder's files first, then recurses into each subfolder depth first, sharing
        /// one stream and offset. Suffix matching means "Thumbs.db" also excludes "myThumbs.db",
        /// and an excluded folder skips its whole subtree.
        /// </summary>
        private void CompressFolder(string folderToCompress, ZipOutputStream zipStream, int folderOffset)
        {
            string[] files = Directory.GetFiles(folderToCompress);
            foreach (string filename in files)
            {
                if (this.ExclustionFileList.FirstOrDefault(s => filename.EndsWith(s)) == null)
                {
                    FileInfo fi = new FileInfo(filename);

                    ZipEntry newEntry = new ZipEntry(ZipEntry.CleanName(filename.Substring(folderOffset)));
                    newEntry.IsUnicodeText = true;
                    newEntry.DateTime = fi.LastWriteTime;
                    if (this.bUseZip32)
                    {
                        zipStream.UseZip64 = UseZip64.Off;
                    }

                    newEntry.Size = fi.Length;

                    if (this.bCaptureCreationDate && newEntry.Size <= Int32.MaxValue)
                    {
                        newEntry.ExtraData = this.GetBytes(fi.CreationTime.ToString());
                    }

                    zipStream.PutNextEntry(newEntry);

                    byte[] buffer = new byte[4096]; // 4K is optimum
                    using (FileStream streamReader = File.OpenRead(filename))
                    {
                        StreamUtils.Copy(streamReader, zipStream, buffer);
                    }

                    zipStream.CloseEntry();
                    this.m_completeFileCount++;
                    if (this.progress != null)
                    {
                        int percentComplete;

                        // Integer percentage: the third of 8 files gives 300 / 8 = 37.
                        percentComplete = (this.m_completeFileCount * 100) / this.m_fileCount;
                        this.progress(this, new progressEventArgs(percentComplete, filename));
                    }
                }
            }

            // Calling recursively
            string[] folders = Directory.GetDirectories(folderToCompress);
            foreach (string folder in folders)
            {
                if (this.ExclustionFolderList.FirstOrDefault(s => folder.EndsWith(s)) == null)
                {
                    this.CompressFolder(folder, zipStream, folderOffset);
                }
            }
        }

        /// <summary>
        /// Copies the raw UTF-16 code units in machine byte order, two bytes per character, so a
        /// 12-character date string becomes 24 bytes.
        /// </summary>
        private byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * 2];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Reverses GetBytes by reinterpreting each pair of bytes as one character.
        /// </summary>
        private string GetString(byte[] bytes)
        {
            char[] chars = new char[bytes.Length / 2];
            Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }


        private ZipOutputStream getZipStream(string BaseZipFile)
        {
            string newFileName = "";
            return this.getZipStream(BaseZipFile, ref newFileName);
        }

        /// <summary>
        /// Picks the first free name in the target folder: "out.zip", then "out (1).zip", "out
        /// (2).zip" and so on. It creates the file, raises newZipEvent, and hands the open stream
        /// to the caller, which must close it.
        /// </summary>
        private ZipOutputStream getZipStream(string BaseZipFile, ref string newFileName)
        {
            string dirName = Path.GetDirectoryName(BaseZipFile);
            _ = Directory.CreateDirectory(Path.GetDirectoryName(BaseZipFile));

            int copyNumber = 1;
            string fileName = "";
            fileName = Path.GetFileName(BaseZipFile);
            while (File.Exists(dirName + "\\" + fileName))
            {
                fileName = string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(BaseZipFile), copyNumber++, Path.GetExtension(BaseZipFile));
            }

            newFileName = dirName + "\\" + fileName;
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(dirName + "\\" + fileName));
            if (this.newZipEvent != null)
            {
                newZipEventArgs thisEvent = new newZipEventArgs(dirName + "\\" + fileName);
                this.newZipEvent(this, thisEvent);
            }

            return zipStream;
        }

        /// <summary>
        /// Combines finished bytes with the current entry's processed bytes. For example, 40 MB
        /// done plus 10 MB of the current file out of 200 MB gives 25.
        /// </summary>
        private void ZipProgressHandler(object sender, ProgressEventArgs Args)
        {
            if (this.progress != null)
            {
                int percentComplete;

                percentComplete = (int)((this.m_folderBytesProcessed + Args.Processed) * 100 / this.m_folderByteCount);

                this.progress(this, new progressEventArgs(percentComplete, Args.Name));
            }
        }
    }

    /// <summary>
    /// Carries a whole-number percentage and, when it is known, the file being processed.
    /// </summary>
    public class progressEventArgs : EventArgs
    {
        public string currentFileName;
        public int percentComplete;

        public progressEventArgs(int percentComplete)
        {
            this.percentComplete = percentComplete;
        }

        public progressEventArgs(int percentComplete, string currentFileName)
        {
            this.percentComplete = percentComplete;
            this.currentFileName = currentFileName;
        }
    }

    public delegate void progressEventHandler(object sender, progressEventArgs e);

    /// <summary>
    /// Carries the full path of an archive that has just been created.
    /// </summary>
    public class newZipEventArgs : EventArgs
    {
        public string newZipFileName = "";

        public newZipEventArgs(string NewZipFileName)
        {
            this.newZipFileName = NewZipFileName;
        }
    }

    public delegate void newZipEventHandler(object sender, newZipEventArgs e);

    /// <summary>
    /// byteCount stays -1 and the name stays empty unless the sender fills them in.
    /// </summary>
    public class closeZipEventArgs : EventArgs
    {
        public long byteCount = -1;
        public string zipFileName = "";

        public closeZipEventArgs()
        {
        }

        public closeZipEventArgs(string closeZipFileName, long byteCount)
        {
            this.zipFileName = closeZipFileName;
            this.byteCount = byteCount;
        }
    }

    public delegate void closeZipEventHandler(object sender, closeZipEventArgs e);
}
