namespace IXVARO.Dps.FormatHelpers {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Text;

    using VELMELIA.GenUtils.Extensions;
    using VELMELIA.GenUtils.Windows;

    using Independentsoft.IO.StructuredStorage;

    using Stream = Independentsoft.IO.StructuredStorage.Stream;

    ////**********************************************************************
    //// OLE10Native Stream:
    //// 
    //// This stream contains an encapsulation of the native data provided
    //// by the source application. This stream exists only if an object 
    //// has been inserted into the Storage as a 'non-OLE' object.
    //// Since a 'non-OLE' server only deals with a 'blob' 
    //// of data and has no storage of its own, the data 'blob' has to be 
    //// encapsulated by OLE in order for a container to be able to deal 
    //// with it.
    //// 
    //// WORDSTREAM Unicode;
    //// DWORD dwSize;
    //// {
    ////   WORDSTREAM/ANSI szwStreamName;
    ////   WORDSTREAM/ANSI szwClassName;
    ////   WORDSTREAM/ANSI szwCaption;
    ////   WORDSTREAM/ANSI szwServerName;
    ////   WORD unknown1;
    ////   WORD unknown2;
    ////   WORD unknown3;
    ////   WORD unknown4;
    ////   WORD unknown5;
    ////   WORD unknown6;
    ////   DWORD dwPathSize;
    ////   WORDSTREAM/ANSI szwPath;
    ////   WORDSTREAM/ANSI szwTopicName;
    ////   WORDSTREAM/ANSI szwItemName;
    ////   WORDSTREAM/ANSI szwNetworkName;
    ////   Optional padding if this part is less than 40 bytes.
    ////   DWORD tlen;               //Total length.
    ////   DWORD tdel;               //Number of bytes to delete.
    ////   BYTE tdata[tlen-(2*sizeof(DWORD))-tdel];
    ////} EMBEDDED;
    //// DWORD cbData;
    //// {
    ////   BYTE data[datasize];
    //// };
    public static class OleHelper {
        #region 'Public' Methods

        #region Content Detection

        /// <summary>
        /// !!! This function opens the file and thus slows down the processing. Get the object in the memory for quickest processing.
        /// Get the ProgID from the COMPOBJ stream of a structured storage.
        /// </summary>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        public static string GetProgIdFromCompObj(System.IO.Stream inputStream) {
            // Parses the stream twice: once to test it and once to read it. The opening note about
            // cost therefore applies twice over.
            return GetRootStorage(inputStream) != null
                ? GetProgIdFromCompObj(GetRootStorage(inputStream))
                : string.Empty;
        }

        /// <summary>
        ///     Test if file is structured storage.
        /// </summary>
        /// <param name="fileName">File name to check.</param>
        /// <returns>
        ///     <c>true</c> if it a structured storage, otherwise <c>false</c>.
        /// </returns>
        public static Boolean IsStructuredStorage(String fileName) {
            // Uses an 8096-byte read buffer. Only the first two bytes are actually inspected.
            using (System.IO.Stream f = VELMELIA.GenUtils.Windows.FileExtensions.OpenRead(fileName, null, 8096)) {
                return IsStructuredStorage(f);
            }
        }

        /// <summary>
        /// Check whether this stream is a structured storage.
        /// </summary>
        /// <param name="inputStream">The input stream to examine.</param>
        /// <returns>
        ///     <c>true</c> if the stream is a structured storage, otherwise <c>false</c>.
        /// </returns>
        public static Boolean IsStructuredStorage(System.IO.Stream inputStream) {
            if (inputStream == null)
                return false;
            // Rewinds to the start first, so the stream must be seekable and its position is left
            // at 2 afterwards.
            inputStream.Seek(0, SeekOrigin.Begin);
            var buffer = new byte[2];
            if (inputStream.Length >= 2) {
                inputStream.Read(buffer, 0, 2);
                return IsStructuredStorage(buffer);
            }
            return false;
        }
        /// <summary>
        /// Checks only the first two bytes of the compound file signature. This is a quick filter,
        /// and GetRootStorage remains the real test.
        /// </summary>
        public static Boolean IsStructuredStorage(byte[] buffer) => buffer != null && buffer.Length >= 2 && (buffer[0] == 0xD0 && buffer[1] == 0xCF);

