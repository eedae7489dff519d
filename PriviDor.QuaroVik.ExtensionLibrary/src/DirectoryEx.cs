using System.IO;
using VELMELIA.Logging;

namespace PriviDor.QuaroVik.ExtensionLibrary;

/// <summary>
/// Folder helpers of the UFDR libraries.
/// </summary>
public static class DirectoryEx
{
    /// <summary>
    /// Prepares a working folder: with resetContents an existing folder is deleted with all it
    /// holds, and with createIfMissing the folder is then created when it is not there. The name
    /// only labels the folder in the log. Returns whether the folder exists afterwards; a blank
    /// path does nothing and returns false.
    /// </summary>
    public static bool ResetDirectory(string name, string path, bool resetContents, bool createIfMissing)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            Log.Warning($"DirectoryEx.ResetDirectory({name}) has no folder");
            return false;
        }

        if (resetContents && Directory.Exists(path))
        {
            Log.Debug($"DirectoryEx.ResetDirectory({name}) clearing {path}");
            Directory.Delete(path, true);
        }

        if (createIfMissing && !Directory.Exists(path))
        {
            Log.Debug($"DirectoryEx.ResetDirectory({name}) creating {path}");
            Directory.CreateDirectory(path);
        }

        return Directory.Exists(path);
    }
}
