/*
 * Walks one file-system node through the find-first and find-next calls behind INativeMethods and
 * yields each entry found as a node built by the INozallaNorry factory, with the initial node as
 * its parent. The constructor opens the search at once through Init, Reset and FindFile under the
 * retry policy, so a missing path throws before the first MoveNext. MoveNext skips "." and ".."
 * and directory symbolic links. It shares the handle, the _findData buffer and the flags with the
 * helper methods. An initial node that yields no entries is reported once as an empty directory.
 */
namespace Relativity.TransferApi.Core.Enumeration.Enumerators;

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Enumeration.Helpers;
using Relativity.TransferApi.Core.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Exceptions;
using Serilog;
using Polly;
using Res = Relativity.TransferApi.Core.Properties.Resources;

[SupportedOSPlatform("Windows")]
internal sealed class WindowsNodeEnumerator : IEnumerator<INode>
{

    private readonly INozallaNorry _nozallaNorry;

    private readonly INativeMethods _nativeMethods;

    private readonly ISyncPolicy _enumerationRetryPolicy;

    private readonly ILogger _logger;

    private readonly CancellationToken _token;

    private SafeFindHandle _fileHandle = null!;

    /// <summary>
    /// Each FindFirstFile or FindNextFile call overwrites this buffer; IsDirectory, IsSymbolicLink,
    /// Size and LastModified all read the entry most recently loaded into it.
    /// </summary>
    private NativeFindData _findData = null!;

    /// <summary>
    /// Once this is true, MoveNext returns false at once. It is set after the node itself has been
    /// returned as a lone file or an empty directory.
    /// </summary>
    private bool _nodeEnumerated;

    private INode _parentNode = null!;

    /// <summary>
    /// Tracks whether the first entry from FindFirstFile has been handled. FindFile sets it when
    /// that entry is "." or "..", so such an entry is never returned.
    /// </summary>
    private bool _selfFound;

    /// <summary>
    /// Stays true until some entry is returned. If the search ends while it is still true, Current
    /// is still the initial node and is returned as an empty directory.
    /// </summary>
    private bool _isEmpty = true;

    public WindowsNodeEnumerator(INode initialNode, INozallaNorry nozallaNorry, INativeMethods nativeMethods,
        ISyncPolicy enumerationRetryPolicy, ILogger logger, CancellationToken token)
    {
        _nozallaNorry = nozallaNorry;
        _nativeMethods = nativeMethods;
        _enumerationRetryPolicy = enumerationRetryPolicy;
        _logger = logger;
        _token = token;

        // Current starts as the initial node so that HandleInvalidNode and
        // SetCurrentAsSelfDirectory can rebuild it before any entry has been found.
        Current = initialNode;

        Init(initialNode);
    }

    private DateTime LastModified => SafeGetLastWriteTime();

    private bool IsDirectory => NativeMethodHelper.IsDirectory(_findData);

    private bool IsSymbolicLink => NativeMethodHelper.IsSymbolicLink(_findData);

    private long Size => _findData.ToSize(_parentNode, _nozallaNorry);

    object IEnumerator.Current => Current;

    public INode Current { get; private set; }

    public bool MoveNext()
    {
        bool isNativeEnumerationMade;
        do
        {
            // Cancellation is checked on every pass, including each skipped entry, and throws
            // rather than returning false.
            if (_token.IsCancellationRequested)
            {
                throw new OperationCanceledException(
                    string.Format(Resources.EnumerationAborted, nameof(WindowsNodeEnumerator)));
            }

            if (_nodeEnumerated)
            {
                return false;
            }

            // An invalid handle gets past FindFile only when the path exists anyway, as with a
            // share root. HandleInvalidNode then returns the node itself once.
            if (_fileHandle.IsInvalid)
            {
                return HandleInvalidNode();
            }

            if (!_selfFound)
            {
                // The first entry loaded by FindFirstFile is returned here. A directory symbolic
                // link matches neither branch, so it falls through to FindNextFile without being
                // returned.
                if (IsDirectory && !IsSymbolicLink)
                {
                    SetCurrentAsDirectory(false);
                    _isEmpty = false;
                    _selfFound = !_selfFound;
                    return true;
                }

                if (!IsDirectory)
                {
                    SetCurrentAsFile();
                    _isEmpty = false;
                    _selfFound = !_selfFound;
                    return true;
                }
            }

            // The loop moves past "." and ".." and past directory symbolic links. A false result
            // ends it, and _findData then holds no new entry.
            isNativeEnumerationMade = FindNextFileWithErrorLogging();
        } while (isNativeEnumerationMade &&
                 (NativeMethodHelper.IsDotOrTwoDotPath(_findData) || (IsDirectory && IsSymbolicLink)));

        if (isNativeEnumerationMade && IsDirectory && !IsSymbolicLink)
        {
            SetCurrentAsDirectory(false);
            _isEmpty = false;
            return true;
        }

        if (isNativeEnumerationMade && !IsDirectory)
        {
            SetCurrentAsFile();
            _isEmpty = false;
            return true;
        }

        // Example: for a directory holding only "." and "..", no entry is returned, so this path
        // returns the initial node once as an empty directory, and the next call stops at
        // _nodeEnumerated.
        if (_isEmpty)
        {
            _nodeEnumerated = true;
            SetCurrentAsSelfDirectory(true);
            return true;
        }

        return false;
    }


    [ExcludeFromCodeCoverage]
    public void Reset()
    {
        _findData = new NativeFindData();
        Current = _parentNode;
        FindFile(_parentNode);
    }

    public void Dispose()
    {
        _fileHandle?.Dispose();
    }

