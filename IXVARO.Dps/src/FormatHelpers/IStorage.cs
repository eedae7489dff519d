/*
 * Managed declaration of the COM structured-storage IStorage interface, giving access to streams
 * and sub-storages inside a compound file. Because it is IUnknown-based, calls are bound by vtable
 * slot, so the methods must stay in exactly this declared order. Since the methods return void, a
 * failing HRESULT surfaces as an exception. FILETIME and STATSTG are aliased to the ComTypes
 * versions because both imported namespaces define those names.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace IXVARO.Dps.FormatHelpers
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0000000B-0000-0000-C000-000000000046")]
    public interface IStorage
    {
        /// <summary>
        /// Creates or opens children by name and hands back IStream or IStorage objects through out
        /// parameters; access is given by STGM flags.
        /// </summary>
        void CreateStream(string pwcsName, STGM grfMode, uint reserved1, uint reserved2, out IStream ppstm);

        void OpenStream(string pwcsName, IntPtr reserved1, STGM grfMode, uint reserved2, out IStream ppstm);

        void CreateStorage(string pwcsName, STGM grfMode, uint reserved1, uint reserved2, out IStorage ppstg);

        void OpenStorage(string pwcsName, IStorage pstgPriority, STGM grfMode, IntPtr snbExclude, uint reserved,
            out IStorage ppstg);

        void CopyTo(uint ciidExclude, Guid[] rgiidExclude, IntPtr snbExclude, IStorage pstgDest);

        void MoveElementTo(string pwcsName, IStorage pstgDest, string pwcsNewName, uint grfFlags);

        /// <summary>
        /// Commit and Revert apply or discard pending changes to this storage.
        /// </summary>
        void Commit(uint grfCommitFlags);

        void Revert();

        /// <summary>
        /// Yields an IEnumSTATSTG over this storage's direct children.
        /// </summary>
        void EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, out IEnumSTATSTG ppEnum);

        void DestroyElement(string pwcsName);

        void RenameElement(string pwcsOldName, string pwcsNewName);

        /// <summary>
        /// Sets the creation, access and modification times of a named element, each passed as a
        /// FILETIME array.
        /// </summary>
        void SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            [MarshalAs(UnmanagedType.LPArray)] FILETIME[] pctime, [MarshalAs(UnmanagedType.LPArray)] FILETIME[] patime,
            [MarshalAs(UnmanagedType.LPArray)] FILETIME[] pmtime);

        void SetClass(ref Guid clsid);

        void SetStateBits(uint grfStateBits, uint grfMask);

        /// <summary>
        /// Fills a STATSTG describing this storage; grfStatFlag controls what is returned.
        /// </summary>
        void Stat(out STATSTG pstatstg, uint grfStatFlag);
    }
}
