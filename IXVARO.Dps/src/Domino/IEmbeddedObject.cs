/*
 * COM interop interface for an embedded object, read through dispatch IDs: its name, which is the
 * default member at DispId 0, its file size, its EMBED_TYPE, and ExtractFile, which writes it to a
 * given path.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics.Contracts;

namespace Domino
{
    [ComImport]
    [Guid("29131569-2EED-1069-BF5D-00DD011186B7")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    public interface IEmbeddedObject
    {
        [DispId(1610743809)]
        int FileSize
        {
            [DispId(1610743809)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743820)]
        EMBED_TYPE type
        {
            [DispId(1610743820)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// The path goes in as a BSTR; the method returns nothing, so callers learn of success only
        /// from the file system or from an exception.
        /// </summary>
        [DispId(1610743824)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ExtractFile([In][MarshalAs(UnmanagedType.BStr)] string pPath);
    }
}
