using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxvaroOcrServer.Extentions
{
    public static class CShell
    {
        /// <summary>
        /// Paths with Unicode characters are swapped for their 8.3 short path, and other paths are
        /// returned unchanged.
        /// </summary>
        public static string GetAnsiFilename(this string Path, bool ForceAnsi = true)
        {
            string PathAnsi = string.Empty;

            if (Unicode.IsUnicodeStr(Path))
            {
                // get the Ansi (short) filename
                PathAnsi = GetShortPath(Path);

                // some file system drivers (namely to help prevent viruses proliferating)
                // will not allow the Ansi (short) filename to be created, so a Zero length
                // file must be created with the unicode filename, before requesting the 
                // Ansi (short) path (this short path will then exist).
                if (ForceAnsi && PathAnsi == Path)
                {
                    // Only a missing file is created (empty); an existing one keeps its contents.
                    // This runs only when no short path came back.
                    if (!System.IO.File.Exists(Path))
                        CreateEmptyFile(Path);
                    PathAnsi = GetShortPath(Path); // retry
                }
                
            }
            else
            {
                PathAnsi = Path;
            }

            return PathAnsi;
        }

        #region WIN API Wrappers

        public static string GetShortPath(this string sPath)
        {
            string sAnsiFilename;
            int lResult;
            // The buffer holds twice the path length. A larger required size comes back as
            // lResult, which is why Math.Min guards the substring.
            int lLen = 2 * sPath.Length;

            // The API writes straight into this pinned string's memory.
            sAnsiFilename = new string('0', lLen);
            GCHandle hstr1 = GCHandle.Alloc(sPath, GCHandleType.Pinned);
            IntPtr ptr1 = hstr1.AddrOfPinnedObject();
            GCHandle hstr2 = GCHandle.Alloc(sAnsiFilename, GCHandleType.Pinned);
            IntPtr ptr2 = hstr2.AddrOfPinnedObject();
            lResult = IxvaroOcrServer.WinAPI.SafeInvoke.kernel32.GetShortPathNameW(ptr1, ptr2, lLen);
            hstr1.Free();
            hstr2.Free();

            if (lResult != 0)
                return sAnsiFilename.Substring(0, Math.Min(lResult, sAnsiFilename.Length));
            else
                return sPath;

        }

        public static bool CreateEmptyFile(string Filename)
        {
            bool result = false;
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(Filename))
            {
                sw.Close();
                result = true;
            }
            return result;
        }
        #endregion
    }

}