        /// <summary>
        /// Returns true when the named top-level stream contains matchBytes starting at startIndex.
        /// A format error counts as no match, but other exceptions propagate.
        /// </summary>
        public static Boolean StreamContains(System.IO.Stream inputStream, String matchStreamName, Byte[] matchBytes, Int32 startIndex) {
            try {
                var stg = GetRootStorage(inputStream)?.DirectoryEntries;
                if (stg != null) {
                    var stream = FindStream(stg, matchStreamName);
                    if (stream != null)
                        return BytesMatch(stream, matchBytes, startIndex);
                }
                return false;
            } catch (InvalidFileFormatException) {
                return false;
            }
        }

        /// <summary>
        ///     Checks if one of the specified streams exist.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="streamNames"></param>
        /// <param name="recurse"></param>
        /// <returns>
        ///     <c>true</c> if the stream is exist, <c>false</c> otherwise.
        /// </returns>
        public static bool StreamExists(System.IO.Stream inputStream, IEnumerable<String> streamNames, bool recurse) {
            try {
                var stg = GetRootStorage(inputStream)?.DirectoryEntries;
                if (stg != null) {
                    foreach (string streamName in streamNames) {
                        if (FindStream(stg, streamName, recurse) != null)
                            return true;
                    }
                }
                return false;
            } catch (InvalidFileFormatException) {
                return false;
            }
        }

        #endregion
        #endregion

        #region Non public methods
        /// <summary>
        /// Returns the first stream whose name matches case-insensitively. Without recurse, only
        /// direct children are searched. With recurse, sub-storages are searched depth-first, in
        /// entry order, before later siblings.
        /// </summary>
        internal static Stream FindStream(DirectoryEntryList entries, string streamName, bool recurse = false) {
            Stream ret = null;
            for (var i = 0; i < entries.Count; i++) {
                var e = entries[i];
                if (e is Stream) {
                    Stream stream = e as Stream;
                    if (stream.Name.ToUpper() != streamName.ToUpper())
                        continue;
                    ret = stream;
                    // Stops at the first matching stream so that later duplicates at the same
                    // level are ignored.
                    break;
                }
                if (recurse && e is Storage) {
                    var found = FindStream((e as Storage).DirectoryEntries, streamName, recurse);
                    if (found != null)
                        return found;
                }
            }
            return ret;
        }

        /// <summary>
        ///     Get the prog ID from the COMPOBJ stream of a structured storage.
        /// </summary>
        /// <param name="rootStg"></param>
        /// <returns></returns>
        internal static String GetProgIdFromCompObj(RootDirectoryEntry rootStg) {
            return GetProgIdFromCompObj(rootStg.DirectoryEntries);
        }

        internal static String GetProgIdFromCompObj(DirectoryEntryList entries) {
            // The result is "progId|userType" when the second part can be read. Otherwise it is
            // the classic prog id alone, which may be empty.
            Stream compObjStream = FindStream(entries, "\u0001COMPOBJ");
            if (compObjStream == null)
                return string.Empty;

            var progIdClassic = GetCompObjProgIdClassic(compObjStream.Buffer);

            if (TryGetCompObjId(compObjStream.Buffer, out var compObjId))
                return ((progIdClassic + "|") + compObjId).Trim();
            else
                return progIdClassic;
        }