    private DateTime SafeGetLastWriteTime()
    {
        try
        {
            return _findData.ToDateTime();
        }
        catch (ArgumentOutOfRangeException ex)
        {
            // A write time outside the DateTime range is logged with its raw high and low parts
            // and replaced by DateTime.MinValue, so the walk does not fail.
            var fileTime = _findData.ToFileTime();

            _logger.Warning(ex,
                string.Format(Resources.UnsupportedFileTimeOccurredMessage, _findData.ftLastWriteTime_dwHighDateTime,
                    _findData.ftLastWriteTime_dwLowDateTime, fileTime));

            return DateTime.MinValue;
        }
    }

    private bool FindNextFileWithErrorLogging()
    {
        var isEnumerationMade = _nativeMethods.FindNextFile(_fileHandle, _findData);

        if (!isEnumerationMade)
        {
            LogLastWin32ErrorCode();
        }

        return isEnumerationMade;
    }

    private void LogLastWin32ErrorCode()
    {
        var lastWin32ErrorCode = Marshal.GetLastWin32Error();

        if (IsEnumerationCompletedWithoutError(lastWin32ErrorCode))
        {
            return;
        }

        var nativeMessage = new Win32Exception(lastWin32ErrorCode).Message;

        _logger.Information(string.Format(Resources.FindNextFileLogMessage, lastWin32ErrorCode, nativeMessage));
    }

    private static bool IsEnumerationCompletedWithoutError(int lastWin32Error)
    {
        // Codes 0 and 18 count as a normal end of the search and are not logged. Any other code is
        // logged at information level, but MoveNext still just ends.
        return lastWin32Error is 0 or 18;
    }

    private bool HandleInvalidNode()
    {
        // The last Win32 error is read before the existence checks, so those calls cannot replace
        // it.
        var lastErrorCode = Marshal.GetLastWin32Error();
        var path = Current?.AbsolutePath;

        if (NativeMethodHelper.FileExists(path))
        {
            SetCurrentAsSelfFile();
            _nodeEnumerated = true;
            _logger.Information(Res.EnumerationInvalidFileHandleFound);
            return true;
        }

        if (NativeMethodHelper.DirectoryExists(path))
        {
            SetCurrentAsSelfDirectory(true);
            _nodeEnumerated = true;
            _logger.Information(Res.EnumerationInvalidDirectoryHandleFound);
            return true;
        }

        // A path that is neither a file nor a directory ends the walk: the mapped exception is
        // logged and thrown.
        var exception = AbortEnumeration(lastErrorCode, path);
        _logger.Error(exception, string.Format(Res.UnhandledNativeEnumerationException, lastErrorCode));
        throw exception;
    }

    private void ThrowExceptionIfFindFirstFileFailed()
    {
        if (!_fileHandle.IsInvalid)
        {
            return;
        }
        
        // Shared folder case. '\\share' handle was invalid, but path '\\share' exists
        var path = Current?.AbsolutePath;
        if (NativeMethodHelper.FileExists(path) || NativeMethodHelper.DirectoryExists(path))
        {
            return;
        }
        
        var lastErrorCode = Marshal.GetLastWin32Error();
        var exception = AbortEnumeration(lastErrorCode, path);

        _logger.Error(exception, string.Format(Res.UnhandledNativeEnumerationException, lastErrorCode));
        throw exception;
    }

    private static TapiException AbortEnumeration(int lastErrorCode, string? path)
    {
        const int ERROR_PATH_NOT_FOUND = 3;

        // Code 3 maps to PathDoesNotExistException, which names the path. Every other code becomes
        // an EnumerationException carrying the code.
        if (lastErrorCode == ERROR_PATH_NOT_FOUND)
        {
            return new PathDoesNotExistException(string.Format(Resources.PathDoesNotExistError, path));
        }

        return new EnumerationException(lastErrorCode);
    }

    private void Init(INode initialNode)
    {
        _parentNode = initialNode;
        Reset();
    }

    private void FindFirstFile(string searchPath)
    {
        // Reinitializes fileHandle and _findData
        _fileHandle = _nativeMethods.FindFirstFile(searchPath, _findData);
        ThrowExceptionIfFindFirstFileFailed();
    }

    private void FindFile(INode node)
    {
        // The previous handle is released before the new search replaces it.
        _fileHandle?.Dispose();

        var searchPath = LongPathHelper.ToNativeFormat(node.AbsolutePath!);
        // The retry policy wraps the whole FindFirstFile step, including the check that throws, so
        // whether a failed open is tried again depends on which exceptions the injected policy
        // handles.
        _enumerationRetryPolicy.Execute(() => { FindFirstFile(searchPath); });

        // ".." and "." cause enumeration issues
        // First file for directories is "." - it does not give much information for us
        // So we ignore it and start with second one - ".." that gives the same amount of info as "." so we ignore it too.
        if (NativeMethodHelper.IsDotOrTwoDotPath(_findData))
        {
            _selfFound = true;
        }
    }

    private void SetCurrentAsFile()
    {
        Current = _nozallaNorry.CreateFile(_findData.cFileName, _parentNode!, LastModified, Size);
    }

    private void SetCurrentAsSelfFile()
    {
        // Current is still the initial node here, so a lone file is rebuilt through the factory
        // with its own name, parent, time and size.
        var file = Current as IFile;
        Current = _nozallaNorry.CreateFile(file!.Name!, file!.Parent!, file.Modified, file.Size);
    }

    private void SetCurrentAsDirectory(bool isEmpty)
    {
        Current = _nozallaNorry.CreateDirectory(_findData.cFileName, _parentNode!, LastModified, isEmpty);
    }

    private void SetCurrentAsSelfDirectory(bool isEmpty)
    {
        var directory = Current as IDirectory;

        Current = _nozallaNorry.CreateDirectory(directory!, isEmpty);
    }
}
