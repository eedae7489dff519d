using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

using VELMELIA.GenUtils.Extensions;
using VELMELIA.GenUtils.Windows;

namespace IXVARO.Eda.Processes.Inventory.Crawlers;

public class DirectoryCrawler
{
    #region Win32 API Imports

    private const int FileAttributeDirectory = 0x10;
    private const int FileAttributeReparsePoint = 0x400;
    private const uint ReparseTagNameSurrogate = 0x20000000; // symbolic links and junctions

    /// <summary>
    /// The class that handles the output of the crawl.
    /// </summary>
    private ICrawler _callback;

    #region Win32 DLL Imports

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool FindClose(SafeHandle hFindFile);

    [DllImport("kernel32.dll", EntryPoint = "FindFirstFile", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern SafeFindHandle FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool FindNextFile(SafeHandle hFindFile, out WIN32_FIND_DATA lpFindFileData);
    
    [DllImport("kernel32")]
    private static extern int GetLastError();

    [DllImport("kernel32.dll")]
    private static extern bool FileTimeToLocalFileTime([In] ref FILETIME lpFileTime, out FILETIME lpLocalFileTime);

    #endregion

    #region Win32 Types

    [ComVisible(false)]
    private struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WIN32_FIND_DATA
    {
        public readonly uint dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public readonly uint nFileSizeHigh;
        public readonly uint nFileSizeLow;
        public readonly uint dwReserved0;
        public readonly uint dwReserved1;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public readonly string cFileName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)] public readonly string cAlternateFileName;
    }

    /// <summary>
    /// A wrapper for the find handles.
    /// </summary>
    internal sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeFindHandle(IntPtr preExistingHandle, bool ownsHandle) : base(ownsHandle)
        {
            SetHandle(preExistingHandle);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal SafeFindHandle() : base(true)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (IsInvalid == false && IsClosed == false)
                FindClose(this);
            base.Dispose(disposing);
        }