        // While not required by the OLE file spec PowerPoint OLE objects often do not
        // have the COMPOBJ stream so an educated guess attempt is made here
        internal static string GetProgIdForMissingCompObj(DirectoryEntryList entries) {
            // The "PowerPoint Document" stream is searched only if UncommonOleStreams declares
            // that name. The name check reads static field values.
            Stream stream = null;
            foreach (FieldInfo field in typeof(UncommonOleStreams).GetFields()) {
                if ((field.GetValue(field) as string).Equals("PowerPoint Document")) {
                    stream = FindStream(entries, "PowerPoint Document");
                }
            }

            if (stream == null)
                return string.Empty;

            var progIdClassic = GetCompObjProgIdClassic(stream.Buffer);
            if (TryGetCompObjId(stream.Buffer, out var compObjId))
                return ((progIdClassic + "|") + compObjId).Trim();
            else
                return progIdClassic;
        }

        private static readonly Byte[] ProgIdTail = { 0x00, 0xF4, 0x39, 0xB2, 0x71 };

        /// <summary>
        /// Finds the last occurrence of ProgIdTail and walks backwards to the previous zero byte.
        /// The ASCII run before the tail is taken as the prog id. A match at index 0, or no match
        /// at all, yields an empty string.
        /// </summary>
        private static String GetCompObjProgIdClassic(Byte[] buffer) {
            var prodIdTailPos = buffer.Locate(ProgIdTail).LastOrDefault();
            if (prodIdTailPos == 0)
                return String.Empty;
            var firstNonZero = 0;
            // Skips the zero bytes that sit just before the tail so that the backward scan begins
            // on the last character of the id.
            for (var i = prodIdTailPos; i > 0; i--) {
                if (buffer[i] <= 0) continue;
                firstNonZero = i;
                break;
            }

            var progIdClassic = new System.Collections.Generic.List<byte>();
            // Bytes are collected in reverse order and flipped back at the end. Index 0 is never
            // included.
            for (var i = firstNonZero; i > 0; i--) {
                var val = buffer[i];
                if (val == 0)
                    break;
                progIdClassic.Add(val);
            }
            return Encoding.ASCII.GetString(progIdClassic.Reverse<byte>().ToArray());
        }

        internal static RootDirectoryEntry GetRootStorage(Byte[] buffer) {
            using (MemoryStream ms = new MemoryStream(buffer)) {
                return GetRootStorage(ms);
            }
        }
        /// <summary>
        /// Any parse failure returns null, so callers treat null as "not a compound file".
        /// Out-of-memory is rethrown so it is not mistaken for a bad format.
        /// </summary>
        internal static RootDirectoryEntry GetRootStorage(System.IO.Stream inputStream) {
            try {
                CompoundFile stg = new CompoundFile(inputStream);
                return stg == null ? null : stg.Root;
            } catch (OutOfMemoryException) {
                throw;
            } catch (Exception) {
                return null;
            }
        }
        /// <summary>
        /// Rewrites the compound file through the OLE API with every timestamp fixed, so the same
        /// content always yields the same bytes and hash. HRESULTs from the native calls are not
        /// checked.
        /// </summary>
        internal static byte[] NormalizeStorage(CompoundFile input) {
            ILockBytes lockBytes = null;
            IStorage storRoot = null;

            try {
                // With fDeleteOnRelease set to true, the HGLOBAL is freed when lockBytes is
                // released in the finally block.
                NativeOleMethods.CreateILockBytesOnHGlobal(IntPtr.Zero, true, out lockBytes);
                // The library's bytes are loaded first, so OLE opens the existing file and
                // RebuildStorage then overwrites its entries in place.
                NativeOleMethods.WriteLockBytes(lockBytes, input.GetBytes());

                // Open onto the memory based structured storage
                NativeOleMethods.StgOpenStorageOnILockBytes(lockBytes, null, STGM.READWRITE | STGM.SHARE_EXCLUSIVE, IntPtr.Zero, 0, out storRoot);

                // We need also rebuild a new version of the OLE file using the OLE API. It can write the OLE object
                // out with some padding in areas where the data is unused that can be used to smooth sector alignment
                // issues when the same file is written again in future.
                RebuildStorage(input.Root.DirectoryEntries, storRoot);

                // Commit the rebuilt file
                storRoot.Commit(0);

                // Timestamps are set after the first commit. Otherwise the rebuild and commit
                // would stamp the current time back onto the entries.
                NormalizeStorageTimeStamps(storRoot);

                // Commit the normalized file
                storRoot.Commit(0);

                // The image is read only after the final commit, because uncommitted changes are
                // not present in the lock bytes.
                return NativeOleMethods.ReadLockBytes(lockBytes);
            } finally {
                // Release COM objects
                if (storRoot != null) {
                    // Storage is released before lockBytes because the storage holds a reference
                    // to it.
                    Marshal.ReleaseComObject(storRoot);
                    storRoot = null;
                }
                if (lockBytes != null) {
                    Marshal.ReleaseComObject(lockBytes);
                    lockBytes = null;
                }
            }
        }
        private static Boolean BytesMatch(Independentsoft.IO.StructuredStorage.Stream matchStream, Byte[] matchBytes, Int32 startIndex) {
            var streamBytes = matchStream.Buffer;
            // If the stream is shorter than startIndex plus the pattern length, the result is
            // false, which keeps the index below in range. An empty pattern always matches.
            if (streamBytes.Length < matchBytes.Length + startIndex)
                return false;
            return !matchBytes.Where((t, i) => t != streamBytes[i + startIndex]).Any();
        }
        /// <summary>
        /// Every storage, and the root, gets the same fixed local time, converted through
        /// ToFileTime. Created, accessed and modified times are all identical.
        /// </summary>
        private static void NormalizeStorageTimeStamps(IStorage stg) {
            DateTime DefaultDateTime = new DateTime(1990, 1, 1, 16, 0, 0, DateTimeKind.Unspecified);
            long value = DefaultDateTime.ToFileTime();

            System.Runtime.InteropServices.ComTypes.FILETIME[] filetimes = new System.Runtime.InteropServices.ComTypes.FILETIME[1];
            // Splits the 64-bit FILETIME into its low and high 32-bit halves. The casts keep the
            // bit patterns.
            filetimes[0].dwLowDateTime = ((int)(value & 0xFFFFFFFFL));
            filetimes[0].dwHighDateTime = ((int)(value >> 32));

            // Storage times
            SetStorageTimes(stg, filetimes);

            // Root entry times
            stg.SetElementTimes(null, filetimes, filetimes, filetimes);
        }
        /// <summary>
        /// Copies the managed tree into the native storage. Streams are written whole, and storages
        /// are recursed into.
        /// </summary>
        private static void RebuildStorage(DirectoryEntryList source, IStorage dest) {
            for (var i = 0; i < source.Count; i++) {
                var child = source[i];
                if (child is Stream) {
                    var stream = child as Stream;
                    IStream pStream = null;
                    try {
                        // STGM.CREATE replaces a stream of the same name that already exists, so
                        // rerunning leaves one copy.
                        dest.CreateStream(child.Name, STGM.READWRITE | STGM.SHARE_EXCLUSIVE | STGM.CREATE, 0, 0, out pStream);
                        var DEFAULT = IntPtr.Zero;
                        if (stream.Buffer != null) {
                            var bufferLength = stream.Buffer.Length;
                            pStream.Write(stream.Buffer, bufferLength, DEFAULT);
                        } else {
                            // A null buffer is still written as an empty stream, so the entry
                            // exists in the output.
                            pStream.Write(new byte[] { }, 0, DEFAULT);
                        }
                        pStream.Commit(0);
                    } finally {
                        if (pStream != null) {
                            Marshal.ReleaseComObject(pStream);
                            pStream = null;
                        }
                    }
                } else if (child != null) {
                    IStorage pStorage = null;
                    try {
                        // If the storage cannot be created, for example because the name already
                        // exists, the code falls back to opening it. If both fail, the exception
                        // propagates.
                        try {
                            dest.CreateStorage(child.Name, STGM.READWRITE | STGM.SHARE_EXCLUSIVE | STGM.CREATE, 0, 0, out pStorage);
                        } catch {
                            dest.OpenStorage(child.Name, null, STGM.READWRITE | STGM.SHARE_EXCLUSIVE, IntPtr.Zero, 0, out pStorage);
                        }
                        RebuildStorage((child as Storage).DirectoryEntries, pStorage);
                        pStorage.Commit(0);
                    } finally {
                        if (pStorage != null) {
                            Marshal.ReleaseComObject(pStorage);
                            pStorage = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Recursively stamps every sub-storage with dt. Streams are skipped because compound files
        /// keep no times on streams.
        /// </summary>
        private static void SetStorageTimes(IStorage stg, System.Runtime.InteropServices.ComTypes.FILETIME[] dt) {
            IEnumSTATSTG enumSTATSTG = null;
            try {
                // Set all the storage times to a default date
                var statStgs = new System.Runtime.InteropServices.ComTypes.STATSTG[1];
                stg.EnumElements(0, IntPtr.Zero, 0, out enumSTATSTG);
                uint fetched;
                uint i = 1;
                // Next returns S_OK (0) only while an element is fetched, so the loop ends on
                // S_FALSE or on an error.
                while (enumSTATSTG.Next(1, statStgs, out fetched) == 0) {
                    string name = statStgs[0].pwcsName;
                    // STGTY_STORAGE
                    if (statStgs[0].type == 1) {
                        IStorage pStorage = null;
                        try {
                            stg.OpenStorage(name, null, STGM.READWRITE | STGM.SHARE_EXCLUSIVE, IntPtr.Zero, 0, out pStorage);
                            // The children are stamped before the element itself is stamped and
                            // committed.
                            SetStorageTimes(pStorage, dt);
                        } finally {
                            if (pStorage != null) {
                                Marshal.ReleaseComObject(pStorage);
                                pStorage = null;
                            }
                        }
                        stg.SetElementTimes(name, dt, dt, dt);
                        stg.Commit(0);
                    }
                    i++;
                }
            } finally {
                if (enumSTATSTG != null) {
                    Marshal.ReleaseComObject(enumSTATSTG);
                    enumSTATSTG = null;
                }
            }
        }

        /// <summary>
        /// Parses the CompObj stream after its 28-byte header: an AnsiUserType, a clipboard format
        /// and a reserved string. Either string is accepted as the id. The reserved one is
        /// preferred, and the user type is the fallback.
        /// </summary>
        private static Boolean TryGetCompObjId(Byte[] buffer, out String compObjId) {
            compObjId = "";
            try {
                // Skip CompObj Version + Byte Order + WindowsVersion + reserved (28 Bytes)
                var offset = 28;
                var length = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                var userType = "";
                // Lengths include the terminating zero, which is why one byte is dropped. For
                // example, a length of 5 reads 4 chars.
                if (length > 0) {
                    userType = Encoding.ASCII.GetString(buffer.Skip(offset).Take((int)length - 1).ToArray());
                }
                offset += (int)length;

                length = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                // Both of these markers are followed by a 4-byte clipboard format id instead of a
                // string.
                if (length == 0xFFFFFFFF || length == 0xFFFFFFFE) {
                    // Clipboard format identifier
                    offset += 4;
                } else if (length > 0) {
                    offset += (int)length;
                }

                var reservedString = "";
                length = BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                // Lengths above 0x28 are treated as garbage and ignored, leaving the second string
                // empty.
                if (length > 0x28) {
                    reservedString = "";
                } else if (length > 0) {
                    reservedString = Encoding.ASCII.GetString(buffer.Skip(offset).Take((int)length - 1).ToArray());
                    offset += (int)length;
                }

                if (!string.IsNullOrWhiteSpace(reservedString)) {
                    compObjId = reservedString;
                    return true;
                } else if (!string.IsNullOrWhiteSpace(userType)) {
                    compObjId = userType;
                    return true;
                } else {
                    return false;
                }
            } catch {
                return false;
            }
        }
        #endregion
    }
}