        protected override bool ReleaseHandle()
        {
            return IsInvalid || IsClosed || FindClose(this);
        }
    }

    #endregion

    #endregion

    #region Public Methods

    /// <summary>
    /// Kicks off the crawl.
    /// </summary>
    /// <param name="directory">The directory to crawl.</param>
    /// <param name="callback">The class to call when the CrawledFile is ready for output.</param>
    public void Start(string directory, ICrawler callback)
    {
        if (callback == null)
            throw new ArgumentNullException("[Directory Crawler] Crawler callback not set.");

        directory = directory.AddLongPath();
        _callback = callback;
        _callback.CrawlStarted(directory);
        _directoryQueue.Enqueue(directory);

        while (_directoryQueue.Count > 0)
        {
            var dir = _directoryQueue.Dequeue();

            _callback.DirectoryChange(dir.RemoveLongPath());

            if (_callback.CancelCrawl)
                break;

            // allow the callback a chance to filter the directory
            if (_callback.IsDirectoryFiltered(dir.RemoveLongPath()))
                continue;

            // perform the actual crawl
            CrawlDirectory(dir, true);
        }

        _callback.CrawlComplete();
        _directoryQueue.Clear();
    }

    /// <summary>
    /// Gets the inventory file data of a single file.
    /// </summary>
    /// <exception cref="Win32CrawlException">The file data could not be retrieved.</exception>
    internal static void GetInventoryFileData(string fileName, out int attributes, out long size, out DateTime created, out DateTime lastMod, out DateTime accessed)
    {
        using var sfh = FindFirstFile(fileName.AddLongPath(), out var WFD);
        if (sfh.IsInvalid)
        {
            var winError = Marshal.GetLastWin32Error();
            var winErrorMessageEx = new Win32Exception(winError);
            throw new Win32CrawlException(fileName, winError, $"Error message: {winErrorMessageEx.Message}, error code: {winError}, file: {fileName}");
        }

        GetInventoryFileData(WFD, out attributes, out size, out created, out lastMod, out accessed);
    }

    #endregion

    #region Private Methods

    private static void GetInventoryFileData(WIN32_FIND_DATA WFD, out int attributes, out long size, out DateTime created, out DateTime lastMod, out DateTime accessed)
    {
        attributes = 0;
        size = 0;
        created = DateTime.MinValue;
        lastMod = DateTime.MinValue;
        accessed = DateTime.MinValue;

        attributes = (int)WFD.dwFileAttributes;
        size = ((long)WFD.nFileSizeHigh << 32) + WFD.nFileSizeLow;
        GetTimeStampsSafe(WFD, out created, out lastMod, out accessed);
    }

    private static void GetTimeStampsSafe(WIN32_FIND_DATA WFD, out DateTime created, out DateTime lastMod, out DateTime accessed)
    {
        created = DateTime.MinValue;
        lastMod = DateTime.MinValue;
        accessed = DateTime.MinValue;

        try
        {
            var ft = ((long)WFD.ftCreationTime.dwHighDateTime << 32) + WFD.ftCreationTime.dwLowDateTime;
            created = DateTime.FromFileTimeUtc(ft);
        }
        catch
        {
            // noop
        }

        try
        {
            var ft = ((long)WFD.ftLastWriteTime.dwHighDateTime << 32) + WFD.ftLastWriteTime.dwLowDateTime;
            lastMod = DateTime.FromFileTimeUtc(ft);
        }
        catch
        {
            // noop
        }

        try
        {
            var ft = ((long)WFD.ftLastAccessTime.dwHighDateTime << 32) + WFD.ftLastAccessTime.dwLowDateTime;
            accessed = DateTime.FromFileTimeUtc(ft);
        }
        catch
        {
            // noop
        }
    }



    /// <summary>
    /// A queue of sub-directories to crawl, as we crawl a parent directory.
    /// </summary>
    private readonly Queue<string> _directoryQueue = new();

    private static Win32CrawlException MapWin32Exception(int win32ErrorCode, string currentDir, string filename = "")
    {

        // always remove long path prefix for logging purposes
        string logPath = currentDir.RemoveLongPath();

        string msg;
        switch (win32ErrorCode)
        {
            case 2:
                msg = "Could not find file \"" + Path.Combine(logPath, filename) + "\"";
                break;
            case 3:
                msg = "Could not find a part of the path \"" + logPath + "\"";
                break;
            case 5:
                msg = "Access to the path \"" + logPath + "\" is denied.";
                break;
            default:
                msg = "Uncategorized crawl exception occurred attempting to access . Win32 Error Code: " +
                      win32ErrorCode;
                break;
        }

        return new(Path.Combine(logPath, filename), win32ErrorCode, msg);
    }

    /// <summary>
    /// Crawls all files in the specified directory. If requested, sub directories will be added to the queue.
    /// </summary>
    /// <param name="startDir">The directory to start the crawl.</param>
    /// <param name="crawlSubDirectories">If <code>true</code>, sub-directories will be crawled.</param>
    private void CrawlDirectory(string startDir, bool crawlSubDirectories)
    {
        var WFD = new WIN32_FIND_DATA();

        startDir = startDir.AddBackslash();

        using var hFind = FindFirstFile(startDir + "*", out WFD);

        // if a cancel signal has been sent, immediately return
        if (_callback.CancelCrawl) return;

        // if we have a bad handle, return
        if (hFind.IsInvalid)
        {
            // get the specific error code, and report it if it's not a 'normal' error
            var errorCode = GetLastError();

            // '18' refers to an empty directory, so don't treat it as an error
            if (errorCode != 18)
                _callback.CrawlError(MapWin32Exception(errorCode, startDir));

            // if no matches, return
            return;
        }

        do
        {
            // if it's a directory in the directory
            if ((WFD.dwFileAttributes & FileAttributeDirectory) != 0)
            {
                // if we're crawling subdirs, add it to the list
                if (crawlSubDirectories && WFD.cFileName != "." & WFD.cFileName != ".." &&
                    ((WFD.dwFileAttributes & FileAttributeReparsePoint) == 0 || (WFD.dwReserved0 & ReparseTagNameSurrogate) == 0))
                    _directoryQueue.Enqueue(startDir + WFD.cFileName);
            }
            else // it's a file, so output the information
            {
                try
                {
                    // use the find data to get the file information
                    GetInventoryFileData(WFD, out var attributes, out var size, out var created, out var lastMod,
                        out var accessed);
                    _callback.FileCrawled(startDir, WFD.cFileName, size, attributes, created, lastMod, accessed);
                }
                catch (Exception ex)
                {
                    _callback.CrawlError(new Win32CrawlException(WFD.cFileName, default, ex.Message, ex));
                }

                // check for a cancel
                if (_callback.CancelCrawl) return;
            }
        } while (FindNextFile(hFind, out WFD)); // end do
    }

    #endregion
}
